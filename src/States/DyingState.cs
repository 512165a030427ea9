/*
 * Plays the avatar's death. The state waits for any attached dying event to finish, then for 750
 * ms either fades the avatar out in blue-violet or flickers it. It then switches to Dead and
 * queues the death event if one is set.
 */
using Microsoft.Xna.Framework;
using GaltaVik.Events;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace GaltaVik.States
{
	class DyingState : AvatarState
	{
		float deathLength = 750;
		float dyingTimer;

		Color deathColor = Color.BlueViolet;

		int deathEventID;
		Event dyingEvent;

		public int DeathEventID { get { return deathEventID; } set { deathEventID = value; } }
		public Event DyingEvent { get { return dyingEvent; } set { dyingEvent = value; } }

		public DyingState(Avatar avatar) : base(avatar)
		{
		}

		public override void BeginState()
		{
			dyingTimer = 0;
			avatar.ColorizeAmt = 1.0f;			
		}

		public override void EndState()
		{
			avatar.ChangeState(AvatarStateType.Dead);
			if (deathEventID > 0)
				avatar.FieldScreen.GaltaVikGame.QueueEvent(deathEventID);
		}

		public override void Update(GameTime gameTime)
		{
			// Time is not accumulated here, so the 750 ms countdown begins only once the event is
			// complete.
			if (dyingEvent != null)
				if (!dyingEvent.Complete)
					return;

			dyingTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			if (dyingTimer > deathLength)
				EndState();
			else
			{
				if (avatar.FadeToPurpleOnDeath)
				{
					avatar.Color = deathColor;
					// The fade is linear: at 375 ms, opacity is 1 - 375/750 = 0.5.
					avatar.Opacity = 1 - (dyingTimer / deathLength);
				}
				else
				{
					if (avatar.FieldScreen.GaltaVikGame.FlickerOn)
						avatar.Opacity = 1.0f;
					else
						avatar.Opacity = 0.0f;
				}
			}

			base.Update(gameTime);
		}
	}
}

/*
 * Sets the field screen's background-music lock when the event begins; the lock stays set after
 * the event itself ends on its first Update call.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;


namespace GaltaVik.Events
{
	class LockBGMusic : Event
	{

		public override bool Asynchronous
		{
			get
			{
				return true;
			}
		}

		public LockBGMusic(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
			fieldScreen.BGMusicLocked = true;
			base.BeginEvent();
		}

		public override void Update(GameTime gameTime)
		{
			EndEvent();

			base.Update(gameTime);
		}
	}
}

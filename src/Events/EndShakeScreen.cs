/*
 * Turns off screen shaking on the field screen when the event begins, and ends the event on its
 * first Update call, ahead of the base update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
	class EndShakeScreen : Event
	{
		public override bool Asynchronous
		{
			get
			{
				return true;
			}
		}
		public EndShakeScreen(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
			fieldScreen.ShakeScreen = false;
			base.BeginEvent();
		}

		public override void Update(GameTime gameTime)
		{
			EndEvent();

			base.Update(gameTime);
		}
	}
}

/*
 * Clears the field screen's current effect as the event begins, then finishes the event on its
 * first Update call, before the base update runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
	class EndFlashEffect : Event
	{
		public override bool Asynchronous
		{
			get
			{
				return true;
			}
		}
		public EndFlashEffect(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void BeginEvent()
		{
			fieldScreen.CurrentEffect = null;
			base.BeginEvent();
		}

		public override void Update(GameTime gameTime)
		{
			EndEvent();

			base.Update(gameTime);
		}
	}
}

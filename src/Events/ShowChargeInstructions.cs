/*
 * Asks the game to show its charge instructions when the event begins, then ends the event on its
 * first Update. The event reports itself as asynchronous.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    class ShowChargeInstructions : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public ShowChargeInstructions(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.GaltaVikGame.ShowChargeInstructions();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

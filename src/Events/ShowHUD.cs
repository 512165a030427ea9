/*
 * Turns on the field screen's HUD flag when the event begins, reports itself as asynchronous, and
 * ends on its first Update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    class ShowHUD : Event
    {
        #region Properties

        public override bool Asynchronous
        {
            get { return true; }
        }

        #endregion

        #region Initialization Methods

        public ShowHUD(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        #endregion

        #region Methods

        public override void BeginEvent()
        {
            fieldScreen.ShowHUD = true;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // There is nothing to wait for, so the event finishes on its first update.
            EndEvent();
            base.Update(gameTime);
        }

        #endregion
    }
}

/*
 * An event that turns off the field screen's HUD as soon as it begins, then ends itself on its
 * first Update call.
 */
using GaltaVik;

namespace GaltaVik.Events
{
    class HideHUD : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public HideHUD(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.ShowHUD = false;
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

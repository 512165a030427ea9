/*
 * Switches the player's movement back on when the event begins and ends itself on its first
 * Update. The event reports itself as asynchronous.
 */
namespace GaltaVik.Events
{
    class EnablePlayerMovement : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public EnablePlayerMovement(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.MoveEnabled = true;
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

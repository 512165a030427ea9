/*
 * Switches off the player's movement when the event begins and ends itself on its first Update.
 * The event reports itself as asynchronous.
 */
namespace GaltaVik.Events
{
    class DisablePlayerMovement : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public DisablePlayerMovement(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.MoveEnabled = false;
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

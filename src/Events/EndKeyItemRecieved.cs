/*
 * Clears the player's received key spell and key item values to -1, resets the field volume
 * modifier to 1.0 and stands the player when the event begins, then ends itself on its first
 * Update.
 */
namespace GaltaVik.Events
{
    using Microsoft.Xna.Framework;

    public class EndKeyItemRecieved : Event
    {
        public override bool Asynchronous { get { return true; } }

        public EndKeyItemRecieved(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.KeySpellRecieved = -1;
            fieldScreen.Player.KeyItemRecieved = -1;
            fieldScreen.VolumeModifier = 1.0f;
            fieldScreen.Player.Stand();

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

/*
 * Restores the player's HP and MP to their maximums and calls HealStatus when the event begins,
 * then ends on the first Update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    public class HealPlayer : Event
    {
        public HealPlayer(FieldScreen fieldScreen)
            : base(fieldScreen)
        { }

        public override void BeginEvent()
        {
            fieldScreen.Player.HP = fieldScreen.Player.MaxHP;
            fieldScreen.Player.HealStatus();
            fieldScreen.Player.MP = fieldScreen.Player.MaxMP;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();

            base.Update(gameTime);
        }
    }
}

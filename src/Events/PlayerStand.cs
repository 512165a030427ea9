/*
 * Event that makes the player stand when it begins and ends on its first Update; it reports itself
 * as asynchronous.
 */
using Microsoft.Xna.Framework;

using TiledLib;

namespace GaltaVik.Events
{
    class PlayerStand : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public PlayerStand(FieldScreen fieldScreen)
            :base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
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

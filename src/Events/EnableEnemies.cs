/*
 * Event that sets the field screen's EnemiesEnabled flag when it begins, reports itself as
 * asynchronous, and ends itself on its first update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    internal class EnableEnemies : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public EnableEnemies(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            this.fieldScreen.EnemiesEnabled = true;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing here is timed: the first update ends the event and then still runs the base
            // update.
            this.EndEvent();
            base.Update(gameTime);
        }
    }
}

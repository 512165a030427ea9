/*
 * Event that makes the field screen's player invisible when it begins, reports itself as
 * asynchronous, and ends itself on its first update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    internal class HidePlayer : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public HidePlayer(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            this.fieldScreen.Player.Visible = false;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // The player stays hidden after this event ends, because nothing here sets Visible
            // back to true.
            this.EndEvent();
            base.Update(gameTime);
        }
    }
}

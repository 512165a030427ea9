/*
 * A blocking (non-asynchronous) event that starts the game's purchase flow when it begins and
 * finishes on its first update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    /// <summary>
    /// This is an event that shows the purchase screen.
    /// </summary>
    public class ShowPurchaseScreen : Event
    {
        public override bool Asynchronous
        {
            get
            {
                return false;
            }
        }

        public ShowPurchaseScreen(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            GaltaVikGame.PurchaseGame();

            base.BeginEvent();
        }

        /// <summary>
        /// Ends on the first update after BeginEvent has called PurchaseGame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            this.EndEvent();

            base.Update(gameTime);
        }
    }
}

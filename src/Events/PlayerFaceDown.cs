/*
 * An asynchronous event that puts the player face down when it begins and then ends itself on its
 * first Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    class PlayerFaceDown : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public PlayerFaceDown(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            this.fieldScreen.Player.PutFaceDown();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Ending at once makes this a single instant action.
            EndEvent();
            base.Update(gameTime);
        }

    }
}

/*
 * An asynchronous event that sets the field screen's shake flag when it begins and ends itself on
 * its first Update. The shake outlasts the event, and nothing here clears the flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GaltaVik;


namespace GaltaVik.Events
{
    class StartShakeScreen : Event
    {

        public override bool Asynchronous { get { return true; } }

        public StartShakeScreen(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.ShakeScreen = true;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

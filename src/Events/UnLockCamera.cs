/*
 * An asynchronous event that unlocks the field screen's camera as it begins and ends itself on its
 * first update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    class UnLockCamera : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public UnLockCamera(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.CameraLocked = false;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

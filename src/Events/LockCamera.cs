/*
 * Freezes the field screen's camera by setting CameraLocked when the event begins; the event then
 * finishes on its first Update and leaves the camera locked.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    /// <summary>
    /// Locks the camera to its current position.
    /// </summary>
    class LockCamera : Event
    {
        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public LockCamera(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void BeginEvent()
        {
            fieldScreen.CameraLocked = true;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Ends at once; the lock stays set after the event is over.
            EndEvent();
            base.Update(gameTime);
        }
    }
}

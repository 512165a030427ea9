/*
 * Event that unlocks the field screen's background music when it begins, then finishes on its
 * first update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    class UnlockBGMusic : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        public UnlockBGMusic(FieldScreen fieldScreen)
            : base(fieldScreen)
        { }

        public override void BeginEvent()
        {
            fieldScreen.BGMusicLocked = false;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Ends at once, since BeginEvent already did the work.
            EndEvent();
            base.Update(gameTime);
        }
    }
}

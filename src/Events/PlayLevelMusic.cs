/*
 * Starts the field screen's level music when the event begins, then ends itself on its first
 * update, so the event does nothing beyond that one call.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    internal class PlayLevelMusic : Event
    {
        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public PlayLevelMusic(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.PlayLevelMusic();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

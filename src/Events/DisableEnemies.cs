/*
 * Turns off enemies on the field screen by clearing its EnemiesEnabled flag when the event begins,
 * then ends itself on its first Update.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    /// <summary>
    /// Disables all enemies on the field.
    /// </summary>
    class DisableEnemies : Event
    {
        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public DisableEnemies(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void BeginEvent()
        {
            fieldScreen.EnemiesEnabled = false;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing is left to wait for, so the event ends on the first update after it begins.
            EndEvent();
            base.Update(gameTime);
        }
    }
}

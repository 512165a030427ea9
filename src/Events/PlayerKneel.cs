/*
 * Makes the player kneel as a scripted event. BeginEvent calls Kneel on the field screen's player,
 * and the first Update afterwards ends the event, so it finishes without waiting on any timer or
 * input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Events;


namespace GaltaVik.Events
{
    /// <summary>
    /// The player takes a knee.
    /// </summary>
    class PlayerKneel : Event
    {
        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }


        public PlayerKneel(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Player.Kneel();

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Ends on the first update, before the base update runs for this frame.
            EndEvent();
            
            base.Update(gameTime);
        }
    }
}

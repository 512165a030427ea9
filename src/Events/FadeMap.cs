/*
 * Fades the field screen's map opacity in or out, using a direction and duration read from XML.
 * BeginEvent starts a Timer for that duration. Each Update sets the opacity from the timer's
 * progress. When the timer completes, Update sets the opacity to exactly 0 or 1 and ends the
 * event.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class FadeMap : Event
    {
        private float speed;
        private bool fadeOut;

        /// <summary>
        /// Stays false unless the XML node has an Asynchronous attribute.
        /// </summary>
        private bool asynchronous;
        public override bool Asynchronous
        {
            get { return asynchronous; }
        }


        private Timer timer = new Timer();

        public FadeMap(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }
        
        public override void BeginEvent()
        {
            timer.Play(speed);

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);

            if (timer.Complete)
            {
                // The final value is set directly, so the fade always finishes fully at 0 or 1
                // whatever the last progress value was.
                if (fadeOut)
                    fieldScreen.MapOpacity = 0.0f;
                else
                    fieldScreen.MapOpacity = 1.0f;

                EndEvent();
            }
            else
            {
                if (fadeOut)
                    fieldScreen.MapOpacity = 1.0f - timer.CounterPercent;
                else
                    fieldScreen.MapOpacity = timer.CounterPercent;
            }

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // Any Direction other than OUT, in any letter case, means fade in.
            fadeOut = node.Attribute("Direction").Value.ToUpper() == "OUT";
            // Speed is the duration passed to timer.Play in BeginEvent, so a larger value gives a
            // slower fade.
            speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            
            if (node.Attribute("Asynchronous") != null)
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            
            base.LoadXML(node);
        }
    }
}

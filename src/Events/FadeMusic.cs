/*
 * Event that ramps the field screen's VolumeModifier in a straight line between 0 and 1 over a
 * timer whose length is read from XML. LoadXML must run before BeginEvent, because BeginEvent
 * starts the timer with the parsed speed. Each Update then writes the fraction of time elapsed, or
 * one minus it when fading out. When the timer completes, Update sets the exact end value and ends
 * the event.
 */
using System;

using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Events
{
    class FadeMusic : Event
    {

        float speed;
        bool fadeOut;
        bool asynchronous;

        public override bool Asynchronous
        {
            get
            {
                return asynchronous;
            }
        }

        Timer timer = new Timer();

        public FadeMusic(FieldScreen fieldScreen)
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

                // Setting the end value exactly means the volume finishes at 0 or 1 whatever
                // fraction the last partial step left.
                if (fadeOut)
                    fieldScreen.VolumeModifier = 0;
                else
                    fieldScreen.VolumeModifier = 1;

                EndEvent();

            }
            else
            {

                
                // For example, if CounterPercent is 0.3 while fading out, the volume becomes 0.7.
                if (fadeOut)
                    fieldScreen.VolumeModifier = 1 - timer.CounterPercent;
                else
                    fieldScreen.VolumeModifier = timer.CounterPercent;


            }

            base.Update(gameTime);
        }

        public override void LoadXML(System.Xml.Linq.XElement node)
        {

            // Direction is compared without regard to case, and any value other than OUT fades in.
            // Speed must be present, while Asynchronous is optional and stays false when absent.
            fadeOut = node.Attribute("Direction").Value.ToUpper() == "OUT";
            speed = GaltaVikGame.ParseFloat( node.Attribute("Speed").Value );

            if (node.Attribute("Asynchronous") != null)
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);


            base.LoadXML(node);
        }

    }
}

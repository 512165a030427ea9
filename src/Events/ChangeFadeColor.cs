/*
 * Two scripted events loaded from XML. ChangeFadeColor sets the field screen's fade colour at
 * begin and ends on its first update. ChangeBackground blends the background velocity from its
 * current value to a target over a timer, or applies the change at once when TransitionSpeed is
 * zero, and ends when the timer completes.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    public class ChangeFadeColor : Event
    {
        protected Color color;
        private Vector2 startVelocity;

        public ChangeFadeColor(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.FadeColor = color;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // The Color attribute is required. XNA's Color(Vector3) reads each component in the 0
            // to 1 range.
            color = new Color(GaltaVikGame.Vector3FromString(node.Attribute("Color").Value));
            base.LoadXML(node);
        }
    }

    public class ChangeBackground : Event
    {
        protected bool changeVelocity;
        Vector2 velocity = Vector2.Zero;
        Vector2 startVelocity;
        /// <summary>
        /// Length handed to the transition timer. Zero skips the blend, and BeginEvent then applies
        /// the velocity and ends the event at once.
        /// </summary>
        private float transitionSpeed = 1000.0f;
        
        Timer transitionTimer = new Timer();
        bool asynchronous;

        public override bool Asynchronous
        {
            get { return asynchronous; }
        }

        public ChangeBackground(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            if (transitionSpeed == 0f)
            {
                if (changeVelocity)
                {
                    fieldScreen.BackgroundVelocity = velocity;
                }
                EndEvent();
            }
            else
            {
                // The current velocity is captured at begin, so the blend starts from whatever the
                // background was doing then.
                startVelocity = fieldScreen.BackgroundVelocity;
                transitionTimer.Play(transitionSpeed);
            }

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            transitionTimer.Update(gameTime);

            // Without a Velocity attribute, the event only waits for the timer to finish. With
            // one, the timer fraction drives the blend: start (0,0), target (2,0) at
            // CounterPercent 0.25 gives (0.5,0).
            if (changeVelocity)
            {
                fieldScreen.BackgroundVelocity = Vector2.Lerp(startVelocity, velocity, transitionTimer.CounterPercent);
            }

            if (transitionTimer.Complete)
            {
                EndEvent();
            }

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // Every attribute is optional; only a present Velocity sets changeVelocity.
            if (node.Attribute("Velocity") != null)
            {
                changeVelocity = true;
                velocity = GaltaVikGame.Vector2FromString(node.Attribute("Velocity").Value);
            }
            if (node.Attribute("TransitionSpeed") != null)
            {
                transitionSpeed = GaltaVikGame.ParseFloat(node.Attribute("TransitionSpeed").Value);
            }
            if (node.Attribute("Asynchronous") != null)
            {
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            }
            base.LoadXML(node);
        }
    }
}

/*
 * Scrolls the camera from its current position to the one fieldScreen.GetCameraPosition returns.
 * It interpolates over a set number of milliseconds, then snaps exactly to the target and ends.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Events
{
    public class MoveCameraToPlayer : Event
    {
        private Vector2 desiredCameraPosition;
        private Vector2 startCameraPosition;
        /// <summary>
        /// A duration in milliseconds, overridable by the Speed attribute.
        /// </summary>
        protected float speed = 500f;// miliseconds to scroll to position
        protected Timer timer = new Timer();
        public override bool Asynchronous
        {
            get { return false; }
        }
        public MoveCameraToPlayer(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            clearState = false;
        }

        public override void BeginEvent()
        {
            // Both endpoints are captured once, so the target stays fixed for the whole scroll.
            desiredCameraPosition = fieldScreen.GetCameraPosition();
            timer.Play(speed);
            startCameraPosition = fieldScreen.Camera;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            if (timer.Complete)
            {
                // Setting the exact target on completion avoids stopping at whatever fraction the
                // last frame reached. With speed 500, a frame at 250 ms sets the midpoint of start
                // and target.
                fieldScreen.SetCamera(desiredCameraPosition);
                EndEvent();
            }
            else
            {
                Vector2 pos = Vector2.Lerp(startCameraPosition, desiredCameraPosition, timer.CounterPercent);
                fieldScreen.SetCamera(pos);
            }
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            if (node.Attribute("Speed") != null)
            {
                speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            }

            base.LoadXML(node);
        }
    }
}

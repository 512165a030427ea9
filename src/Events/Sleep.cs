/*
 * Non-asynchronous event that ends once its timer reaches the duration: 1000 ms by default, or the
 * Duration attribute from its XML node.
 */
using System;
using Microsoft.Xna.Framework;

using TiledLib;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class Sleep : Event
    {
        public override bool Asynchronous
        {
            get { return false; }
        }

        private float duration = 1000;
        private Timer timer = new Timer();

        public Sleep(FieldScreen fieldScreen)
            :base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // Restarting the timer here means a reused event waits the full duration again.
            timer.Play(duration);
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            if (timer.Complete)
            {
                EndEvent();
            }
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            duration = GaltaVikGame.ParseFloat(node.Attribute("Duration").Value);
        }
    }
}

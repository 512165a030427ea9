/*
 * An event that branches on whether the game runs in trial mode. LoadXML builds an optional
 * sub-event from a child named True and another from any other child. BeginEvent starts the branch
 * that matches Guide.IsTrialMode and prepends it to the field screen's event queue, and the event
 * itself ends on its first Update.
 */
using System;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    public class CheckTrialMode : Event
    {
        Event trueEvent = null;
        Event falseEvent = null;

        bool asynchronous = false;
        public override bool Asynchronous
        {
            get { return asynchronous; }
        }

        /// <summary>
        /// Trial mode is read again on every call, so the answer follows whichever branch
        /// BeginEvent would choose now.
        /// </summary>
        public override bool HasSubEvents
        {
            get
            {
                if (Guide.IsTrialMode) return trueEvent != null && trueEvent.HasSubEvents;
                else return falseEvent != null && falseEvent.HasSubEvents;
            }
        }

        public CheckTrialMode(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void LoadXML(XElement node)
        {
            if (node.Attribute("Asynchronous") != null)
                this.asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);

            Event e;
            // A child with no content stores null for its branch, and a later child with the same
            // role replaces an earlier one.
            foreach (XElement child in node.Nodes())
            {
                e = null;
                if (child.FirstNode != null)
                {
                    e = new Event(fieldScreen);
                    e.LoadXML(child);
                    e.Initialize();
                    e.LoadContent();
                }


                if (child.Name == "True")
                {
                    trueEvent = e;
                }
                else falseEvent = e;
            }
        }

        /// <summary>
        /// A null branch is skipped, so nothing is queued for that case.
        /// </summary>
        public override void BeginEvent()
        {
            bool istrial = Guide.IsTrialMode;
            if (istrial)
            {
                if (trueEvent != null)
                {
                    trueEvent.BeginEvent();
                    fieldScreen.PrependEventToQueue(trueEvent);
                }
            }
            else
            {
                if (falseEvent != null)
                {
                    falseEvent.BeginEvent();
                    fieldScreen.PrependEventToQueue(falseEvent);
                }
            }
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

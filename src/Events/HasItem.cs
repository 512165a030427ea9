/*
 * A branching event that checks whether the player holds at least one of an item and then runs
 * either its True or its False child. LoadXML reads ItemID and optional Asynchronous, and builds
 * each child element into an initialized, loaded Event. BeginEvent starts the chosen branch and
 * puts it at the front of the field screen's queue. Update then ends this event on its first
 * frame, leaving the branch to run from the queue.
 */
using System;
using System.Xml.Linq;
using GaltaVik;
using GaltaVik.Menu;

namespace GaltaVik.Events
{
    public class HasItem : Event
    {
        protected Event trueEvent = null;
        protected Event falseEvent = null;
        protected int itemID;
        /// <summary>
        /// True unless the XML's Asynchronous attribute says otherwise.
        /// </summary>
        protected bool asynchronous = true;
        public override bool Asynchronous
        {
            get { return asynchronous; }
        }

        public HasItem(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            
        }

        public override bool HasSubEvents
        {
            get
            {
                // Evaluated on every access, so the answer follows the current item count rather
                // than the one seen in BeginEvent.
                if (fieldScreen.Player.GetItemQuantity(itemID) > 0)
                { 
                    return (trueEvent != null && trueEvent.HasSubEvents);
                }
                else
                {
                    return (falseEvent != null && falseEvent.HasSubEvents);
                }
            }
        }

        public override void LoadXML(XElement node)
        {
            itemID = Int32.Parse(node.Attribute("ItemID").Value);
            if (node.Attribute("Asynchronous") != null)
            {
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            }

            foreach (XElement xmlEvent in node.Elements())
            {
                Event gameEvent = null;
                // A child element with no content leaves its branch null, which BeginEvent treats
                // as doing nothing.
                if (xmlEvent.FirstNode != null)
                {
                    gameEvent = new Event(fieldScreen);
                    gameEvent.LoadXML(xmlEvent);
                    gameEvent.Initialize();
                    gameEvent.LoadContent();
                }

                // Any child not named True becomes the False branch; if a name repeats, the last
                // one wins.
                if (xmlEvent.Name == "True")
                {
                    trueEvent = gameEvent;
                }
                else
                {
                    falseEvent = gameEvent;
                }
            }
        }

        public override void BeginEvent()
        {
            if (fieldScreen.Player.GetItemQuantity(itemID) > 0)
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
            // Ends at once; the chosen branch was already queued in BeginEvent.
            EndEvent();
            base.Update(gameTime);
        }
    }
}

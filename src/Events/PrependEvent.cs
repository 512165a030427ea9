/*
 * An event that reads a target event ID from XML and, when it begins, hands that ID to the game's
 * PrependEvent. It ends on its first Update call.
 */
using System;
using System.Xml.Linq;
using GaltaVik;

namespace GaltaVik.Events
{
    class PrependEvent : Event
    {
        private int eventID;
        public override bool Asynchronous
        {
            get { return false; }
        }

        public PrependEvent(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.GaltaVikGame.PrependEvent(eventID);
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // A missing EventID attribute makes Value throw, and a non-integer makes Int32.Parse
            // throw.
            eventID = Int32.Parse(node.Attribute("EventID").Value);
            base.LoadXML(node);
        }
    }
}

/*
 * An event that shows a popup tip with a message read from its XML node and ends on its first
 * update. It reports itself as asynchronous.
 */
using System;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class ShowPopupTip : Event
    {
        string message;

        public override bool Asynchronous{
            get { return true; }
        }

        public ShowPopupTip(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            
        }
		
        public override void BeginEvent()
        {
            fieldScreen.ShowPopupTip(message);
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            
            base.Update(gameTime);
        }

        public override void LoadXML(System.Xml.Linq.XElement node)
        {
            // For a node without a Message attribute, Attribute returns null, so reading Value
            // throws.
            message = node.Attribute("Message").Value;
            base.LoadXML(node);
        }
    }
}

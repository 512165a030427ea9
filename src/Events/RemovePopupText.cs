using System;
using System.Linq;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class RemovePopupText : Event
    {
        int textID;

        /// <summary>
        /// Reports true, where GiveItem reports false.
        /// </summary>
        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Remove a pop text from the field screen
        /// </summary>
        /// <param name="fieldScreen">calling field screen</param>
        public RemovePopupText(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        /// <summary>
        /// Begin event.
        /// </summary>        
        public override void BeginEvent()
        {
            // The popup is removed as soon as the event begins, and the event ends on its first
            // update.
            fieldScreen.RemovePopupTextByID(textID);
            base.BeginEvent();
        }

        /// <summary>
        /// Called if event is running
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();

            base.Update(gameTime);
        }

        /// <summary>
        /// Load all attributes needed for this event from XML
        /// </summary>
        public override void LoadXML(XElement node)
        {
            XAttribute attribute;

            // text ID
            attribute = node.Attribute("TextID");
            // Throws if TextID is missing or is not an integer.
            textID = int.Parse(attribute.Value);

            base.LoadXML(node);
        }
    }
}

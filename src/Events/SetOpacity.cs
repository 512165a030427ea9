/*
 * An event that reads an opacity from XML and, when it begins, assigns it to the field screen's
 * Opacity. It ends on its first Update call.
 */
using System;
using System.Xml.Linq;
using GaltaVik;

namespace GaltaVik.Events
{
    class SetOpacity : Event
    {
        private float opacity;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public SetOpacity(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.Opacity = opacity;
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // The opacity comes from the attribute named Value; if it is absent, the Value access
            // throws.
            opacity = GaltaVikGame.ParseFloat(node.Attribute("Value").Value);
            base.LoadXML(node);
        }
    }
}

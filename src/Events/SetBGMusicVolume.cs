/*
 * An event that reads a volume from XML and, when it begins, assigns it to the field screen's
 * VolumeModifier. It ends on its first Update call.
 */
using System;
using System.Xml.Linq;
using GaltaVik;

namespace GaltaVik.Events
{
    class SetBGMusicVolume : Event
    {
        private float volume;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public SetBGMusicVolume(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            fieldScreen.VolumeModifier = volume;
            base.BeginEvent();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // The attribute is named Volume here; if it is absent, the Value access throws.
            volume = GaltaVikGame.ParseFloat(node.Attribute("Volume").Value);
            base.LoadXML(node);
        }
    }
}

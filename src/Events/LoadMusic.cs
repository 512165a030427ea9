/*
 * Event that reads a music name from its XML node, asks the field screen to load that music when
 * it begins, and ends on its first update.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    internal class LoadMusic : Event
    {
        string musicName;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public LoadMusic(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // LoadXML must run before this; otherwise musicName is still null when it is passed
            // on.
            this.fieldScreen.LoadMusic(musicName);
            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            // If the node has no MusicName attribute, Attribute returns null and reading Value
            // throws.
            this.musicName = node.Attribute("MusicName").Value;
            base.LoadXML(node);
        }

        public override void Update(GameTime gameTime)
        {
            this.EndEvent();
            base.Update(gameTime);
        }
    }
}

/*
 * Event that reads a flag ID and a boolean from XML, writes them to the game log's flag state when
 * it begins, and ends on its first update.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    internal class SetFlag : Event
    {
        protected int flagID;
        protected bool value;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public SetFlag(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // If LoadXML has not run, this writes the defaults: flag 0 set to false.
            GaltaVikGame.GameLog.SetFlagState(this.flagID, this.value);
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            this.EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // Both attributes are required: a missing one throws on Value, and Parse throws on
            // unreadable text, for example booleans other than "true" or "false" in any letter
            // case.
            this.flagID = int.Parse(node.Attribute("FlagID").Value);
            this.value = bool.Parse(node.Attribute("Value").Value);
            base.LoadXML(node);
        }
    }
}

/*
 * Grants a spell by ID. BeginEvent lowers the field screen's volume modifier, plays the level-up
 * sound and hands the spell to the field screen; the first Update ends the event.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    public class GiveSpell : Event
    {
        private int spellID;
        public int SpellID
        {
            get { return spellID; }
            set { spellID = value; }
        }
        #region Abstract Implementation
        public override bool Asynchronous
        {
            get { return true; }
        }
        #endregion

        public GiveSpell(FieldScreen fieldScreen)
            : base(fieldScreen)
        { }

        public override void BeginEvent()
        {
            // Set to 0.1 before the sound starts and not restored within this event.
            fieldScreen.VolumeModifier = 0.1f;
            GaltaVikGame.PlaySFX("LevelUp");
            fieldScreen.GiveSpell(spellID);

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // SpellID is required; a missing attribute throws.
            spellID = int.Parse(node.Attribute("SpellID").Value);
            base.LoadXML(node);
        }
    }
}

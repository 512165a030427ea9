/*
 * Plays a named sound effect when the event begins and reports itself finished on its first
 * update. Being asynchronous, it lets the next sibling in a sequence begin at the same moment
 * instead of waiting.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;

namespace GaltaVik.Events
{
    class PlaySFX : Event
    {
        string sfxName;
        bool loop = false;

        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public PlaySFX(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // The sound starts before the base bookkeeping marks the event running.
            GaltaVikGame.PlaySFX(sfxName, loop);

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Ending before the base update lets the parent's UpdateRunningEvents remove it in the
            // same frame it first updates.
            EndEvent();

            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            // SFXName must be present; Loop is optional and stays false when absent.
            sfxName = node.Attribute("SFXName").Value;

            if (node.Attribute("Loop") != null)
                loop = bool.Parse(node.Attribute("Loop").Value);


            base.LoadXML(node);
        }
    }
}

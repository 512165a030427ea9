/*
 * Turns one fence on the current map on or off, using the ID and state read from an XML node.
 * BeginEvent writes the state into the game log's fence table for the current map and then onto
 * the matching fence on screen, and the event ends on its first Update.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class ChangeFence : Event
    {
        protected bool enabled;
        protected int fenceID;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public ChangeFence(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // Storing the state in the log keeps it in the map's logged state, not only on the
            // loaded fence object.
            GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].FenceStates[fenceID] = enabled;

            for (int i = 0; i < fieldScreen.Fences.Count; i++)
            {
                if (fieldScreen.Fences[i].ID == fenceID)
                {
                    fieldScreen.Fences[i].Enabled = enabled;
                    // Only the first fence with a matching ID is changed; if no fence matches,
                    // only the log entry is set.
                    break;
                }
            }

            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // The whole change happens in BeginEvent, so the event ends on its first update.
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            fenceID = int.Parse(node.Attribute("ID").Value);
            enabled = bool.Parse(node.Attribute("Enabled").Value);
            base.LoadXML(node);
        }
    }
}

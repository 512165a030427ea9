/*
 * An event that changes one switch on the field screen, either flipping it or forcing a state
 * given in XML, and plays the switch's sound effect. Every door tied to that switch then rechecks
 * whether it opens. The new state is stored in the game log. On its first Update it queues the
 * switch's follow-up event, if there is one, and then ends.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
    public class SwitchTriggered : Event
    {
        public int SwitchID { get; set; }

        protected Switch gameSwitch;
        protected Door door;
        public Door Door
        {
            get { return door; }
            set { door = value; }
        }

        protected bool specificState;
        protected bool specificOn;

        public override bool Asynchronous
        {
            get { return true; }
        }

        public SwitchTriggered(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            // The first switch whose ID matches SwitchID is used.
            for (int i = 0; i < fieldScreen.Switches.Count; i++)
            {
                if(fieldScreen.Switches[i].ID == this.SwitchID)
                {
                    gameSwitch = fieldScreen.Switches[i];
                    break;
                }
            }
            if (specificState)
            {
                // A forced state plays the sound only when it actually changes the switch; for
                // example, forcing on a switch that is already on stays silent.
                if (gameSwitch.SfxContentName != string.Empty && gameSwitch.On != specificOn)
                {
                    GaltaVikGame.PlaySFX(gameSwitch.SfxContentName);
                }
                gameSwitch.On = specificOn;
            }
            else
            {
                gameSwitch.On = !gameSwitch.On;
                // A toggle always changes the state, so the sound plays whenever a sound name is
                // set.
                if (gameSwitch.SfxContentName != string.Empty)
                {
                    GaltaVikGame.PlaySFX(gameSwitch.SfxContentName);
                }
            }

            foreach (Door d in fieldScreen.Doors.Values)
            {
                if (d.UsesSwitchID(this.SwitchID))
                {
                    d.CheckOpen(true);
                }
            }
            // The state is keyed by the current map name and the switch ID, which keeps it in the
            // game log.
            GaltaVikGame.GameLog.MapStates[GaltaVikGame.GameLog.MapName].SwitchStates[gameSwitch.ID] = gameSwitch.On;
  
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // An EventID of zero or below means the switch has no follow-up event.
            if (gameSwitch.EventID > 0)
            {
                fieldScreen.GaltaVikGame.QueueEvent(gameSwitch.EventID);
            }
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            SwitchID = Int32.Parse(node.Attribute("SwitchID").Value);

            // Without SpecificState, the event toggles the switch instead.
            if (node.Attribute("SpecificState") != null)
            {
                this.specificState = true;
                specificOn = bool.Parse(node.Attribute("SpecificState").Value);
            }

            base.LoadXML(node);
        }
    }
}

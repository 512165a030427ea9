/*
 * Sets one field switch's Enabled flag by ID when the event begins, then ends on the first update.
 * LoadXML must run before BeginEvent so that SwitchID and the target state are set.
 */
namespace GaltaVik.Events
{
    using System;
    using System.Xml.Linq;
    using Microsoft.Xna.Framework;
    
    
    //Activates or Deactivates a switch    
    public class EnableSwitch : Event
    {
        public int SwitchID { get; set; }
        public override bool Asynchronous { get { return true; } }

        protected Switch gameSwitch;
        /// <summary>
        /// Defaults to true, so an XML node without an Enabled attribute turns the target switch
        /// on.
        /// </summary>
        protected bool enabled = true;
        
        public EnableSwitch(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {

            // Linear search: the first switch with a matching ID is used.
            for (int i = 0; i < fieldScreen.Switches.Count; i++)
            {
                if (fieldScreen.Switches[i].ID == SwitchID)
                {
                    gameSwitch = fieldScreen.Switches[i];
                    break;
                }
            }

            gameSwitch.Enabled = enabled;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // There is nothing to wait for, so the event ends on its first update.
            EndEvent();
            base.Update(gameTime);
        }

        public override void LoadXML(XElement node)
        {
            SwitchID = int.Parse(node.Attribute("SwitchID").Value);
            if (node.Attribute("Enabled") != null)
            {
                enabled = bool.Parse(node.Attribute("Enabled").Value);
            }
            base.LoadXML(node);
        }
    }
}

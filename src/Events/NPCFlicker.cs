/*
 * Switches on flickering for one field NPC: LoadXML reads the InstanceID attribute, BeginEvent
 * looks that NPC up on the field screen and sets its Flicker flag, and the first Update ends the
 * event.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    internal class NPCFlicker : Event
    {
        protected int instanceID;

        private NPC npc;

        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public NPCFlicker(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            npc = fieldScreen.GetNPCByInstanceID(instanceID);
            npc.Flicker = true;
            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            // A missing InstanceID attribute or a non-integer value throws here.
            instanceID = int.Parse(node.Attribute("InstanceID").Value);
            base.LoadXML(node);
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

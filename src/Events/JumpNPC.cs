/*
 * Makes one field NPC, found by instance ID, jump, and keeps the event running until that jump is
 * over. LoadXML supplies the ID, BeginEvent starts the jump, and each Update advances the NPC
 * until Jumping clears.
 */
namespace GaltaVik.Events
{
    using System;
    using System.Xml.Linq;
    using Microsoft.Xna.Framework;
    
    
    //Makes an NPC jump once
    class JumpNPC : Event
    {
        protected int instanceID;
        protected NPC npc;
        protected bool asynchronous;

        public override bool Asynchronous { get { return asynchronous; } }

        public JumpNPC(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            npc = fieldScreen.GetNPCByInstanceID(instanceID);
            npc.Jump();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // Once the jump is over the event ends; otherwise this call moves the NPC forward one
            // frame.
            if (!npc.Jumping)
            {
                EndEvent();
            }
            else
            {
                npc.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            // Clears any movement left over from the jump before the reference is dropped.
            npc.MovementDirection = Vector2.Zero;
            npc = null;
            base.EndEvent();
        }

        public override void LoadXML(XElement node)
        {
            instanceID = int.Parse(node.Attribute("InstanceID").Value);
            base.LoadXML(node);
        }
    }
}

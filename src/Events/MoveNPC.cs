/*
 * Scripted event that walks an NPC, found by instance id, toward a waypoint at a fixed step per
 * update. When Speed is zero it instead places the NPC at once and can set its facing. BeginEvent
 * resolves the NPC and target. Update steps the NPC, sets its heading, movement direction and
 * animation, and ends once the distance left is below one step. EndEvent clears the movement and
 * drops the NPC reference.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class MoveNPC : Event
    {
        protected Vector2 desiredPosition;
        protected float speed;
        protected Vector2 position;
        protected int instanceID;
        protected NPC npc;
        /// <summary>
        /// -1 means no waypoint. Only positive ids are looked up, so 0 also counts as none and
        /// desiredPosition stays at its default.
        /// </summary>
        protected int waypointID = -1;
        protected bool asynchronous;
        protected AvatarDirection direction;
        protected bool changeDirection;

        public override bool Asynchronous
        {
            get { return asynchronous; }
        }


        public MoveNPC(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            
            npc = fieldScreen.GetNPCByInstanceID(instanceID);
            
            position = npc.Position;
            if (waypointID > 0)
            {
                // The target is the waypoint's top-left bounds corner, not its centre.
                TiledLib.MapObject waypoint = fieldScreen.Waypoints[waypointID];
                desiredPosition = new Vector2(waypoint.Bounds.X, waypoint.Bounds.Y);
            }

            // Speed zero: move to the waypoint and turn, if asked, here; Update then ends the
            // event on its first frame.
            if (speed == 0f)
            {
                if (waypointID > 0)
                {
                    npc.Position = desiredPosition;
                }
                if (changeDirection)
                    npc.Direction = direction;
            }


            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if (speed == 0f)
            {
                npc.Update(gameTime);
                EndEvent();
            }
            else
            {
                // Each update moves a fixed speed, not scaled by frame time. With speed 2 and 7
                // units to go, the distance left drops to 5, 3 and 1, then 1 < 2 ends the event,
                // so the NPC can stop short by less than one step.
                Vector2 dir = desiredPosition - npc.Position;
                float distance = dir.Length();

                // if we have reached the wp
                if (distance < speed)
                {
                    EndEvent();
                }
                else
                {
                    dir.Normalize();

                    npc.Position += dir * speed;
                    npc.Heading = dir;
                    npc.MovementDirection = dir;

                    npc.UpdateAnimationTimer(gameTime);
                    npc.UpdateSpriteSheet();
                }
            }
            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            // Runs on both the instant and walking paths. The NPC reference is dropped here and
            // looked up again by the next BeginEvent.
            npc.MovementDirection = Vector2.Zero;
            npc = null;
            base.EndEvent();
        }

        public override void LoadXML(XElement node)
        {
            // InstanceID and Speed are required. The Direction name is matched case-insensitively
            // and sets changeDirection only when present.
            instanceID = int.Parse(node.Attribute("InstanceID").Value);
            speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            if (node.Attribute("WaypointID") != null)
            {
                waypointID = int.Parse(node.Attribute("WaypointID").Value);
            }
            if (node.Attribute("Asynchronous") != null)
            {
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            }
            if (node.Attribute("Direction") != null)
            {
                direction = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), node.Attribute("Direction").Value, true);
                changeDirection = true;
            }
            base.LoadXML(node);
        }
    }
}

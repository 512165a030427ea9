/*
 * A scripted event that moves the enemy with a given EnemyID to a target, either at once or at a
 * fixed speed per update, and can also set its facing. The target comes from a waypoint plus an
 * Offset in tiles, a Distance in tiles, or a CurrentPositionOffset in pixels. BeginEvent resolves
 * the target and enables the enemy. With Speed 0 the move and facing apply in BeginEvent, and
 * Update just ends the event. Otherwise Update steps the enemy toward the target until it is
 * within one step, then snaps it there and ends. EndEvent resets the enemy's animation and drops
 * the reference.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GaltaVik;
using Microsoft.Xna.Framework;
using TiledLib;

namespace GaltaVik.Events
{
    class MoveEnemy : Event
    {
        protected int waypointID = -1;
        protected Vector2 distance = Vector2.Zero; //tiles

        protected Vector2 desiredPosition;
        protected float speed =0;

        protected Vector2 position;
        /// <summary>
        /// In pixels, unlike distance and offset, which are in tiles.
        /// </summary>
        protected Vector2 currentPositionOffset;

        protected int enemyID;
        protected Enemy enemy;

        protected bool asynchronous = false;
        public override bool Asynchronous
        {
            get { return asynchronous; }
        }

        protected AvatarDirection direction;
        protected bool changeDirection = false;
        Vector2 offset = Vector2.Zero;

        public MoveEnemy(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            enemy = fieldScreen.GetEnemyByEnemyID(enemyID);
            enemy.Enabled = true;
            position = enemy.Position;
            
            // Only positive waypoint IDs are used; the default -1 and an ID of 0 skip waypoint
            // targeting. Offset is scaled by TileWidth on both axes.
            if (waypointID > 0)
            {
                MapObject  target = fieldScreen.Waypoints[waypointID];
                desiredPosition = new Vector2(target.Bounds.X, target.Bounds.Y);
                desiredPosition += offset * fieldScreen.Map.TileWidth;
            }
            //distance to a spycified target
            else if (distance != Vector2.Zero)
            {
                // TileWidth scales both axes: Distance (2, -1) with 16-px tiles targets 32 px
                // right and 16 px up.
                desiredPosition = position + (distance * fieldScreen.Map.TileWidth);
            }

            //just move and stuff from whereever it currently is
            if (currentPositionOffset != Vector2.Zero)
            {
                desiredPosition = position + (currentPositionOffset);
            }

            if (speed == 0)
            {
                // The enemy is only teleported when some target was given; with Speed 0 and no
                // target, only the facing changes.
                if (waypointID > 0 || distance != Vector2.Zero || currentPositionOffset != Vector2.Zero)
                {
                    enemy.Position = desiredPosition;
                }
                if (changeDirection)
                {
                    enemy.Direction = direction;
                }
            }
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if(speed == 0)
            {
                enemy.UpdateSpriteSheetPosition(gameTime);
                EndEvent();
            }
            else
            {
                Vector2 heading = desiredPosition - enemy.Position;
                float distToTarget = heading.Length();
                
                // Snapping when within one step avoids overshoot: at speed 2 with 1.5 px left, the
                // enemy lands exactly on the target.
                if (distToTarget <= speed)
                {
                    enemy.Position = desiredPosition;
                    if (changeDirection)
                    {
                        enemy.Direction = direction;
                    }
                    enemy.UpdateSpriteSheetPosition(gameTime);
                    EndEvent(); //done
                }
                else
                {
                    heading.Normalize();
                    enemy.Position += heading * speed;
                    enemy.Heading = heading;                
                    enemy.UpdateAnimationTimer(gameTime);
                    enemy.UpdateSpriteSheetPosition(gameTime);
                }
            }
            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            enemy.ResetAnimationTimer();
            enemy = null;
            
            base.EndEvent();
        }

        
        public override void LoadXML(System.Xml.Linq.XElement node)
        {
            //parse all the bits
            enemyID = Int32.Parse(node.Attribute("EnemyID").Value);
            // Speed is required and is in pixels per Update.
            speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            
            if (node.Attribute("WaypointID") != null)
            {
                waypointID = Int32.Parse(node.Attribute("WaypointID").Value);
            }

            if (node.Attribute("Distance") != null)
            {
                distance = GaltaVikGame.Vector2FromString(node.Attribute("Distance").Value);
            }

            if (node.Attribute("CurrentPositionOffset") != null)
            {
                currentPositionOffset = GaltaVikGame.Vector2FromString(node.Attribute("CurrentPositionOffset").Value);
            }
            if (node.Attribute("Asynchronous") != null)
            {
                asynchronous = bool.Parse(node.Attribute("Asynchronous").Value);
            }
            
            if (node.Attribute("Direction") != null)
            {
                changeDirection = true;
                // Case-insensitive, and the presence of the attribute alone turns on
                // changeDirection.
                direction = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), node.Attribute("Direction").Value, true);
            }

            if (node.Attribute("Offset") != null)
            {
                offset = GaltaVikGame.Vector2FromString(node.Attribute("Offset").Value);
            }

            base.LoadXML(node);
        }
    }
}

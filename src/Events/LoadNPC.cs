/*
 * Reads an NPC's template ID, instance ID, tile position, movement type and facing from XML
 * attributes, then creates that NPC instance, spawns it and adds it to the field screen's NPC
 * list. LoadXML must run before BeginEvent, and BeginEvent before Update, because Update uses the
 * npc created in BeginEvent. Update advances the NPC once and ends the event in the same call.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Events
{
    class LoadNPC:Event
    {
        /// <summary>
        /// Held in tile units, not pixels; BeginEvent scales it by the map's tile size.
        /// </summary>
        protected Vector2 position;
        protected int npcID;
        protected int instanceID;
        protected NPCMovementType movementType;
        protected AvatarDirection direction;

        private NPC npc;

        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }
        #region Constructor
        public LoadNPC(FieldScreen fieldScreen) : base(fieldScreen){}
        #endregion

        #region Action
        public override void BeginEvent()
        {
            npc = GaltaVikGame.NPCS[npcID].CreateInstance(instanceID);

            npc.Initialize();
            npc.LoadContent();
            // Tile coordinates times tile size give pixels, e.g. position (3,5) on 32x32 tiles
            // spawns at (96,160).
            npc.Spawn(new Vector2(position.X * this.fieldScreen.Map.TileWidth,
                                  position.Y * this.fieldScreen.Map.TileHeight));
            npc.MovementType = movementType;

            this.fieldScreen.NPCs.Add(npc);

            npc.Direction = direction;

            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            npcID = int.Parse(node.Attribute("NPCID").Value);
            instanceID = int.Parse(node.Attribute("InstanceID").Value);
            position = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
            // Parsing ignores case, so any casing of a member name is accepted; an unknown name or
            // a missing attribute throws.
            movementType = (NPCMovementType)Enum.Parse(typeof(NPCMovementType), 
                node.Attribute("MovementType").Value,true);
            direction = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), 
                node.Attribute("Direction").Value, true);
            base.LoadXML(node);
        }

        #endregion

        #region Updating

        public override void Update(GameTime gameTime)
        {

            npc.Update(gameTime);

            EndEvent();
            base.Update(gameTime);
        }


        #endregion
    }
}

/*
 * A map door built from a Tiled map object that opens or closes according to switch states. The
 * constructor reads its position, collision box and texture name, plus optional properties. The
 * on-switch list defaults to the door's own ID and the off-switch list to just -1. CheckOpen
 * recomputes the state from the field screen's switches. When the state changes it plays a sound,
 * and if the door closes onto the player it pushes the player out. Draw shows one half of the
 * texture loaded in LoadContent, chosen by the open flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace GaltaVik
{
    public class Door : DrawableEntity
    {
        protected int id;
        public int ID { get { return id; } }

        protected int[] switchIDs;
        /// <summary>
        /// Switches that must be off for the door to count as open.
        /// </summary>
        protected int[] offSwitchIDs;

        public int[] SwitchIDs
        {
            get { return switchIDs; }
        }

        public int[] OffSwitchIDs
        {
            get { return offSwitchIDs; }
        }

        private int spriteSheetX;

        private Texture2D spriteSheet;

        public int SpriteWidth 
        { 
            // The texture holds two side-by-side frames: closed at x 0 and open at x equal to half
            // the width.
            get { return spriteSheet.Width / 2; }
        }

        public int SpriteHeight
        {
            get { return spriteSheet.Height; }
        }

        private string contentName;
        public string ContentName
        {
            get { return contentName; }
            set { this.contentName = value; }
        }

        private bool open;
        public bool Open
        {
            get { return open; }
            set { open = value; }
        }

        int eventID = -1;
        public int EventID
        {
            get { return eventID; }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                // collisionBox is relative to position. For example, position (320, 64) with box
                // (0, 16, 32, 16) yields the world box (320, 80, 32, 16).
                return new Rectangle((int)position.X + collisionBox.Left, (int)position.Y + collisionBox.Top, collisionBox.Width, collisionBox.Height);
            }
        }

        bool disableSFX = false;

        public Door(MapObject mapObject, FieldScreen fieldScreen)
            :base(fieldScreen)
        {
            // Unlike the optional properties below, these are read with no null check, so the map
            // object must define them.
            this.id = Int32.Parse(mapObject.Properties["ID"].RawValue);
            this.ContentName = mapObject.Properties["ContentName"].RawValue;
            this.Position = new Vector2(mapObject.Bounds.X, mapObject.Bounds.Y);
            this.collisionBox = GaltaVikGame.RectangleFromString(mapObject.Properties["CollisionBox"].RawValue);
            this.open = false;

            if (mapObject.Properties["EventID"] != null) { eventID = Int32.Parse(mapObject.Properties["EventID"].RawValue); }
            if (mapObject.Properties["DisableSFX"] != null) { disableSFX = bool.Parse(mapObject.Properties["DisableSFX"].RawValue); }
            if (mapObject.Properties["Open"] != null) { open = bool.Parse(mapObject.Properties["Open"].RawValue); }
            if (mapObject.Properties["DesiredDrawOrder"] != null) { DesiredDrawOrder = Int32.Parse(mapObject.Properties["DesiredDrawOrder"].RawValue); }

            if (mapObject.Properties["SwitchIDs"] != null)
            {
                // A list such as "3,7" becomes {3, 7}; every entry must parse as an int.
                string[] stringSwitches = mapObject.Properties["SwitchIDs"].RawValue.Split(new char[] { ',' });
                switchIDs = new int[stringSwitches.Length];
                for (int i = 0; i < stringSwitches.Length; i++)
                {
                    switchIDs[i] = Int32.Parse(stringSwitches[i]);
                }
            }
            else
            {
                // Without SwitchIDs the door is keyed to the switch sharing its own ID.
                switchIDs = new int[] { this.id };
            }

            if (mapObject.Properties["OffSwitchIDs"] != null)
            {
                string[] stringSwitches = mapObject.Properties["OffSwitchIDs"].RawValue.Split(new char[] { ',' });
                offSwitchIDs = new int[stringSwitches.Length];
                for (int i = 0; i < stringSwitches.Length; i++)
                {
                    offSwitchIDs[i] = Int32.Parse(stringSwitches[i]);
                }
            }
            else
            {
                // Without OffSwitchIDs the list holds only -1, which UsesSwitchID and CheckOpen
                // compare like any other ID.
                offSwitchIDs = new int[] {-1 };
            }
            
        }

        /// <summary>
        /// True if the ID appears in either list; on-switches are checked before off-switches.
        /// </summary>
        public bool UsesSwitchID(int switchID)
        {
            for (int i = 0; i < switchIDs.Length; i++)
            {
                if (switchIDs[i] == switchID)
                {
                    return true;
                }
            }

            for (int i = 0; i < offSwitchIDs.Length; i++)
            {
                if (offSwitchIDs[i] == switchID)
                {
                    return true;
                }
            }
            return false;
        }

        public void CheckOpen(bool playSFX)
        {
            bool originalOpen = open;
            // Starts as open, and any failing switch closes it. Listed IDs with no matching switch
            // in FieldScreen.Switches impose nothing, so a door none of whose switches exist ends
            // up open.
            bool newOpen = true;

            for (int i = 0; i < FieldScreen.Switches.Count; i++)
            { 
                for (int s = 0; s < switchIDs.Length; s++)
                {
                    if (FieldScreen.Switches[i].ID == switchIDs[s] && !FieldScreen.Switches[i].On)
                    {
                        newOpen = false;
                    }
                }
                for (int s = 0; s < offSwitchIDs.Length; s++)
                {
                    if (FieldScreen.Switches[i].ID == offSwitchIDs[s] && FieldScreen.Switches[i].On)
                    {
                        newOpen = false;
                    }
                }
            }

            // Only a change of state triggers the sound and the player push; repeat calls with
            // unchanged switches do nothing.
            if (originalOpen != newOpen)
            {
                if (playSFX && !disableSFX)
                {
                    GaltaVikGame.PlaySFX("DoorOpened");
                }
                open = newOpen;

                // When closing onto the player's feet, the player moves to whichever door edge is
                // nearer their bottom. For a door spanning y 100 to 132 and a player bottom at
                // 128, the distances are 4 and 28, so the player is placed at y 132.
                if(!newOpen)
                {
                    Rectangle footBox = FieldScreen.Player.WorldSpaceFootBox;
                    if (footBox.Intersects(WorldSpaceCollisionBox))
                    {
                        if (Math.Abs(WorldSpaceCollisionBox.Bottom - FieldScreen.Player.WorldSpaceCollisionBox.Bottom)
                            < Math.Abs(WorldSpaceCollisionBox.Top - FieldScreen.Player.WorldSpaceCollisionBox.Bottom))
                        {
                            FieldScreen.SetPlayerPosition(new Vector2(FieldScreen.Player.Position.X, WorldSpaceCollisionBox.Bottom));
                        }
                        else
                        {
                            FieldScreen.SetPlayerPosition(new Vector2(FieldScreen.Player.Position.X, WorldSpaceCollisionBox.Top - FieldScreen.Player.SpriteHeight));
                        }
                    }
                }
            }
        }

        public override void LoadContent()
        {
            // Must run before Draw or the SpriteWidth and SpriteHeight getters, which read this
            // texture.
            spriteSheet = FieldScreen.Content.Load<Texture2D>(contentName);
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            if (open)
            {
                spriteSheetX = SpriteWidth;
            }
            else
            {
                spriteSheetX = 0;
            }

            FieldScreen.SpriteBatch.Draw(spriteSheet, position, new Rectangle(spriteSheetX, 0, SpriteWidth, SpriteHeight), Color.White);
            base.Draw(gameTime);
        }
    }
}

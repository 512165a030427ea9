/*
 * Map switch built from a Tiled object's properties. It draws either a two-frame sheet from
 * ContentName, left half off and right half on, or separate off and on sheets whose columns
 * animate over animLength. Setting On changes state only while the one-second switchTimer is idle.
 * Update and Draw do nothing while disabled. The constructor supplies the content names that
 * LoadContent needs, and LoadContent must run before Draw or the size properties, which read
 * currentSpriteSheet.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;

namespace GaltaVik
{
    public class Switch : DrawableEntity
    {
        private int id;
        /// <summary>
        /// -1 means no flag; only positive ids are written to the game log.
        /// </summary>
        private int flagID = -1;
        private int keyItemID;
        private int spriteSheetX;

        private bool on;
        private bool allowPlayerSwitch = true;

        protected int eventID = -1;

        private bool allowProjectileHit = true;
        private bool oneWay = false;

        private string contentName = string.Empty;
        private string offContentName = string.Empty;
        private string onContentName = string.Empty;

        /// <summary>
        /// Length of one full off or on animation cycle; each frame gets an equal share.
        /// </summary>
        private float animLength = 750f;
        private float animTimer = 0f;

        /// <summary>
        /// Frame column counts of the off and on textures, used both to slice each texture and to
        /// pick the frame.
        /// </summary>
        private int offNumCols = 1;
        private int onNumCols = 1;

        private string sfxContentName = "Click";

        /// <summary>
        /// Blocks further On changes for 1000 after each accepted change.
        /// </summary>
        private Timer switchTimer = new Timer();

        private SpriteSheet offSpriteSheet;
        private SpriteSheet onSpriteSheet;

        private SpriteSheet twoWaySpriteSheet;
        private SpriteSheet currentSpriteSheet;

        public bool AllowPlayerSwitch
        {
            get { return allowPlayerSwitch; }
        }

        public string SfxContentName
        {
            get { return sfxContentName; }
        }

        public int KeyItemID
        {
            get { return keyItemID; }
        }

        public int EventID
        {
            get { return eventID; }
        }

        public bool AllowProjectileHit
        {
            get { return allowProjectileHit; }
        }

        public bool OneWay
        {
            get { return oneWay; }
        }

        /// <summary>
        /// Size comes from the active sheet, so reading it before LoadContent sets one fails on a
        /// null sheet.
        /// </summary>
        public int SpriteWidth
        {
            get { return currentSpriteSheet.SpriteWidth; }
        }

        public int SpriteHeight
        {
            get { return currentSpriteSheet.SpriteHeight; }
        }

        public string ContentName
        {
            get { return contentName; }
            set { contentName = value; }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, SpriteWidth, SpriteHeight);
            }
        }

        /// <summary>
        /// An accepted change swaps the sheet and frame at once instead of waiting for Update. A
        /// set during the cooldown is ignored.
        /// </summary>
        public bool On
        {
            get { return on; }
            set
            {
                if (!switchTimer.Running)
                {
                    on = value;
                    switchTimer.Play(1000f);

                    if (twoWaySpriteSheet != null)
                    {
                        currentSpriteSheet = twoWaySpriteSheet;
                        if (on)
                        {
                            spriteSheetX = SpriteWidth;
                        }
                        else
                        {
                            spriteSheetX = 0;
                        }
                    }
                    else
                    {
                        if (on)
                        {
                            currentSpriteSheet = onSpriteSheet;
                        }
                        else
                        {
                            currentSpriteSheet = offSpriteSheet;
                        }
                        spriteSheetX = 0;
                    }
                }

                // This runs whether or not the set was accepted, so the flag records the actual
                // state, not the requested one.
                if (flagID > 0)
                    GaltaVikGame.GameLog.SetFlagState(flagID, On);
            }
        }

        public bool Switching
        {
            get { return switchTimer.Running; }
        }

        public int ID
        {
            get { return id; }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Switch class.
        /// </summary>
        public Switch(MapObject o, FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            // ID is required; every other property is optional and a missing one reads as null.
            id = int.Parse(o.Properties["ID"].RawValue);
            Position = new Vector2(o.Bounds.X, o.Bounds.Y);

            if (o.Properties["AllowPlayerSwitch"] != null)
            {
                allowPlayerSwitch = bool.Parse(o.Properties["AllowPlayerSwitch"].RawValue);
            }

            // The field is set directly rather than through On, so loading starts no timer and
            // writes no flag.
            if (o.Properties["On"] != null)
                on = bool.Parse(o.Properties["On"].RawValue);
            else
                on = false;

            if (o.Properties["FlagID"] != null)
                flagID = int.Parse(o.Properties["FlagID"].RawValue);

            if (o.Properties["Enabled"] != null)
            {
                this.Enabled = bool.Parse(o.Properties["Enabled"].RawValue);
            }
            else
            {
                this.Enabled = true;
            }

            if (o.Properties["SfxContentName"] != null)
            {
                sfxContentName = o.Properties["SfxContentName"].RawValue;
            }

            if (o.Properties["ContentName"] != null)
            {
                contentName = o.Properties["ContentName"].RawValue;
            }

            if (o.Properties["OffContentName"] != null)
            {
                offContentName = o.Properties["OffContentName"].RawValue;
            }

            if (o.Properties["OnContentName"] != null)
            {
                onContentName = o.Properties["OnContentName"].RawValue;
            }
            #region OnAnimFrames
            // OnAnimFrames and OffAnimFrames are rejected outright; frame counts come from
            // OnNumCols and OffNumCols.
            if (o.Properties["OnAnimFrames"] != null)
            {
                throw new Exception("Invalid parameter OnAnimFrames");
            }
            #endregion

            #region OffAnimFrames
            if (o.Properties["OffAnimFrames"] != null)
            {
                throw new Exception("Invalid parameter OffAnimFrames");
            }
            #endregion

            if (o.Properties["OnNumCols"] != null)
            {
                onNumCols = int.Parse(o.Properties["OnNumCols"].RawValue);
            }

            if (o.Properties["OffNumCols"] != null)
            {
                offNumCols = int.Parse(o.Properties["OffNumCols"].RawValue);
            }

            if (o.Properties["AllowProjectileHit"] != null)
                allowProjectileHit = bool.Parse(o.Properties["AllowProjectileHit"].RawValue);

            if (o.Properties["OneWay"] != null)
                oneWay = bool.Parse(o.Properties["OneWay"].RawValue);

            if (o.Properties["EventID"] != null)
                eventID = int.Parse(o.Properties["EventID"].RawValue);

            if (o.Properties["KeyItemID"] != null)
                keyItemID = int.Parse(o.Properties["KeyItemID"].RawValue);

            if (o.Properties["AnimLength"] != null)
            {
                animLength = GaltaVikGame.ParseFloat(o.Properties["AnimLength"].RawValue);
            }

            if (o.Properties["DesiredDrawOrder"] != null)
                DesiredDrawOrder = int.Parse(o.Properties["DesiredDrawOrder"].RawValue);
        }

        #endregion

        public override void LoadContent()
        {
        
            // The ContentName texture is split into two equal halves, so a 64-wide texture gives
            // 32-wide frames at x 0 and x 32.
            if (contentName != string.Empty)
            {
                Texture2D contentNameTexture = FieldScreen.Content.Load<Texture2D>(contentName);
                twoWaySpriteSheet = new SpriteSheet(
                    contentNameTexture,
                    contentNameTexture.Width / 2,
                    contentNameTexture.Height);
                currentSpriteSheet = twoWaySpriteSheet;
            }

            // OnContentName is loaded alongside the off texture whenever OffContentName is set.
            if (offContentName != string.Empty)
            {
                Texture2D texture = FieldScreen.Content.Load<Texture2D>(offContentName);
                offSpriteSheet = new SpriteSheet(texture, texture.Width / offNumCols, texture.Height);
                
                texture = FieldScreen.Content.Load<Texture2D>(onContentName);
                onSpriteSheet = new SpriteSheet(texture, texture.Width / onNumCols, texture.Height);
                
                // If both kinds of content are named, the off sheet becomes current here. Update
                // switches back to the two-way sheet whenever it exists.
                currentSpriteSheet = offSpriteSheet;
            }
            
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            FieldScreen.SpriteBatch.Draw(
                currentSpriteSheet.Texture,
                Position,
                new Rectangle(spriteSheetX, 0,
                SpriteWidth, SpriteHeight),
                Color.White);

            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            switchTimer.Update(gameTime);

            // The two-way sheet is not animated: it shows only the frame for the current state.
            if (twoWaySpriteSheet != null)
            {
                currentSpriteSheet = twoWaySpriteSheet;
                if (on)
                {
                    spriteSheetX = SpriteWidth;
                }
                else
                {
                    spriteSheetX = 0;
                }
            }
            else
            {
                // animTimer wraps modulo animLength, so the frame index stays below the column
                // count. With animLength 750, 3 on columns and animTimer 500, 500 / 750 * 3 = 2,
                // which gives frame 2 at x = 2 * SpriteWidth.
                animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % animLength;
                int animFrame = 0;
                if (on)
                {
                    currentSpriteSheet = onSpriteSheet;
                    animFrame = (int)(animTimer / animLength * onNumCols);
                    
                }
                else
                {
                    currentSpriteSheet = offSpriteSheet;
                    animFrame = (int)(animTimer / animLength * offNumCols);
                }
                spriteSheetX = currentSpriteSheet.SpriteWidth * animFrame;
            }

            base.Update(gameTime);
        }
    }
}

/*
 * Draws a save point as a looping three-frame animation cut from equal-width columns of one sprite
 * sheet, placed at the top-left corner of the map object it is built from. Update turns elapsed
 * milliseconds into a frame index, Draw copies that column, and the collision box is one frame's
 * size. SpriteWidth and SpriteHeight read the sheet, so LoadContent must run before Update, Draw
 * or any collision check.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using TiledLib;

namespace GaltaVik
{
    public class SavePoint : DrawableEntity
    {
        private int spriteSheetX = 0;
        private Texture2D spriteSheet;
        private float animTimer = 0;

        public int SpriteWidth
        {
            get { return spriteSheet.Width / 3; }
        }

        public int SpriteHeight
        {
            get { return spriteSheet.Height; }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, SpriteWidth, SpriteHeight);
            }
        }

        protected int[] animSequence = new int[] { 0, 1, 2 };

        public SavePoint(MapObject mapObject, FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            Position = new Vector2(mapObject.Bounds.X, mapObject.Bounds.Y);
        }

        public override void LoadContent()
        {
            spriteSheet = FieldScreen.Content.Load<Texture2D>("SavePointSm");
                
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            float animTime = 500;

            // animTimer wraps every 500 ms and is scaled to a frame index. At 400 ms, 3 * 400 /
            // 500 = 2.4, which truncates to frame 2, so each frame shows for about 167 ms.
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % animTime;
            int index = (int)(animSequence.Length * animTimer / animTime);

            spriteSheetX = SpriteWidth * animSequence[index];

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            FieldScreen.SpriteBatch.Draw(
                spriteSheet,
                Position,
                new Rectangle(spriteSheetX, 0, SpriteWidth, SpriteHeight),
                Color.White
                );

            base.Draw(gameTime);
        }
    }
}

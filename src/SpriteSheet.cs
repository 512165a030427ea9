/*
 * Wraps a texture that holds a grid of equal-sized frames and keeps a copy of all its pixels,
 * exposed as CollisionData. Width and Height give the whole texture, while SpriteWidth and
 * SpriteHeight give one frame, so a frame's column starts at SpriteWidth times its index.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class SpriteSheet
    {
        protected Color[] collisionData;
        Texture2D texture;
        protected int spriteWidth;
        protected int spriteHeight;

        public Color[] CollisionData
        {
            get { return collisionData; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { }
        }

        public int SpriteWidth
        {
            get { return spriteWidth; }
        }

        public int SpriteHeight
        {
            get { return spriteHeight; }
        }

        public int Width
        {
            get { return texture.Width; }
        }

        public int Height
        {
            get { return texture.Height; }
        }

        public SpriteSheet(Texture2D texture, int spriteWidth, int spriteHeight)
        {
            this.texture = texture;

            // Holds one Color per pixel in row order, read once here; a 256 by 128 texture gives
            // 32768 entries.
            collisionData = new Color[texture.Width * texture.Height];
            texture.GetData(collisionData);

            this.spriteWidth = spriteWidth;
            this.spriteHeight = spriteHeight;
        }
    }
}

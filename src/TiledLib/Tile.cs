using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    /// <summary>
    /// One tile of a tileset; map cells share the Tile object of their gid.
    /// </summary>
    public class Tile
    {
        private Texture2D texture;
        private Rectangle source;

        public PropertyCollection Properties { get; private set; }

        internal Tile(Texture2D texture, Rectangle source, PropertyCollection properties)
        {
            this.texture = texture;
            this.source = source;
            Properties = properties;
        }

        public void DrawOrthographic(SpriteBatch spriteBatch, Vector2 position, float opacity, float scale, float depth)
        {
            spriteBatch.Draw(texture, position, source, Color.White * opacity, 0f, Vector2.Zero, scale, SpriteEffects.None, depth);
        }
    }
}

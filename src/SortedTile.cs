/*
 * Wraps one map tile as a drawable entity, drawn at its own position at scale 1.
 */
using Microsoft.Xna.Framework;
using TiledLib;

namespace GaltaVik
{
    class SortedTile : DrawableEntity
    {
        public Tile Tile { get; set; }
        public int Layer { get; set; }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                // The box is one tile in size with its top pushed down by Layer pixels; for
                // example, position (32, 48) with Layer 8 and 16×16 tiles gives (32, 56, 16, 16).
                return new Rectangle((int)position.X, (int)position.Y + Layer, FieldScreen.Map.TileWidth, FieldScreen.Map.TileHeight);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Tile.DrawOrthographic(FieldScreen.SpriteBatch, position, 1f, 1f, 0f);
        }

        public SortedTile(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }
    }
}

using Microsoft.Xna.Framework;

namespace TiledLib
{
    /// <summary>
    /// An object of an object group: Tiled type (or class), bounds in world px, properties.
    /// </summary>
    public class MapObject
    {
        public string Type { get; private set; }
        public Rectangle Bounds { get; private set; }
        public PropertyCollection Properties { get; private set; }

        internal MapObject(string type, Rectangle bounds, PropertyCollection properties)
        {
            Type = type;
            Bounds = bounds;
            Properties = properties;
        }
    }
}

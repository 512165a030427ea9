using System.Collections.Generic;

namespace TiledLib
{
    /// <summary>
    /// A layer of a map, in .tmx order: a TileLayer or a MapObjectLayer.
    /// </summary>
    public abstract class MapLayer
    {
        public string Name { get; internal set; }
        public bool Visible { get; internal set; }
        public float Opacity { get; internal set; }
    }

    public class TileLayer : MapLayer
    {
        /// <summary>
        /// [x, y]; null is an empty cell.
        /// </summary>
        public Tile[,] Tiles { get; internal set; }
    }

    public class MapObjectLayer : MapLayer
    {
        public List<MapObject> Objects { get; private set; }

        public MapObjectLayer()
        {
            Objects = new List<MapObject>();
        }
    }
}

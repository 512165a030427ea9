/*
 * Holds a loaded orthogonal map and answers the game's questions about it. The constructor turns
 * map properties into typed settings. The tile queries convert a cell or world position to a cell
 * and scan each layer's tile at that cell for a property. Draw culls to the camera and draws the
 * tile layers in order. The queries share OnMap and TileProperty, so off-map cells and object
 * layers simply yield nothing. Draw hands one layer's tiles, and a callback after that layer, to
 * the game so its sprites can be placed between layers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    public delegate void DrawSpriteLayerHandler(Map map);
    /// <summary>
    /// layer is the index into Layers of the tile being handed over, which is always the clamped
    /// SpriteLayer.
    /// </summary>
    public delegate void AddSortedTileHandler(Vector2 position, Tile tile, int layer);

    /// <summary>
    /// An orthogonal Tiled map, loaded with Content.Load&lt;TiledLib.Map&gt; (see MapReader).
    /// Layers[0] is the collision layer: any tile on it blocks.
    /// </summary>
    public class Map
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }
        public PropertyCollection Properties { get; private set; }
        public List<MapLayer> Layers { get; private set; }

        /// <summary>
        /// Raised once per Draw, at layer index SpriteLayer (after the last layer when SpriteLayer >= Layers.Count).
        /// </summary>
        public event DrawSpriteLayerHandler OnDrawSpriteLayer;
        /// <summary>
        /// Raised instead of drawing for each visible tile of the layer at index SpriteLayer, before OnDrawSpriteLayer.
        /// </summary>
        public event AddSortedTileHandler OnAddSortedTile;
        /// <summary>
        /// Index into Layers; Draw clamps it to 0..Layers.Count, so a negative value acts as layer
        /// 0 and a large value as after every layer.
        /// </summary>
        public int SpriteLayer { get; set; }
        /// <summary>
        /// Multiplied with each layer's own opacity when Draw tints a tile: 0.5 with a layer at 0.8
        /// draws at 0.4.
        /// </summary>
        public float Opacity { get; set; }

        // Settings from the map properties of the same names.
        public bool AttackDisabled { get; private set; }
        public bool FixedCamera { get; private set; }
        public bool FixedBackground { get; private set; }
        public bool WarpEnabled { get; private set; }
        public bool SaveAnywhere { get; private set; }
        public Vector2 BackgroundVelocity { get; private set; }
        public Vector2 Background2Velocity { get; private set; }
        public Vector2 ForegroundVelocity { get; private set; }
        public Point BackgroundRepeat { get; private set; }
        public Point Background2Repeat { get; private set; }
        public Point ForegroundRepeat { get; private set; }
        public BlendState ForegroundBlendMode { get; private set; }
        public BlendState Background2BlendMode { get; private set; }
        public float ForegroundOpacity { get; private set; }
        public float Background2Opacity { get; private set; }

        internal Map(int width, int height, int tileWidth, int tileHeight, PropertyCollection properties, List<MapLayer> layers)
        {
            Width = width;
            Height = height;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            Properties = properties;
            Layers = layers;
            // With the default 3, the fourth layer in .tmx order, counting object groups, is the
            // one handed to OnAddSortedTile.
            SpriteLayer = 3;
            Opacity = 1f;

            // Each setting falls back to its default when the property is missing, but a present
            // value must parse, since bool.Parse and float.Parse throw a FormatException
            // otherwise. WarpEnabled is the one flag that defaults to true.
            AttackDisabled = bool.Parse(Setting("AttackDisabled", "false"));
            FixedCamera = bool.Parse(Setting("FixedCamera", "false"));
            FixedBackground = bool.Parse(Setting("FixedBackground", "false"));
            WarpEnabled = bool.Parse(Setting("WarpEnabled", "true"));
            SaveAnywhere = bool.Parse(Setting("SaveAnywhere", "false"));
            BackgroundVelocity = Pair("BackgroundVelocity", "0,0");
            Background2Velocity = Pair("Background2Velocity", "0,0");
            ForegroundVelocity = Pair("ForegroundVelocity", "0,0");
            BackgroundRepeat = Repeat("BackgroundRepeat");
            Background2Repeat = Repeat("Background2Repeat");
            ForegroundRepeat = Repeat("ForegroundRepeat");
            ForegroundBlendMode = Blend("ForegroundBlendMode");
            Background2BlendMode = Blend("Background2BlendMode");
            // InvariantCulture keeps the dot as decimal separator whatever the machine's locale,
            // so "0.5" reads as one half everywhere.
            ForegroundOpacity = float.Parse(Setting("ForegroundOpacity", "1"), CultureInfo.InvariantCulture);
            Background2Opacity = float.Parse(Setting("Background2Opacity", "1"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A present property returns its raw text even when empty; only a missing one gives the
        /// default.
        /// </summary>
        private string Setting(string name, string defaultValue)
        {
            return Properties[name] != null ? Properties[name].RawValue : defaultValue;
        }

        // "x,y"
        private Vector2 Pair(string name, string defaultValue)
        {
            // The text must hold at least two comma-separated numbers, and any after the second
            // are ignored: "2.5,-1" gives (2.5, -1).
            string[] values = Setting(name, defaultValue).Split(',');
            return new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
        }

        private Point Repeat(string name)
        {
            // Defaults to one repeat per axis; the cast truncates toward zero, so "2.9,1" gives
            // (2, 1).
            Vector2 repeat = Pair(name, "1,1");
            return new Point((int)repeat.X, (int)repeat.Y);
        }

        // AlphaBlend, Additive, NonPremultiplied or Opaque
        private BlendState Blend(string name)
        {
            // Looks up the public static field of BlendState with exactly the property's name and
            // returns its shared instance, so the name is case-sensitive.
            return (BlendState)typeof(BlendState).GetField(Setting(name, "AlphaBlend")).GetValue(null);
        }

        /// <summary>
        /// Every object of every object group, in layer order.
        /// </summary>
        public IEnumerable<MapObject> GetAllObjects()
        {
            // Tile layers are skipped; objects keep their order within a group, and groups follow
            // their order in Layers.
            foreach (MapLayer layer in Layers)
            {
                MapObjectLayer objectLayer = layer as MapObjectLayer;
                if (objectLayer != null)
                    foreach (MapObject obj in objectLayer.Objects)
                        yield return obj;
            }
        }

        /// <summary>
        /// False off the map, on a tile of the collision layer and on a tile whose WALKABLE is "0".
        /// </summary>
        public bool Walkable(int x, int y)
        {
            // A cell holding any tile on Layers[0] blocks at once. Only then are the layers
            // checked for a WALKABLE of "0"; any other value, or none, leaves the cell walkable.
            if (!OnMap(x, y) || ((TileLayer)Layers[0]).Tiles[x, y] != null)
                return false;
            for (int i = 0; i < Layers.Count; i++)
            {
                Property walkable = TileProperty(i, x, y, "WALKABLE");
                if (walkable != null && walkable.RawValue == "0")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True where a tile has the MiniMapLink property: the minimap is painted across it.
        /// </summary>
        public bool IsMiniMapLink(int x, int y)
        {
            if (!OnMap(x, y))
                return false;
            // Any value counts, even an empty one; only the presence of the property on a tile of
            // some layer matters.
            for (int i = 0; i < Layers.Count; i++)
                if (TileProperty(i, x, y, "MiniMapLink") != null)
                    return true;
            return false;
        }

        /// <summary>
        /// The value of the first tile at that world position having the property, else String.Empty.
        /// </summary>
        public string WorldPositionPropertyValue(Vector2 worldPosition, string name)
        {
            // Math.Floor rather than a plain cast keeps small negative positions off the map. With
            // 16 px tiles, X = -4 gives -0.25, floored to -1 and rejected by OnMap, where a cast
            // would give 0 and read column 0.
            int x = (int)Math.Floor(worldPosition.X / TileWidth);
            int y = (int)Math.Floor(worldPosition.Y / TileHeight);
            if (OnMap(x, y))
                for (int i = 0; i < Layers.Count; i++)
                {
                    // Layers are scanned from index 0 upward, so a lower layer's value wins over a
                    // higher one's.
                    Property property = TileProperty(i, x, y, name);
                    if (property != null)
                        return property.RawValue;
                }
            return String.Empty;
        }

        /// <summary>
        /// The highest Damage property of the tiles at that world position, else 0.
        /// </summary>
        public int WorldPositionDamage(Vector2 worldPosition)
        {
            int x = (int)Math.Floor(worldPosition.X / TileWidth);
            int y = (int)Math.Floor(worldPosition.Y / TileHeight);
            // 0 also stands for no Damage property at all, so a tile setting Damage to 0 or less
            // changes nothing.
            int damage = 0;
            if (OnMap(x, y))
                for (int i = 0; i < Layers.Count; i++)
                {
                    Property property = TileProperty(i, x, y, "Damage");
                    // The value must be an integer string; int.Parse throws on anything else.
                    if (property != null)
                        damage = Math.Max(damage, int.Parse(property.RawValue));
                }
            return damage;
        }

        private bool OnMap(int x, int y)
        {
            // Valid cells run from 0 to Width - 1 and from 0 to Height - 1.
            return x >= 0 && y >= 0 && x < Width && y < Height;
        }

        private Property TileProperty(int layer, int x, int y, string name)
        {
            // Object layers are not TileLayers and an empty cell has no tile, so both give null,
            // as a tile without the property does.
            TileLayer tileLayer = Layers[layer] as TileLayer;
            if (tileLayer == null || tileLayer.Tiles[x, y] == null)
                return null;
            return tileLayer.Tiles[x, y].Properties[name];
        }

        /// <summary>
        /// Has no body, so calling it each frame leaves the map unchanged.
        /// </summary>
        public void Update(float elapsedMilliseconds)
        {
        }

        /// <summary>
        /// Draws the visible tile layers at world px inside the caller's begun SpriteBatch;
        /// camera and viewport size only cull the tiles.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 camera, int width, int height)
        {
            // Culls to the cells under the view, widened by one tile on each side and clamped to
            // the map. With 16 px tiles, camera X 100 and width 320: left = 6 - 1 = 5, right = 26
            // + 1 = 27, or Width - 1 if smaller.
            int left = Math.Max(0, (int)Math.Floor(camera.X / TileWidth) - 1);
            int top = Math.Max(0, (int)Math.Floor(camera.Y / TileHeight) - 1);
            int right = Math.Min(Width - 1, (int)Math.Floor((camera.X + width) / TileWidth) + 1);
            int bottom = Math.Min(Height - 1, (int)Math.Floor((camera.Y + height) / TileHeight) + 1);
            int spriteLayer = MathHelper.Clamp(SpriteLayer, 0, Layers.Count);

            // Runs one step past the last layer; that step draws no tiles but raises
            // OnDrawSpriteLayer when spriteLayer was clamped to Layers.Count.
            for (int i = 0; i <= Layers.Count; i++)
            {
                // Object and hidden layers draw nothing, but their index can still be the sprite
                // layer and still raise OnDrawSpriteLayer.
                TileLayer layer = i < Layers.Count ? Layers[i] as TileLayer : null;
                if (layer != null && layer.Visible)
                    for (int y = top; y <= bottom; y++)
                        for (int x = left; x <= right; x++)
                        {
                            Tile tile = layer.Tiles[x, y];
                            if (tile == null)
                                continue;
                            // Tiles are drawn from their cell's top-left corner, so a tileset tile
                            // larger than the map's tile size overhangs right and down.
                            Vector2 position = new Vector2(x * TileWidth, y * TileHeight);
                            // With no OnAddSortedTile handler attached, the sprite layer's tiles
                            // are drawn here like any other layer's.
                            if (i == spriteLayer && OnAddSortedTile != null)
                                OnAddSortedTile(position, tile, i);
                            else
                                tile.DrawOrthographic(spriteBatch, position, Opacity * layer.Opacity, 1f, 0f);
                        }
                // Raised after that layer's tiles whether or not the layer drew anything, so the
                // game's sprites land above earlier layers and beneath later ones.
                if (i == spriteLayer && OnDrawSpriteLayer != null)
                    OnDrawSpriteLayer(this);
            }
        }
    }
}

/*
 * Builds a Map from the XML string stored in the compiled asset. It first loads each tileset's
 * texture through the same ContentManager and cuts it into Tile objects keyed by global id, then
 * walks the root's children in document order, building tile layers from CSV gids and object
 * groups from their objects. Layers hold the shared Tile instances from that dictionary, so
 * tilesets are read before any layer. Attributes go through Int and Float, which use the invariant
 * culture and a default when absent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    /// <summary>
    /// Reads the .xnb written by Content/Pipeline (TmxPipeline): the .tmx XML as one string, whose tileset
    /// image sources are already asset names relative to the content root. Orthogonal maps, embedded
    /// tilesets with one image each, CSV tile layer data.
    /// </summary>
    public class MapReader : ContentTypeReader<Map>
    {
        protected override Map Read(ContentReader input, Map existingInstance)
        {
            XElement root = XDocument.Parse(input.ReadString()).Root;
            // Width and height are in cells; a missing attribute gives 0 and an empty layer grid.
            int width = Int(root, "width", 0);
            int height = Int(root, "height", 0);

            Dictionary<int, Tile> tiles = new Dictionary<int, Tile>();
            foreach (XElement tileset in root.Elements("tileset"))
            {
                Texture2D texture = input.ContentManager.Load<Texture2D>(tileset.Element("image").Attribute("source").Value);
                int firstGid = Int(tileset, "firstgid", 1);
                int tileWidth = Int(tileset, "tilewidth", 0);
                int tileHeight = Int(tileset, "tileheight", 0);
                int spacing = Int(tileset, "spacing", 0);
                int margin = Int(tileset, "margin", 0);
                // Counts the whole tiles that fit; spacing is added once because n tiles have only
                // n - 1 gaps. A 100 px image with margin 1, spacing 2 and 16 px tiles gives (100 -
                // 2 + 2) / 18 = 5 columns, the leftover 10 px ignored.
                int columns = (texture.Width - 2 * margin + spacing) / (tileWidth + spacing);
                int count = columns * ((texture.Height - 2 * margin + spacing) / (tileHeight + spacing));
                // Ids here are local to the tileset; ToDictionary throws if two tile elements
                // share an id.
                Dictionary<int, XElement> tileElements = tileset.Elements("tile").ToDictionary(tile => Int(tile, "id", 0));
                for (int id = 0; id < count; id++)
                {
                    XElement tileElement;
                    // A tile with no element leaves tileElement null, which ReadProperties turns
                    // into an empty collection.
                    tileElements.TryGetValue(id, out tileElement);
                    // Ids run row by row: with 5 columns and the numbers above, id 7 is column 2,
                    // row 1, so its source starts at x = 1 + 2 * 18 = 37.
                    Rectangle source = new Rectangle(margin + id % columns * (tileWidth + spacing), margin + id / columns * (tileHeight + spacing), tileWidth, tileHeight);
                    // A later tileset whose global ids overlap replaces the earlier entries.
                    tiles[firstGid + id] = new Tile(texture, source, ReadProperties(tileElement));
                }
            }

            List<MapLayer> layers = new List<MapLayer>();
            // Document order keeps tile layers and object groups in their .tmx order, which
            // Layers[0] and SpriteLayer index; tilesets and other elements are skipped.
            foreach (XElement element in root.Elements())
            {
                MapLayer layer;
                if (element.Name == "layer")
                {
                    XElement data = element.Element("data");
                    if ((string)data.Attribute("encoding") != "csv")
                        throw new NotSupportedException("Tile layer data must be CSV: " + input.AssetName);
                    string[] gids = data.Value.Split(',');
                    TileLayer tileLayer = new TileLayer();
                    tileLayer.Tiles = new Tile[width, height];
                    // Only the first width * height entries are read; entry i goes to column i %
                    // width and row i / width, so with width 10 entry 23 is (3, 2).
                    for (int i = 0; i < width * height; i++)
                    {
                        // Parsed as unsigned because set flag bits push a gid past int.MaxValue;
                        // the mask clears the top four bits, so a flipped tile uses its unflipped
                        // Tile.
                        int gid = (int)(uint.Parse(gids[i].Trim()) & 0x0FFFFFFF); // flip flags ignored
                        // Gid 0 is an empty cell and stays null; any other gid must come from some
                        // tileset or the dictionary lookup throws.
                        if (gid != 0)
                            tileLayer.Tiles[i % width, i / width] = tiles[gid];
                    }
                    layer = tileLayer;
                }
                else if (element.Name == "objectgroup")
                {
                    MapObjectLayer objectLayer = new MapObjectLayer();
                    foreach (XElement obj in element.Elements("object"))
                    {
                        float objectHeight = Float(obj, "height", 0f);
                        // A tile object at y 64 with height 16 gets a top of 48.
                        float y = Float(obj, "y", 0f) - (obj.Attribute("gid") != null ? objectHeight : 0f); // tile objects: y is the bottom
                        Rectangle bounds = new Rectangle((int)Math.Round(Float(obj, "x", 0f)), (int)Math.Round(y), (int)Math.Round(Float(obj, "width", 0f)), (int)Math.Round(objectHeight));
                        // The type attribute is used when present, else class; with neither, Type
                        // is null.
                        objectLayer.Objects.Add(new MapObject((string)obj.Attribute("type") ?? (string)obj.Attribute("class"), bounds, ReadProperties(obj)));
                    }
                    layer = objectLayer;
                }
                else
                    continue;
                layer.Name = (string)element.Attribute("name");
                // Layers default to visible and opacity 1; visible must be an integer, and 0 hides
                // the layer.
                layer.Visible = Int(element, "visible", 1) != 0;
                layer.Opacity = Float(element, "opacity", 1f);
                layers.Add(layer);
            }

            // The map's tile size comes from the root and maps px to cells in Draw and the
            // queries, whatever each tileset's own tile size.
            return new Map(width, height, Int(root, "tilewidth", 0), Int(root, "tileheight", 0), ReadProperties(root), layers);
        }

        private static PropertyCollection ReadProperties(XElement element)
        {
            PropertyCollection properties = new PropertyCollection();
            // A null element or one without properties gives an empty collection, never null; a
            // property with no value attribute takes its element text, and a repeated name keeps
            // the last value.
            if (element != null && element.Element("properties") != null)
                foreach (XElement property in element.Element("properties").Elements("property"))
                    properties.Add((string)property.Attribute("name"), (string)property.Attribute("value") ?? property.Value);
            return properties;
        }

        private static int Int(XElement element, string name, int defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? int.Parse(attribute.Value, CultureInfo.InvariantCulture) : defaultValue;
        }

        private static float Float(XElement element, string name, float defaultValue)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute != null ? float.Parse(attribute.Value, CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}

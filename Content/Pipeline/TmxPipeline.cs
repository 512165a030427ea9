using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace TmxPipeline
{
    /// <summary>
    /// A Tiled map as its XML text; the game's TiledLib.MapReader parses it.
    /// </summary>
    public class TmxContent
    {
        public string Xml;
    }

    /// <summary>
    /// Reads a .tmx file and turns each tileset image source into the asset name of that image:
    /// relative to the content root (mgcb's working directory), without extension.
    /// </summary>
    [ContentImporter(".tmx", DisplayName = "Tiled Map Importer", DefaultProcessor = "PassThroughProcessor")]
    public class TmxImporter : ContentImporter<TmxContent>
    {
        public override TmxContent Import(string filename, ContentImporterContext context)
        {
            XDocument map = XDocument.Load(filename);
            foreach (XElement image in map.Descendants("image"))
            {
                string path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(filename), image.Attribute("source").Value));
                path = Path.GetRelativePath(Directory.GetCurrentDirectory(), path);
                image.SetAttributeValue("source", Path.ChangeExtension(path, null).Replace('\\', '/'));
            }
            return new TmxContent { Xml = map.ToString() };
        }
    }

    [ContentTypeWriter]
    public class TmxWriter : ContentTypeWriter<TmxContent>
    {
        protected override void Write(ContentWriter output, TmxContent value)
        {
            output.Write(value.Xml);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "TiledLib.MapReader, GaltaVik";
        }
    }
}

using System.Collections.Generic;

namespace TiledLib
{
    /// <summary>
    /// A Tiled custom property (map, tile or object).
    /// </summary>
    public class Property
    {
        public string RawValue { get; private set; }

        public Property(string rawValue)
        {
            RawValue = rawValue;
        }
    }

    /// <summary>
    /// The properties of a map, tile or object; the indexer returns null for a missing key.
    /// </summary>
    public class PropertyCollection
    {
        private Dictionary<string, Property> properties = new Dictionary<string, Property>();

        public Property this[string name]
        {
            get
            {
                Property property;
                properties.TryGetValue(name, out property);
                return property;
            }
        }

        internal void Add(string name, string rawValue)
        {
            properties[name] = new Property(rawValue);
        }
    }
}

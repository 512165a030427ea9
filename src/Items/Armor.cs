/*
 * An item type that always reports equippable and never usable, whatever the XML says; everything
 * else is parsed by Item.
 */
using System.Xml.Linq;

namespace GaltaVik.Items
{
    public class Armor : Item
    {
        public override bool Equippable
        {
            get { return true; }
        }

        public override bool Useable
        {
            get { return false; }
        }

        public Armor(XElement node)
            : base(node)
        {
        }
    }
}

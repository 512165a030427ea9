/*
 * Item that can be equipped but not used, built from its XML node by the base Item constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace GaltaVik.Items
{
    public class Shield : Item
    {
        public override bool Equippable
        {
            get
            {
                return true;
            }
        }

        public override bool Useable
        {
            get
            {
                return false;
            }
        }

        public Shield(XElement node)
            : base(node)
        {
        }

    }
}

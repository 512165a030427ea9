/*
 * Base type for effects: a DrawableEntity with a virtual LoadXML that does nothing until a
 * subclass overrides it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace GaltaVik
{
    public class Effect : DrawableEntity
    {
        public Effect(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public virtual void LoadXML(XElement node)
        {
        }
    }
}

/*
 * An equippable but not usable item, defined by XML that names three textures and an element. The
 * constructor reads SheetName, ProjectileSheetName, ChargeOrbSheetName and Element. LoadContent
 * must then be called with a ContentManager to load the textures from the weapons folder. It
 * slices the weapon and projectile textures into 3-column, 4-row frame grids and keeps the charge
 * orb as a single texture.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Items
{
    public class Weapon : Item
    {
        protected string sheetName;
        protected string projectileSheetName;
        protected string chargeOrbSheetName;

        protected SpriteSheet spriteSheet;
        protected SpriteSheet projectileSpriteSheet;
        protected Texture2D chargeOrbTexture;
        
        protected Element element;

        public Element Element
        {
            get { return element; }
        }

        public SpriteSheet SpriteSheet
        {
            get { return spriteSheet; }
        }

        public Texture2D ChargeOrbTexture
        {
            get { return chargeOrbTexture; }
        }

        public SpriteSheet ProjectileSpriteSheet
        {
            get { return projectileSpriteSheet; }
        }

        public override bool Equippable
        {
            get { return true; }
        }

        public override bool Useable
        {
            get { return false; }
        }

        public void LoadContent(ContentManager content)
        {
            Texture2D temp;
            
            temp = content.Load<Texture2D>("weapons//" + sheetName);
            // The grid is 3 columns by 4 rows, so a 96x128 texture gives 32x32 frames.
            spriteSheet = new SpriteSheet(temp, temp.Width / 3, temp.Height / 4);
            temp = content.Load<Texture2D>("weapons//" + projectileSheetName);
            projectileSpriteSheet = new SpriteSheet(temp, temp.Width / 3, temp.Height / 4);
            chargeOrbTexture = content.Load<Texture2D>("weapons//" + chargeOrbSheetName);
        }

        public Weapon(XElement itemNode)
            : base(itemNode)
        {
            sheetName = itemNode.Attribute("SheetName").Value;
            projectileSheetName = itemNode.Attribute("ProjectileSheetName").Value;
            chargeOrbSheetName = itemNode.Attribute("ChargeOrbSheetName").Value;
            // Case-insensitive; a name that is not an Element value makes Enum.Parse throw.
            element = (Element)Enum.Parse(typeof(Element), itemNode.Attribute("Element").Value, true);
        }
  
    }
}

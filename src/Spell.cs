/*
 * Base spell. It holds data read from an XML element by LoadXML, loads its sprite sheet, and plays
 * or stops its sound when cast or ended. A loaded spell serves as a template: CreateInstance
 * builds a new spell of the same kind and copies the loaded fields across with Copy. It then calls
 * Initialize and LoadContent, so each instance has its own running flag and projectile list.
 * Subclasses override BeginSpell, Update and CreateInstance to add behaviour. Draw renders
 * whichever projectiles are enabled.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Xml.Linq;
#endregion

namespace GaltaVik
{
    public class Spell : DrawableEntity
    {
        /// <summary>
        /// Sprite size defaults to 64 by 64 unless the SpriteWidth or SpriteHeight attribute is
        /// present.
        /// </summary>
        protected int spriteWidth = 64;
        public int SpriteWidth
        {
            get { return spriteWidth; }
        }
        protected int spriteHeight = 64;
        public int SpriteHeight
        {
            get { return spriteHeight; }
        }

        protected Texture2D spriteTexture;
        public Texture2D SpriteTexture
        {
            get { return spriteTexture; }
        }

        /// <summary>
        /// Defaults to 2000 unless the Duration attribute is present. Subclasses divide it into
        /// phases.
        /// </summary>
        protected float duration = 2000.0f;
        public float Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// Filled by subclasses; the base class only draws it.
        /// </summary>
        protected List<Projectile> projectiles = new List<Projectile>();
        public List<Projectile> Projectiles
        {
            get { return projectiles; }
        }

        protected string type;

        protected Element element;
        public Element Element
        {
            get { return element; }
        }

        protected string name;

        public string Type
        {
            get { return type; }
        }
        public string Name
        {
            get { return name; }
        }

        public string Description
        {
            get { return description; }
        }

        protected string spriteSheetName;
        protected string soundEffectName;


        /// <summary>
        /// LoadXML stores this upper-cased, so comparisons against it must use upper case.
        /// </summary>
        protected string target;

        protected int value;

        protected int cost;
        protected int price;

        protected Point spriteSheetIndex;
        public Point SpriteSheetIndex
        {
            get { return spriteSheetIndex; }
        }
        protected Point iconSpriteSheetIndex;
        public Point IconSpriteSheetIndex
        {
            get { return iconSpriteSheetIndex; }
        }

        protected int id;
        protected string description;

        protected int spriteNumCols = 1;
        protected int spriteNumRows = 1;
        protected int l = 1;

        protected bool running;
        public bool Running
        {
            get { return running; }
        }

        protected float projectileRotationSpeed;
        public float ProjectileRotationSpeed
        {
            get { return projectileRotationSpeed; }
        }

        /// <summary>
        /// Defaults to 1000 unless the AnimLength attribute is present.
        /// </summary>
        protected int animLength = 1000;

        protected AilmentType ailmentType;
        /// <summary>
        /// A missing AilmentChance attribute leaves this at 1.0.
        /// </summary>
        protected float ailmentChance = 1.0f;

        public int ID
        {
            get { return id; }
        }
        public int Price
        {
            get { return price; }
        }
        public int Cost { get { return cost; } }

        public string Target { get { return target; } }

        public int Value { get { return value; } }

        public Spell(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        /// <summary>
        /// Required attributes are read directly. If ID, Name, Type, Description, SpriteSheet,
        /// SpriteSheetIndex, IconSpriteSheetIndex, SoundEffect, Target, Cost or Value is missing, a
        /// NullReferenceException is thrown, and a malformed integer throws FormatException. Every
        /// other attribute is null-checked and keeps its field default when absent.
        /// </summary>
        public virtual void LoadXML(XElement node)
        {
            id = int.Parse(node.Attribute("ID").Value);
            name = node.Attribute("Name").Value;
            type = node.Attribute("Type").Value;
            description = node.Attribute("Description").Value;
            spriteSheetName = node.Attribute("SpriteSheet").Value;

            if (node.Attribute("Price") != null)
            {
                price = int.Parse(node.Attribute("Price").Value);
            }

            if (node.Attribute("Element") != null)
            {
                // Enum names match case-insensitively, so "lightning" parses. An unknown name
                // throws ArgumentException.
                element = (Element)Enum.Parse(typeof(Element), node.Attribute("Element").Value, true);
            }

            if (node.Attribute("AilmentType") != null)
            {
                ailmentType = (AilmentType)Enum.Parse(typeof(AilmentType), node.Attribute("AilmentType").Value, true);
            }
            if (node.Attribute("AilmentChance") != null)
            {
                ailmentChance = GaltaVikGame.ParseFloat(node.Attribute("AilmentChance").Value);
            }

            spriteSheetIndex = Point.Zero;
            // The value is an "X,Y" pair split on the comma, so "3,1" gives X = 3 and Y = 1. A
            // value with no comma throws IndexOutOfRangeException.
            string s = node.Attribute("SpriteSheetIndex").Value;
            spriteSheetIndex.X = Int32.Parse(s.Split(',')[0]);
            spriteSheetIndex.Y = Int32.Parse(s.Split(',')[1]);

            iconSpriteSheetIndex = Point.Zero;
            s = node.Attribute("IconSpriteSheetIndex").Value;
            iconSpriteSheetIndex.X = Int32.Parse(s.Split(',')[0]);
            iconSpriteSheetIndex.Y = Int32.Parse(s.Split(',')[1]);

            soundEffectName = node.Attribute("SoundEffect").Value;

            target = node.Attribute("Target").Value.ToUpper();

            cost = Int32.Parse(node.Attribute("Cost").Value);
            value = Int32.Parse(node.Attribute("Value").Value);

            if (node.Attribute("ProjectileRotationSpeed") != null)
            {
                projectileRotationSpeed = GaltaVikGame.ParseFloat(node.Attribute("ProjectileRotationSpeed").Value);
            }

            if (node.Attribute("SpriteWidth") != null)
            {
                spriteWidth = int.Parse(node.Attribute("SpriteWidth").Value);
            }
            if (node.Attribute("SpriteHeight") != null)
            {
                spriteHeight = int.Parse(node.Attribute("SpriteHeight").Value);
            }
            if (node.Attribute("Duration") != null)
            {
                duration = GaltaVikGame.ParseFloat(node.Attribute("Duration").Value);
            }

            if (node.Attribute("SpriteNumCols") != null)
            {
                spriteNumCols = int.Parse(node.Attribute("SpriteNumCols").Value);
            }
            if (node.Attribute("SpriteNumRows") != null)
            {
                spriteNumRows = int.Parse(node.Attribute("SpriteNumRows").Value);
            }

            if (node.Attribute("AnimLength") != null)
            {
                animLength = int.Parse(node.Attribute("AnimLength").Value);
            }
        }

        public override void LoadContent()
        {
            spriteTexture = FieldScreen.Content.Load<Texture2D>(spriteSheetName);

            base.LoadContent();
        }

        /// <summary>
        /// Copies field values only. The texture, running flag and projectiles are not carried
        /// over; the target's own LoadContent loads the texture from the copied sheet name.
        /// </summary>
        protected virtual void Copy(Spell srcSpell, Spell targetSpell)
        {
            targetSpell.id = srcSpell.ID;
            targetSpell.name = srcSpell.Name;
            targetSpell.type = srcSpell.Type;
            targetSpell.description = srcSpell.Description;
            targetSpell.spriteSheetName = srcSpell.spriteSheetName;
            targetSpell.spriteSheetIndex = srcSpell.SpriteSheetIndex;
            targetSpell.iconSpriteSheetIndex = srcSpell.IconSpriteSheetIndex;
            targetSpell.soundEffectName = srcSpell.soundEffectName;
            targetSpell.target = srcSpell.target;
            targetSpell.cost = srcSpell.cost;
            targetSpell.value = srcSpell.value;
            targetSpell.spriteWidth = srcSpell.spriteWidth;
            targetSpell.spriteHeight = srcSpell.spriteHeight;
            targetSpell.duration = srcSpell.duration;
            targetSpell.spriteNumCols = srcSpell.spriteNumCols;
            targetSpell.spriteNumRows = srcSpell.spriteNumRows;
            targetSpell.price = srcSpell.price;
            targetSpell.element = srcSpell.element;
            targetSpell.ailmentType = srcSpell.ailmentType;
            targetSpell.ailmentChance = srcSpell.ailmentChance;
            targetSpell.projectileRotationSpeed = srcSpell.projectileRotationSpeed;
            targetSpell.animLength = srcSpell.animLength;
        }

        /// <summary>
        /// The order matters: Copy must run first so LoadContent has spriteSheetName to load.
        /// Subclasses override this to build their own type, since this version always creates a
        /// plain Spell.
        /// </summary>
        public virtual Spell CreateInstance()
        {
            Spell s = new Spell(FieldScreen);
            Copy(this, s);
            s.Initialize();
            s.LoadContent();

            return s;
        }

        /// <summary>
        /// Both overloads only mark the spell running and start its sound. A subclass picks which
        /// one to extend.
        /// </summary>
        public virtual void BeginSpell(int casterInt, Vector2 casterPosition, Vector2 targetPosition)
        {
            running = true;
            PlaySoundEffect();
        }

        public virtual void BeginSpell(int casterInt, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            running = true;
            PlaySoundEffect();
        }

        /// <summary>
        /// casterPosition is not used here; the call is forwarded to the entity's own Update.
        /// </summary>
        public virtual void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Stops every playing instance of this spell's sound name, so a sound still playing when
        /// the spell ends is cut off.
        /// </summary>
        public virtual void EndSpell()
        {

            GaltaVikGame.SoundEffectManager.StopAllInstances(soundEffectName);
            running = false;
        }

        public void PlaySoundEffect()
        {
            GaltaVikGame.SoundEffectManager.PlaySound(soundEffectName);
        }

        public override void Draw(GameTime gameTime)
        {
            // Disabled projectiles are skipped but stay in the list.
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Enabled)
                    projectiles[i].Draw(gameTime);
            }
        }
    }
}

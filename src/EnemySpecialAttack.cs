/*
 * Holds an enemy's special attack, reads its settings from an XML element, builds one Projectile
 * from them and launches it from an enemy. The calls run in a fixed order. LoadXML fills the
 * fields. CreateProjectile loads the sprite texture and copies the settings into the projectile.
 * StartAttack then aims, orients, places and arms that projectile, so it needs a projectile to
 * exist first. Running and EndAttack read and switch off the same projectile. Clone copies every
 * field value but gives the copy its own new Projectile object instead of sharing the original's.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace GaltaVik
{
    public class EnemySpecialAttack : DrawableEntity
    {
        protected bool flicker = true;
        protected bool aim = true;
        public float AilmentChance
        {
            get { return ailmentChance; }
        }
        protected float ailmentChance = 1;
        protected bool animLoop = true;
        protected int animLength = 300;
        public AilmentType AilmentType
        {
            get { return ailmentType; }
        }
        public bool Aim
        {
            get { return aim; }
        }
        public bool Flicker
        {
            get { return flicker; }
        }
        public ProjectileSpriteType SpriteType
        {
            get { return spriteType; }
        }
        protected float fireRate;
        protected float speed;
        protected int damage;
        protected string spriteSheetName;
        /// <summary>
        /// Direction used when Aim is false. (0,1) points down the screen, because screen Y grows
        /// downward.
        /// </summary>
        protected Vector2 defaultDirection = new Vector2(0, 1);
        protected int spriteWidth;
        protected int spriteHeight;
        protected int animFrames = 1;
        protected ProjectileSpriteType spriteType;
        protected AilmentType ailmentType;
        protected Projectile projectile;
        protected Vector2 upDirectionOffset;
        protected Vector2 downDirectionOffset;
        protected Vector2 leftDirectionOffset;
        protected Vector2 rightDirectionOffset;
        public float FireRate
        {
            get { return fireRate; }
        }

        public float Speed
        {
            get { return speed; }
        }

        public int Damage
        {
            get { return damage; }
        }

        public int AnimFrames
        {
            get { return animFrames; }
        }

        public string SpriteSheetName
        {
            get { return spriteSheetName; }
        }

        public Projectile Projectile
        {
            get { return projectile; }
        }

        /// <summary>
        /// False until a projectile has been created. After that it follows the projectile's
        /// Enabled flag, which StartAttack sets through Arm and EndAttack clears.
        /// </summary>
        public virtual bool Running
        {
            get
            {
                if (projectile == null)
                    return false;
                else
                    return projectile.Enabled;
            }
        }

        public EnemySpecialAttack(FieldScreen fieldScreen) : base(fieldScreen) { }

        /// <summary>
        /// Stops the projectile, if there is one, and also disables this entity.
        /// </summary>
        public void EndAttack()
        {
            if(projectile != null)
                projectile.Enabled = false;
            Enabled = false;
        }
        /// <summary>
        /// FireRate is the only attribute read without a null check, so the element must have it.
        /// Every other attribute is optional, and when it is missing the field keeps its current or
        /// default value. Enum names are matched case-insensitively.
        /// </summary>
        public void LoadXML(XElement node)
        {
            fireRate = GaltaVikGame.ParseFloat(node.Attribute("FireRate").Value);
            if (node.Attribute("DefaultDirection") != null)
                defaultDirection = GaltaVikGame.Vector2FromString(node.Attribute("DefaultDirection").Value);
            if (node.Attribute("AilmentChance") != null)
                ailmentChance = GaltaVikGame.ParseFloat(node.Attribute("AilmentChance").Value);
            if (node.Attribute("UpDirectionOffset") != null)
                upDirectionOffset = GaltaVikGame.Vector2FromString(node.Attribute("UpDirectionOffset").Value);
            if (node.Attribute("DownDirectionOffset") != null)
                downDirectionOffset = GaltaVikGame.Vector2FromString(node.Attribute("DownDirectionOffset").Value);
            if (node.Attribute("LeftDirectionOffset") != null)
                leftDirectionOffset = GaltaVikGame.Vector2FromString(node.Attribute("LeftDirectionOffset").Value);
            if (node.Attribute("RightDirectionOffset") != null)
                rightDirectionOffset = GaltaVikGame.Vector2FromString(node.Attribute("RightDirectionOffset").Value);
            if (node.Attribute("Speed") != null)
                speed = GaltaVikGame.ParseFloat(node.Attribute("Speed").Value);
            if (node.Attribute("Damage") != null)
                damage = int.Parse(node.Attribute("Damage").Value);
            if (node.Attribute("AnimFrames") != null)
                animFrames = int.Parse(node.Attribute("AnimFrames").Value);
            if (node.Attribute("SpriteSheet") != null)
                spriteSheetName = node.Attribute("SpriteSheet").Value;
            if (node.Attribute("AnimLoop") != null)
                animLoop = bool.Parse(node.Attribute("AnimLoop").Value);
            if (node.Attribute("AnimLength") != null)
                animLength = int.Parse(node.Attribute("AnimLength").Value);
            if (node.Attribute("Aim") != null)
                aim = bool.Parse(node.Attribute("Aim").Value);
            if (node.Attribute("Flicker") != null)
                flicker = bool.Parse(node.Attribute("Flicker").Value);
            if (node.Attribute("SpriteType") != null)
                spriteType = (ProjectileSpriteType)Enum.Parse(typeof(ProjectileSpriteType), node.Attribute("SpriteType").Value, true);
            if (node.Attribute("AilmentType") != null)
                ailmentType = (AilmentType)Enum.Parse(typeof(AilmentType), node.Attribute("AilmentType").Value, true);
        }
        public virtual void StartAttack(Enemy enemy)
        {
            // Raw vector from the enemy to the player, used only when the attack aims.
            Vector2 direction = FieldScreen.Player.Position - enemy.Position;

            if (!Aim)
                direction = defaultDirection;

            // Humanoid and Directional enemies always fire along their own heading, overriding
            // both the aimed and the default direction.
            if (enemy.EnemyType.SpriteType == EnemySpriteType.Humanoid || enemy.EnemyType.SpriteType == EnemySpriteType.Directional)
                direction = enemy.Heading;

            // Snaps the direction to its dominant axis, and a tie keeps the Y axis. For example,
            // (30,-10) becomes (30,0) and then (1,0) after Normalize.
            if (Math.Abs(direction.X) > Math.Abs(direction.Y))
                direction.Y = 0;
            else
                direction.X = 0;
            direction.Normalize();
            // Directional sheets hold one row per facing: down is 0, up is 1, right is 2 and left
            // is 3. The row is chosen from the enemy's Direction, not from the snapped vector.
            if (SpriteType == ProjectileSpriteType.Directional)
            {
                if (enemy.Direction == AvatarDirection.Left)
                    projectile.SpriteSheetY = 3 * projectile.SpriteSheet.SpriteHeight;
                else if (enemy.Direction == AvatarDirection.Right)
                    projectile.SpriteSheetY = 2 * projectile.SpriteSheet.SpriteHeight;
                else if (enemy.Direction == AvatarDirection.Up)
                    projectile.SpriteSheetY = 1 * projectile.SpriteSheet.SpriteHeight;
                else if (enemy.Direction == AvatarDirection.Down)
                    projectile.SpriteSheetY = 0;
            }
            else
            {
                // Single-row sprites are oriented instead. A leftward shot keeps the plain sprite,
                // a rightward shot flips it horizontally, a downward shot rotates it by -π/2 and
                // an upward shot rotates it by +π/2.
                projectile.Rotation = 0;
                projectile.RotationEffect = SpriteEffects.None;
                if (direction.X < 0)
                { }
                else if (direction.X > 0)
                    projectile.RotationEffect = SpriteEffects.FlipHorizontally;
                else if (direction.Y > 0)
                    projectile.Rotation = -MathHelper.PiOver2;
                else if (direction.Y < 0)
                    projectile.Rotation = MathHelper.PiOver2;
                projectile.SpriteSheetY = 0;
            }
            // Centres the projectile on the enemy sprite. For example, an enemy at (100,100) that
            // is 32×32, with a 16×16 projectile, gives (116,116) - (8,8) = (108,108).
            projectile.Position = new Vector2(enemy.Position.X + enemy.SpriteWidth / 2, enemy.Position.Y + enemy.SpriteHeight / 2);
            projectile.Position -= new Vector2(projectile.SpriteSheet.SpriteWidth, projectile.SpriteSheet.SpriteHeight) * 0.5f;
            
            // The velocity is the unit axis direction times Speed.
            projectile.Direction = direction * Speed;

            projectile.ResetTimer();
            projectile.Arm();
        }

        /// <summary>
        /// MemberwiseClone shares every reference field, so the projectile is replaced to keep the
        /// clone from moving the original's projectile.
        /// </summary>
        public virtual object Clone()
        {
            EnemySpecialAttack clone = (EnemySpecialAttack)this.MemberwiseClone();
            clone.projectile = new Projectile(this.FieldScreen);
            return clone;
        }

        /// <summary>
        /// Returns without building anything when the XML gave no SpriteSheet. Projectile then
        /// stays as it was, which is null unless it was set earlier.
        /// </summary>
        public void CreateProjectile()
        {
            if (spriteSheetName == null)
                return;

            projectile = new Projectile(this.FieldScreen);
            Texture2D spriteTexture = FieldScreen.Content.Load<Texture2D>("SpellSprites//" + SpriteSheetName);
            int spriteHeight = spriteTexture.Height;
            // Frames run across the sheet, and a Directional sheet also stacks four facing rows.
            // For example, a 256×128 Directional texture with 4 frames gives 64×32 cells.
            if (SpriteType == ProjectileSpriteType.Directional)
                spriteHeight /= 4;
            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteTexture.Width / this.AnimFrames, spriteHeight);
            projectile.Flicker = this.Flicker;
            projectile.AilmentType = this.AilmentType;
            projectile.AilmentChance = this.AilmentChance;
            projectile.SpriteSheetX = 0;
            projectile.SpriteSheetY = 0;
            projectile.RotationEffect = SpriteEffects.None;
            projectile.AnimFrames = this.AnimFrames;
            projectile.LoopAnimation = this.animLoop;
            projectile.AnimLength = this.animLength;

            // Hits use the loaded Damage, with no push, no element and physical damage.
            projectile.Attack = new Attack(this.Damage, Vector2.Zero, Element.None, DamageType.Phyicical);
        }
    }
}

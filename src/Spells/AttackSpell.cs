/*
 * A spell that fires projectiles. LoadXML reads the flash colour and projectile settings.
 * Initialize builds a flash effect from that colour, so the colour must be set by LoadXML or Copy
 * beforehand. CreateInstance copies a template into a new spell and initializes it. BeginSpell
 * records the caster and their intelligence. Each Update moves every projectile, disables the ones
 * that leave the view and ends the spell when none is still enabled. GetDefaultAttack turns a
 * projectile into damage and push, and Draw can switch to additive blending for the spell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Effects;
using System.Xml.Linq;

namespace GaltaVik.Spells
{
    class AttackSpell : Spell
    {
        protected FlashEffect flashEffect;
        protected Color flashColor;
        protected Avatar caster;
        protected int intelligence;
        protected bool pushTargetWithProjectile;
        protected SpriteSheet spriteSheet;

        protected virtual float FlashLength
        {
            get { return 250f; }
        }

        #region Projectile Vars
        protected int animFrames = 1;
        protected bool projectileFlicker = true;
        protected float projectileOpacity = 1;
        protected BlendState projectileBlendMode = BlendState.AlphaBlend;
        protected float pushTargetSpeed = 1;
        protected float targetDamageRecoveryModifier = 1;
        #endregion

        public AttackSpell(FieldScreen fieldScreen) : base(fieldScreen) { }


        /// <summary>
        /// A unit vector for the caster's facing. Right is also the fallback for any other facing.
        /// </summary>
        public Vector2 BaseDirection
        {
            get
            {
                if (caster.Direction == AvatarDirection.Down)
                    return new Vector2(0, 1);
                if (caster.Direction == AvatarDirection.Up)
                    return new Vector2(0, -1);
                if (caster.Direction == AvatarDirection.Left)
                    return new Vector2(-1, 0);
                return new Vector2(1, 0);
            }
        }
        /// <summary>
        /// Rotation in radians for the caster's facing: 0 for right, -π/2 for up, π/2 for down and
        /// π for left.
        /// </summary>
        public virtual float DesiredRotation
        {
            get
            {
                if (caster.Direction == AvatarDirection.Up)
                    return -MathHelper.PiOver2;
                if (caster.Direction == AvatarDirection.Down)
                    return MathHelper.PiOver2;
                if (caster.Direction == AvatarDirection.Left)
                    return MathHelper.Pi;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Copies only the projectile and push settings. The flash effect, caster, sprite sheet and
        /// intelligence are rebuilt or set later through Initialize, CreateProjectiles and
        /// BeginSpell.
        /// </summary>
        protected override void Copy(Spell srcSpell, Spell targetSpell)
        {
            base.Copy(srcSpell, targetSpell);
            AttackSpell target = (AttackSpell)targetSpell;
            AttackSpell src = (AttackSpell)srcSpell;
            target.flashColor = src.flashColor;
            target.animFrames = src.animFrames;
            target.projectileOpacity = src.projectileOpacity;
            target.projectileBlendMode = src.projectileBlendMode;
            target.pushTargetSpeed = src.pushTargetSpeed;
            target.targetDamageRecoveryModifier = src.targetDamageRecoveryModifier;
            target.pushTargetWithProjectile = src.pushTargetWithProjectile;
            target.projectileFlicker = src.projectileFlicker;
        }

        /// <summary>
        /// Clears the screen effect only when it is still this spell's flash, so an effect started
        /// by something else is not removed.
        /// </summary>
        public override void EndSpell()
        {
            base.EndSpell();
            caster = null;
            if (this.FieldScreen.CurrentEffect == flashEffect)
                this.FieldScreen.CurrentEffect = null;
        }

        public override void Initialize()
        {
            flashEffect = new FlashEffect(this.FieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 150;
            flashEffect.Color = flashColor;
            base.Initialize();
        }

        public override void LoadContent()
        {
            flashEffect.LoadContent();
            base.LoadContent();
        }

        public override void LoadXML(XElement node)
        {
            base.LoadXML(node);
            // FlashColor is required. Its three components are read as a Vector3, which XNA's
            // Color constructor treats as 0 to 1 values.
            flashColor = new Color(GaltaVikGame.Vector3FromString(node.Attribute("FlashColor").Value));
            if (node.Attribute("AnimFrames") != null)
                animFrames = int.Parse(node.Attribute("AnimFrames").Value);
            if (node.Attribute("ProjectileFlicker") != null)
                projectileFlicker = bool.Parse(node.Attribute("ProjectileFlicker").Value);
            if (node.Attribute("ProjectileOpacity") != null)
                projectileOpacity = GaltaVikGame.ParseFloat(node.Attribute("ProjectileOpacity").Value);
            // Only the exact, case-sensitive value "Additive" changes the mode. Any other value
            // keeps AlphaBlend.
            if (node.Attribute("ProjectileBlendMode") != null)
                if (node.Attribute("ProjectileBlendMode").Value == "Additive")
                    projectileBlendMode = BlendState.Additive;
            if (node.Attribute("PushTargetSpeed") != null)
                pushTargetSpeed = GaltaVikGame.ParseFloat(node.Attribute("PushTargetSpeed").Value);
            if (node.Attribute("TargetDamageRecoveryModifier") != null)
                targetDamageRecoveryModifier = GaltaVikGame.ParseFloat(node.Attribute("TargetDamageRecoveryModifier").Value);
            if (node.Attribute("PushTargetWithProjectile") != null)
                pushTargetWithProjectile = bool.Parse(node.Attribute("PushTargetWithProjectile").Value);
        }

        /// <summary>
        /// Every projectile shares the sprite sheet field, so CreateProjectiles must assign it
        /// before calling this method.
        /// </summary>
        protected virtual Projectile CreateProjectile()
        {
            Projectile projectile = new Projectile(this.FieldScreen);
            projectile.AnimFrames = animFrames;
            projectile.SpriteSheet = this.spriteSheet;
            projectile.SpriteSheetX = 0;
            projectile.SpriteSheetY = 0;
            projectile.RotationSpeed = ProjectileRotationSpeed;
            projectile.Element = this.Element;
            projectile.AnimLength = animLength;
            projectile.Flicker = projectileFlicker;
            projectile.Opacity = projectileOpacity;
            projectile.AilmentType = this.ailmentType;
            projectile.AilmentChance = this.ailmentChance;
            return projectile;
        }
        protected void CreateProjectiles(int numProjectiles)
        {
            // The cell size is the texture divided by the column and row counts. For example, a
            // 256×64 texture with 4 columns and 1 row gives 64×64 cells.
            spriteSheet = new SpriteSheet(spriteTexture, spriteTexture.Width / spriteNumCols, spriteTexture.Height / spriteNumRows);

            for (int i = 0; i < numProjectiles; i++)
                projectiles.Add(CreateProjectile());
        }

        public Attack GetDefaultAttack(Projectile projectile)
        {
            // Damage is Value plus Value times the intelligence multiplier, truncated to an int.
            // For example, Value 10 with a multiplier of 0.5 gives 15.
            Attack attack = new Attack((int)(Value + Value * Stats.CalcSpellIntMultiplier(intelligence)), Vector2.Zero, projectile.Element, DamageType.Magic);
            Vector2 pushDir = projectile.Direction;
            pushDir.Normalize();
            pushDir *= 3f;
            // Normalizing a zero direction gives NaN, so a projectile that is not moving produces
            // no push.
            if (float.IsNaN(pushDir.X))
                pushDir = Vector2.Zero;
            attack.PushDirection = pushDir;
            if (pushTargetWithProjectile)
                attack.PushDirection *= pushTargetSpeed;
            attack.DamageRecoveryModifier = targetDamageRecoveryModifier;
            return attack;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Running)
                return;

            // For additive blending, the open sprite batch is closed and reopened as Additive for
            // this spell's drawing, then reopened with AlphaBlend so later draws return to alpha
            // blending.
            if (projectileBlendMode == BlendState.Additive)
            {
                this.FieldScreen.SpriteBatch.End();
                this.FieldScreen.BeginSpriteBatch(null, BlendState.Additive);
                base.Draw(gameTime);
                this.FieldScreen.SpriteBatch.End();
                this.FieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);
            }
            else
                base.Draw(gameTime);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            UpdateProjectiles(gameTime);
            base.Update(casterPosition, gameTime);
        }

        /// <summary>
        /// Running is recalculated from scratch each call. An empty projectile list therefore
        /// leaves it false, and the spell ends at once.
        /// </summary>
        private void UpdateProjectiles(GameTime gameTime)
        {
            running = false;
            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Update(gameTime);
                if (!projectiles[i].InView)
                    projectiles[i].Enabled = false;
                if (projectiles[i].Enabled)
                    running = true;
            }

            if (!running)
                EndSpell();
        }

        public override Spell CreateInstance()
        {
            AttackSpell spell = new AttackSpell(this.FieldScreen);
            Copy(this, spell);
            spell.Initialize();
            spell.LoadContent();
            return spell;
        }

        /// <summary>
        /// The intelligence stored here is what GetDefaultAttack later uses to scale damage.
        /// </summary>
        public override void BeginSpell(int casterInt, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = casterInt;
            base.BeginSpell(casterInt, caster, targetPosition, gameTime);
        }

        /// <summary>
        /// Centres the projectile on the caster's sprite. For example, a 32×48 caster and a 16×16
        /// projectile give an offset of (8,16).
        /// </summary>
        protected Vector2 CenterProjectileOnCaster(Projectile projectile)
        {
            return caster.Position + new Vector2((caster.SpriteWidth - projectile.SpriteSheet.SpriteWidth) / 2, (caster.SpriteHeight - projectile.SpriteSheet.SpriteHeight) / 2);
        }
    }
}

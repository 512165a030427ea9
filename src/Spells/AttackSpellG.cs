/*
 * Fires a row of five projectiles from the caster in the spell's base direction, all moving at the
 * same speed.
 */
using Microsoft.Xna.Framework;

using GaltaVik.Effects;

namespace GaltaVik.Spells
{
    class AttackSpellG : AttackSpell
    {
        #region Declarations

        /// <summary>
        /// Multiplier applied to BaseDirection to give every projectile's velocity.
        /// </summary>
        private const float projectileSpeed = 3f;

        #endregion

        public AttackSpellG(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Creates the five projectiles that BeginSpell lines up in a row.
            this.CreateProjectiles(5);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(casterPosition, gameTime);
        }

        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            //set caster properties
            this.caster = caster;
            this.intelligence = intelligence;
            for (int i = 0; i < this.projectiles.Count; i++)
            {
                Projectile p = this.projectiles[i];

                // Every projectile starts from the position that centres projectile 0 on the
                // caster, then is moved i sprite-widths along BaseDirection; with a unit direction
                // and width 16, projectile 3 starts 48 pixels ahead.
                p.Position = this.CenterProjectileOnCaster(this.projectiles[0]);
                p.Position += i * this.BaseDirection * p.SpriteSheet.SpriteWidth;
                p.Rotation = this.DesiredRotation;

                // Only the last projectile in the row has flicker turned off.
                if (i == this.Projectiles.Count - 1)
                {
                    p.Flicker = false;
                }

                p.Direction = this.BaseDirection * projectileSpeed;
                p.Attack = GetDefaultAttack(p);

                p.Arm();
            }

            //start effect
            this.FieldScreen.CurrentEffect = this.flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        public override Spell CreateInstance()
        {
            // Builds a fresh instance, copies this spell's properties onto it, then initializes it
            // and loads content, which also creates its own five projectiles.
            AttackSpellG s = new AttackSpellG(this.FieldScreen);

            //copy props
            Copy(this, s);

            s.Initialize();
            s.LoadContent();

            return s;
        }
    }
}

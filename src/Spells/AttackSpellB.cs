/*
 * Casts three projectiles in a fan from the caster: one straight ahead and two angled to either
 * side. Their directions and sprites follow the caster's facing, and all scale by a fixed speed
 * constant. BeginSpell places, aims and arms each projectile and sets the screen's flash effect.
 * CreateInstance builds a copy that initializes and loads itself, giving it its own projectiles.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GaltaVik.Spells
{
    class AttackSpellB : AttackSpell
    {
        private const float projectileSpeed = 4.0f;
        /// <summary>
        /// For up and down, the sprite is rotated a quarter turn. Left and right both use 0, and
        /// left is mirrored through a horizontal flip instead.
        /// </summary>
        public override float DesiredRotation
        {
            get
            {
                if (caster.Direction == AvatarDirection.Up)
                    return -MathHelper.PiOver2;
                else if (caster.Direction == AvatarDirection.Down)
                    return MathHelper.PiOver2;
                else
                    return 0.0f;
            }
        }

        public AttackSpellB(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Three projectiles are created here, matching the three directions that BeginSpell
            // assigns by index.
            CreateProjectiles(3);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(casterPosition, gameTime);
        }
        
        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            for (int i = 0; i < projectiles.Count; i++)
            {
                Projectile p = projectiles[i];

                // Every projectile is placed using projectiles[0], so all of them start from the
                // same spot.
                p.Position = CenterProjectileOnCaster(projectiles[0]);

                // The base directions aim right: (1,0), (1,0.5) and (1,-0.5).
                if (i == 0)
                    p.Direction = new Vector2(1.0f, 0.0f);
                else if (i == 1)
                    p.Direction = new Vector2(1.0f, 0.5f);
                else if (i == 2)
                    p.Direction = new Vector2(1.0f, -0.5f);

                p.Rotation = DesiredRotation;
                p.RotationEffect = SpriteEffects.None;

                if (caster.Direction == AvatarDirection.Left)
                {
                    // Facing left negates the fan and flips the sprite, so (1,0.5) becomes
                    // (-1,-0.5).
                    p.Direction *= -1;
                    p.RotationEffect = SpriteEffects.FlipHorizontally;
                }
                else if (caster.Direction == AvatarDirection.Up)
                    p.Direction = new Vector2(p.Direction.Y, p.Direction.X) * -1;
                else if (caster.Direction == AvatarDirection.Down)
                    p.Direction = new Vector2(p.Direction.Y, p.Direction.X);

                p.Direction.Normalize();
                p.Direction *= projectileSpeed;
                p.Attack = GetDefaultAttack(p);
                p.Arm();
            }

            // The screen-wide effect is switched to this spell's flash when it is cast.
            FieldScreen.CurrentEffect = flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        public override Spell CreateInstance()
        {
            AttackSpellB newSpell = new AttackSpellB(FieldScreen);

            Copy(this, newSpell);
            // The copy runs Initialize and LoadContent itself, so its LoadContent creates its own
            // three projectiles.
            newSpell.Initialize();
            newSpell.LoadContent();

            return newSpell;
        }
    }
}

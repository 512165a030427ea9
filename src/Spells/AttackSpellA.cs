/*
 * A spell that fires two projectiles from the caster's centre in opposite directions along the
 * axis the caster faces. BeginSpell places, aims, arms and equips both projectiles with the
 * default attack, sets the screen's flash effect, and only then calls the base. CreateInstance
 * builds a separate copy with its own loaded projectiles.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik.Spells
{
    class AttackSpellA : AttackSpell
    {
        private const float projectileSpeed = 3f;

        public AttackSpellA(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // Exactly two projectiles, which BeginSpell uses as indices 0 and 1.
            CreateProjectiles(2);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(casterPosition, gameTime);
        }

        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            projectiles[0].Position = CenterProjectileOnCaster(projectiles[0]);
            projectiles[1].Position = CenterProjectileOnCaster(projectiles[1]);

            // Facing left or right fires along X, otherwise along Y. In both cases projectile 0
            // moves the positive way and projectile 1 the negative way at speed 3, and projectile
            // 1 is flipped horizontally.
            if (caster.Direction == AvatarDirection.Left || caster.Direction == AvatarDirection.Right)
            {
                projectiles[0].Direction = new Vector2(projectileSpeed, 0);
                projectiles[1].Direction = new Vector2(-projectileSpeed, 0);

                projectiles[0].Rotation = 0;
                projectiles[1].Rotation = 0;
                projectiles[0].RotationEffect = SpriteEffects.None;
                projectiles[1].RotationEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                projectiles[0].Direction = new Vector2(0, projectileSpeed);
                projectiles[1].Direction = new Vector2(0, -projectileSpeed);

                projectiles[0].RotationEffect = SpriteEffects.None;
                projectiles[1].RotationEffect = SpriteEffects.FlipHorizontally;
            }

            projectiles[0].Attack = GetDefaultAttack(projectiles[0]);
            projectiles[1].Attack = GetDefaultAttack(projectiles[1]);

            projectiles[0].Arm();
            projectiles[1].Arm();

            // Sets the screen's current effect to this spell's flash as it is cast.
            FieldScreen.CurrentEffect = flashEffect;
            

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        /// <summary>
        /// Copies this spell's settings into a new instance, then initializes and loads it, which
        /// creates that instance's own two projectiles.
        /// </summary>
        public override Spell CreateInstance()
        {
            AttackSpellA spell = new AttackSpellA(FieldScreen);
            Copy(this, spell);
            spell.Initialize();
            spell.LoadContent();
            return spell;
        }
    }
}

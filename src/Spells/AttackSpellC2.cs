/*
 * Fires eight projectiles outward in an even ring from the caster. Each gets a direction turned
 * from +Y by its share of a full circle, a speed of 4 per frame and a matching sprite rotation,
 * and is then armed with the spell's default attack.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Spells
{
    class AttackSpellC2 : AttackSpell
    {
        const float projectileSpeed = 4.0f;

        public AttackSpellC2(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();
            CreateProjectiles(8);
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
                Projectile proj = projectiles[i];
                proj.Position = CenterProjectileOnCaster(projectiles[0]);
                // The step is TwoPi divided by the projectile count, so with 8 projectiles each
                // one is 45 degrees from the last.
                proj.Direction = Vector2.Transform(Vector2.UnitY, Matrix.CreateRotationZ((MathHelper.TwoPi / projectiles.Count) * i));
                proj.Direction.Normalize();
                proj.Direction *= projectileSpeed;
                // The sprite rotation is the travel angle plus a quarter turn.
                proj.Rotation = MathHelper.PiOver2 + (MathHelper.TwoPi / projectiles.Count) * i;
                proj.Attack = GetDefaultAttack(proj);
                proj.Arm();
            }

            FieldScreen.CurrentEffect = flashEffect;
            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }
    }
}

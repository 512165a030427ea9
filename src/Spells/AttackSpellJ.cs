/*
 * Fires a single projectile that applies the Frozen ailment. LoadContent creates one projectile
 * and tags it, so it must run before BeginSpell, which indexes projectiles[0]. BeginSpell centres
 * the projectile on the caster, aims and arms it, sets the screen's flash effect, then defers to
 * the base spell.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Spells
{
    /// <summary>
    /// magic missile cast by caster.
    /// </summary>
    class AttackSpellJ : AttackSpell
    {
        /// <summary>
        /// This scales BaseDirection into the projectile's per-update velocity.
        /// </summary>
        const float projectileSpeed = 4f;

        public AttackSpellJ(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            CreateProjectiles(1);

            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].AilmentType = AilmentType.Frozen;
            }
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
            // With a BaseDirection of (1, 0), the velocity is (4, 0).
            projectiles[0].Direction = BaseDirection * projectileSpeed;
            projectiles[0].Attack = GetDefaultAttack(projectiles[0]);
            // Arming happens after position, direction and attack are set, so the projectile
            // starts live with its full state.
            projectiles[0].Arm();
            projectiles[0].Rotation = DesiredRotation;

            FieldScreen.CurrentEffect = flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }
    }
}

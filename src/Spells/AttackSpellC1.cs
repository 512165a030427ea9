/*
 * A spell that fires four projectiles outward from the caster in a cross, evenly spaced around a
 * full turn and moving at a fixed speed.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GaltaVik.Spells
{
    class AttackSpellC1 : AttackSpell
    {
        const float projectileSpeed = 4.0f;
        
        public AttackSpellC1(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
          
        }

        public override void LoadContent()
        {
            base.LoadContent();
            CreateProjectiles(4);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(casterPosition, gameTime);
        }

        public override void BeginSpell(int intelligence, Avatar caster,
                                    Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            // Projectile i points along (0, 1) turned by i quarter turns. With XNA's Z rotation
            // this gives (0, 1), (-1, 0), (0, -1) and (1, 0), each scaled to length 4.
            for (int i = 0; i < projectiles.Count; i++)
            {
                Projectile p = projectiles[i];
                // All four start at the point centred from projectiles[0], so they leave from one
                // spot.
                p.Position = CenterProjectileOnCaster(projectiles[0]);
                p.Direction = Vector2.Transform(new Vector2(0.0f, 1.0f),
                    Matrix.CreateRotationZ(MathHelper.TwoPi / 
                    projectiles.Count * i));
                p.Direction.Normalize();
                p.Direction *= projectileSpeed;
                // The sprite rotation adds a quarter turn to the travel angle.
                p.Rotation = MathHelper.PiOver2 + MathHelper.TwoPi / 
                    projectiles.Count * i;
                p.Attack = GetDefaultAttack(p);
                p.Arm();
            }

            FieldScreen.CurrentEffect = flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        /// <summary>
        /// This copies the spell's settings into a new instance, which then builds its own four
        /// projectiles in LoadContent.
        /// </summary>
        public override Spell CreateInstance()
        {
            AttackSpellC1 instance = new AttackSpellC1(this.FieldScreen);
            Copy(this, instance);

            instance.Initialize();
            instance.LoadContent();
            return instance;
        }

    }
}

/*
 * A spell that fires one spinning projectile and, when it hits, bursts it into eight smaller
 * projectiles that spread in all directions from the impact point. BeginSpell launches only the
 * first projectile and gives every projectile a fresh default attack. Update watches for the
 * impact, arms the eight shards, and disables the first projectile so the burst happens only once
 * per cast.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Spells
{
    class AttackSpellH : AttackSpell
    {
        const float projectileSpeed = 3.0f;

        public AttackSpellH(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
          
        }

        public override void LoadContent()
        {
            base.LoadContent();
            CreateProjectiles(9);

            for (int x = 1; x < projectiles.Count; x++)
            {
                // Index 0 keeps full size, while indices 1 to 8 are the shards and are drawn at 45
                // percent scale.
                projectiles[x].Scale = 0.45f;
            }
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            if (projectiles[0].Enabled && projectiles[0].Impacted)
            {
                for (int i = 1; i < projectiles.Count; i++)
                {
                    Projectile p = projectiles[i];
                    p.Position = projectiles[0].Position;
                    // The eight shards are spaced a full turn divided by eight apart, each at
                    // speed 3. For example, shard 1 goes along (0, 1), shard 3 along (-1, 0), and
                    // the rest follow in 45-degree steps.
                    p.Direction = Vector2.Transform(new Vector2(0.0f, 1.0f),
                        Matrix.CreateRotationZ(MathHelper.TwoPi / (
                        projectiles.Count - 1) * (i - 1)));
                    p.Direction.Normalize();
                    p.Direction *= projectileSpeed;
                    p.Rotation = MathHelper.PiOver2 + MathHelper.TwoPi / 
                        (projectiles.Count - 1) * (i - 1);
                    p.Arm();

                    Vector2 pushDirection = p.Direction;
                    pushDirection.Normalize();
                    pushDirection *= 3.0f;
                    Attack a = p.Attack;
                    a.PushDirection = pushDirection;
                    // Halving works on the default attack set in BeginSpell, so it does not
                    // compound between casts.
                    a.BaseDamage /= 2;
                    p.Attack = a;
                }
                // Disabling the first projectile makes the Enabled check above fail, so later
                // frames do not burst again.
                projectiles[0].Enabled = false;

            }
            base.Update(casterPosition, gameTime);
        }

        public override void BeginSpell(int intelligence, Avatar caster,
                                    Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            projectiles[0].Position = CenterProjectileOnCaster(projectiles[0]);
            projectiles[0].Direction = BaseDirection * projectileSpeed;
            projectiles[0].Attack = GetDefaultAttack(projectiles[0]);
            projectiles[0].Arm();
            projectiles[0].Rotation = DesiredRotation;
            projectiles[0].RotationSpeed = 0.01f;
            // The main projectile spins one way for a caster facing Left or Down and the other way
            // otherwise.
            if (caster.Direction == AvatarDirection.Left || caster.Direction == AvatarDirection.Down)
                projectiles[0].RotationSpeed = -0.01f;

            for (int i = 1; i < projectiles.Count; i++)
            {
                projectiles[i].Attack = GetDefaultAttack(projectiles[i]);
            }

            FieldScreen.CurrentEffect = flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        public override Spell CreateInstance()
        {
            AttackSpellH instance = new AttackSpellH(this.FieldScreen);
            Copy(this, instance);

            instance.Initialize();
            instance.LoadContent();
            return instance;
        }

    }
}

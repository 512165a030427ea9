/*
 * Fires seven projectiles in turn from one start point, each projectileBuffer after the last, and
 * bends every path into a sine wave about the start line. BeginSpell launches projectile 0,
 * freezes the caster and records the start position and facing. Each later launch in Update copies
 * them with the first projectile's direction. The caster can move again partway through. The spell
 * ends once no launches remain and no projectile is enabled. CreateInstance returns a fully loaded
 * copy.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace GaltaVik.Spells
{
    class AttackSpellK : AttackSpell
    {
        /// <summary>
        /// Speed scales BaseDirection; buffer is the wait between launches; wave height is the sine
        /// amplitude in pixels; period turns distance into radians.
        /// </summary>
        private const float projectileSpeed = 2f;
        private const float projectileBuffer = 200f;
        private const float waveHeight = 96f;
        private const float wavePeriod = .06f;

        private float[] startTimes;
        private int currentProjectile;

        private Timer stateTimer = new Timer();
        private Vector2 projectileStartPosition;
        private SpriteEffects startRotationEffect; 

        public AttackSpellK(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();
            CreateProjectiles(7);
            // Sized after the projectiles exist, one slot per projectile.
            startTimes = new float[projectiles.Count];
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            stateTimer.Update(gameTime);
            if (stateTimer.Complete)
            {
                currentProjectile++;
                if (currentProjectile < projectiles.Count)
                {
                    // Later projectiles start from the recorded cast position, not where the
                    // caster is now.
                    projectiles[currentProjectile].Position = projectileStartPosition;
                    projectiles[currentProjectile].Direction = projectiles[0].Direction;
                    projectiles[currentProjectile].Attack = GetDefaultAttack(projectiles[currentProjectile]);
                    projectiles[currentProjectile].Arm();

                    projectiles[currentProjectile].RotationEffect = startRotationEffect;

                    startTimes[currentProjectile] = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    stateTimer.Play(projectileBuffer);
                }

                // With 7 projectiles, 7 / 4 = 1, so movement returns once currentProjectile
                // reaches 2, the third launch.
                if (currentProjectile > projectiles.Count / 4)
                {
                    caster.MoveEnabled = true;
                }
            }

            // Recomputed each frame: true while launches remain or any projectile is still
            // enabled.
            running = false;
            if (currentProjectile < projectiles.Count - 1)
            {
                //still producing projectiles
                running = true;
            }

            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Update(gameTime);

                //disable the projectile when out of bounds and the next one gets launched
                if (!projectiles[i].InView && currentProjectile >= projectiles.Count - 1)
                {
                    projectiles[i].Enabled = false;
                }

                if (projectiles[i].Enabled)
                {
                    running = true;

                    if (projectiles[i].Direction.X != 0)
                    {
                        // Example: 26 pixels along X gives about 1.56 rad, close to the full
                        // 96-pixel swing; the absolute value makes left and right shots wave
                        // alike.
                        float x = Math.Abs(wavePeriod * (projectiles[i].Position.X - projectileStartPosition.X));
                        projectiles[i].Position = new Vector2(projectiles[i].Position.X, 
                            waveHeight * (float)Math.Sin(x) + projectileStartPosition.Y);
                    }
                    else
                    {
                        // Vertical shots use a doubled period and a negated angle, so they swing
                        // toward negative X first.
                        float y = -Math.Abs(.12f * (projectiles[i].Position.Y - projectileStartPosition.Y));
                        projectiles[i].Position = new Vector2(waveHeight * (float)Math.Sin(y) + projectileStartPosition.X, 
                            projectiles[i].Position.Y);
                    }
                }
            }

            if (!running)
            {
                EndSpell();
            }
        }

        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            // The caster stays frozen until enough projectiles are out.
            caster.MoveEnabled = false;

            // Start the loop.
            projectiles[0].Position = CenterProjectileOnCaster(projectiles[0]);
            projectiles[0].Direction = BaseDirection * projectileSpeed;

            if (BaseDirection.Y != 0)
            {
                // Vertical launches move at three quarters speed, 2 × .75 = 1.5.
                projectiles[0].Direction *= .75f;
            }
            projectiles[0].Attack = GetDefaultAttack(projectiles[0]);
            projectiles[0].Arm();

            if (caster.Direction == AvatarDirection.Left)
            {
                projectiles[0].RotationEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                projectiles[0].RotationEffect = SpriteEffects.None;
            }

            startTimes[0] = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            stateTimer.Play(projectileBuffer);
            currentProjectile = 0;

            // Stored so every later projectile shares this facing and origin.
            startRotationEffect = projectiles[0].RotationEffect;
            projectileStartPosition = projectiles[0].Position;

            FieldScreen.CurrentEffect = flashEffect;

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        public override Spell CreateInstance()
        {
            AttackSpellK spell = new AttackSpellK(FieldScreen);
            // Initialize and LoadContent give the copy its own seven projectiles and startTimes.
            Copy(this, spell);
            spell.Initialize();
            spell.LoadContent();
            return spell;
        }
    }
}

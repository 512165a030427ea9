/*
 * Summons projectiles under the enemies on screen for a timed window. BeginSpell disables every
 * projectile, puts one under each visible enemy (adding projectiles as needed), and scatters any
 * more needed to reach four around the caster. While creationTimer runs, Update moves each
 * projectile that has reached frame 7 to a random visible enemy and restarts it. After the timer
 * stops, the spell ends once no enabled projectile is still below frame 7.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Spells
{
    class AttackSpellI : AttackSpell
    {
        private const float projectileSpeed = 4.0f;

        /// <summary>
        /// Marks the window during which finished projectiles are recycled onto new targets;
        /// BeginSpell starts it with creationLength (3000).
        /// </summary>
        private Timer creationTimer = new Timer();
        private float creationLength = 3000f;

        public AttackSpellI(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();

            CreateProjectiles(4); // up to 4 for close quarters, then 1 per enemy after that.
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            base.Update(casterPosition, gameTime);

            creationTimer.Update(gameTime);

            // After the window closes, the spell waits for every enabled projectile to reach frame
            // 7 before it ends.
            if (!creationTimer.Running)
            {
                bool armed = false;

                for (int i = 0; i < projectiles.Count; i++)
                {
                    if (projectiles[i].Enabled && projectiles[i].CurrentFrame < 7)
                        armed = true;
                }

                if (!armed)
                {
                    this.EndSpell();
                    return;
                }
            }
            else
            {
                for (int i = 0; i < projectiles.Count; i++)
                {
                    if (projectiles[i].Enabled && projectiles[i].CurrentFrame >= 7)
                    {
                        // With no visible enemy, the finished projectile is disabled instead of
                        // being reused.
                        if (FieldScreen.InViewEnemies.Count > 0)
                        {
                            int rand = GaltaVikGame.Random.Next(FieldScreen.InViewEnemies.Count);
                            // The projectile is centered horizontally on the enemy, with its
                            // bottom on the bottom of the enemy's collision box: a 32-wide enemy
                            // and a 16-wide sprite give an 8-pixel offset.
                            projectiles[i].Position =
                                new Vector2(FieldScreen.InViewEnemies[rand].Position.X + (FieldScreen.InViewEnemies[rand].SpriteWidth - spriteSheet.SpriteWidth) / 2,
                                    FieldScreen.InViewEnemies[rand].WorldSpaceCollisionBox.Bottom - spriteSheet.SpriteHeight);
                            projectiles[i].Arm();
                            projectiles[i].Attack = GetDefaultAttack(projectiles[i]);
                            projectiles[i].ResetTimer();
                        }
                        else
                        {
                            projectiles[i].Enabled = false;
                        }
                    }
                }
            }
        }

        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            this.caster = caster;
            this.intelligence = intelligence;

            int count = 0;
            // Disabling every projectile first leaves only the ones placed below active.
            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Enabled = false;
            }

            for (int i = 0; i < FieldScreen.InViewEnemies.Count; i++)
            {
                // One projectile is added for each visible enemy beyond the current count.
                if (count >= projectiles.Count)
                    projectiles.Add(CreateProjectile());
                Projectile projectile = projectiles[count];
                projectile.Position = new Vector2(FieldScreen.InViewEnemies[i].Position.X + 
                    (FieldScreen.InViewEnemies[i].SpriteWidth - spriteSheet.SpriteWidth) / 2,
                    FieldScreen.InViewEnemies[i].WorldSpaceCollisionBox.Bottom - spriteSheet.SpriteHeight);
                projectile.Direction = Vector2.Zero;
                projectile.Arm();
                projectile.Attack = GetDefaultAttack(projectile);
                projectile.ResetTimer();
                count++;
            }

            // Fills up to four projectiles, so with four or more visible enemies this loop does
            // nothing. The random offsets range from -100 to 99 on each axis.
            for (int i = FieldScreen.InViewEnemies.Count; i < 4; i++)
            {
                Projectile projectile = projectiles[count];
                projectile.Position = caster.Position + new Vector2(-100 + GaltaVikGame.Random.Next(200), -100 + GaltaVikGame.Random.Next(200));
                projectile.Direction = Vector2.Zero;
                projectile.Arm();
                projectile.Attack = GetDefaultAttack(projectile);
                projectile.ResetTimer();
                count++;
            }

            creationTimer.Play(creationLength);

            FieldScreen.CurrentEffect = flashEffect;
            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }

        protected override Projectile CreateProjectile()
        {
            Projectile projectile = base.CreateProjectile();
            // Without looping, the frame stops advancing at the last frame instead of wrapping
            // back to 0.
            projectile.LoopAnimation = false;
            return projectile;
        }

        public override Spell CreateInstance()
        {
            // Initialize and LoadContent run on the copy after Copy, so the copy builds its own
            // projectiles.
            AttackSpellI copy = new AttackSpellI(FieldScreen);
            Copy(this, copy);
            copy.Initialize();
            copy.LoadContent();
            return copy;
        }
    }
}

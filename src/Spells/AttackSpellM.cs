/*
 * Attack spell with one projectile that leaves the caster on a random diagonal and reflects off
 * the camera edges until a timer completes or the projectile leaves the field screen's activity
 * bounds. BeginSpell positions, aims and arms the projectile and starts the timer. Each Update
 * either ends the spell or moves and bounces the projectile, and EndSpell disables it. LoadContent
 * must run first, because it creates the single projectile that every method reads at index 0.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Spells
{
    internal class AttackSpellM : AttackSpell
    {
        private Timer stateTimer = new Timer();
        const float projectileSpeed = 10;
        /// <summary>
        /// This is the length passed to stateTimer.Play; Update ends the spell once the timer
        /// reports Complete.
        /// </summary>
        const float bounceLength = 5000;

        public AttackSpellM(FieldScreen fieldScreen) : base(fieldScreen)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();
            this.CreateProjectiles(1);
        }

        public override void Update(Vector2 casterPosition, GameTime gameTime)
        {
            stateTimer.Update(gameTime);

            // This check runs before the projectile moves, so an ended spell does not advance it;
            // the spell also ends if any part of the collision box is outside ActivityBounds.
            if (stateTimer.Complete || !this.FieldScreen.ActivityBounds.Contains(projectiles[0].WorldSpaceCollisionBox))
            {
                EndSpell();
                return;
            }

            // Flicker turns on once the timer's CounterPercent passes 0.75, and only BeginSpell
            // clears it again.
            if (this.stateTimer.CounterPercent > 0.75f)
            {
                this.projectiles[0].Flicker = true;
            }

            projectiles[0].Update(gameTime);

            if (!this.FieldScreen.CameraBounds.Contains(projectiles[0].WorldSpaceCollisionBox))
            {
                // Each axis is tested separately, so leaving past a corner reverses both
                // components; reversing a sign keeps whatever magnitude Direction already has.
                if (projectiles[0].WorldSpaceCollisionBox.Top < this.FieldScreen.CameraBounds.Top ||
                    projectiles[0].WorldSpaceCollisionBox.Bottom > this.FieldScreen.CameraBounds.Bottom)
                {
                    projectiles[0].Direction = new Vector2(projectiles[0].Direction.X, -projectiles[0].Direction.Y);
                }

                if (projectiles[0].WorldSpaceCollisionBox.Left < this.FieldScreen.CameraBounds.Left ||
                    projectiles[0].WorldSpaceCollisionBox.Right > this.FieldScreen.CameraBounds.Right)
                {
                    projectiles[0].Direction = new Vector2(-projectiles[0].Direction.X, projectiles[0].Direction.Y);
                }
            }
        }

        public override void EndSpell()
        {
            projectiles[0].Enabled = false;

            base.EndSpell();
        }

        public override void BeginSpell(int intelligence, Avatar caster, Vector2 targetPosition, GameTime gameTime)
        {
            // Caster and intelligence are stored before the projectile is centered and its attack
            // is built.
            this.caster = caster;
            this.intelligence = intelligence;
            this.projectiles[0].Position = this.CenterProjectileOnCaster(projectiles[0]);

            // Starting from (1, 1), each axis is negated when Random.Next(2) returns 0, so the
            // launch heading is one of four diagonals with equal chance.
            Vector2 heading = new Vector2(1, 1);
            if (GaltaVikGame.Random.Next(2) == 0)
            {
                heading.X = heading.X * -1;
            }

            if (GaltaVikGame.Random.Next(2) == 0)
            {
                heading.Y = heading.Y * -1;
            }

            projectiles[0].Direction = heading;
            projectiles[0].Flicker = false;
            projectiles[0].Direction.Normalize();
            projectiles[0].Direction = projectiles[0].Direction * projectileSpeed;
            this.projectiles[0].Attack = this.GetDefaultAttack(projectiles[0]);
            projectiles[0].Arm();
            this.FieldScreen.CurrentEffect = this.flashEffect;

            // The timer starts only after the projectile is armed, so its countdown begins with
            // this cast.
            stateTimer.Play(bounceLength);

            base.BeginSpell(intelligence, caster, targetPosition, gameTime);
        }
    }
}

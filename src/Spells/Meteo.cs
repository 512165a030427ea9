/*
 * Casts a meteor shower as a spell that keeps 15 fireball spells raining onto random points of the
 * visible area while a flash effect plays. BeginSpell aims every fireball and starts the timer for
 * Duration. Each Update advances the fireballs and re-aims any that have gone out while time
 * remains. Once time runs out, it clears the effect and ends the spell only after every fireball
 * is disabled. Initialize creates the flash effect, so it must run before BeginSpell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Effects;

namespace GaltaVik.Spells
{
    class Meteo : Spell
    {
        private FlashEffect flashEffect;
        protected Vector2 targetPosition;

        Timer timer = new Timer();
        private SalamanderFireBall[] fireBalls = new SalamanderFireBall[15];

        #region Initialization Methods

        public Meteo(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            for (int i = 0; i < fireBalls.Length; i++)
            {
                // Each fireball is its own instance made from that spell list entry, and the cast
                // throws if the entry creates a different type.
                fireBalls[i] = (SalamanderFireBall)GaltaVikGame.SpellList[1202].CreateInstance();
                fireBalls[i].ArmInert = false;

            }
        }

        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            this.Position = casterPosition;
            FieldScreen.CurrentEffect = flashEffect;
            for (int i = 0; i < fireBalls.Length; i++)
            {
                InitializeFireball(i);
            }

            timer.Play(Duration);

            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        private void InitializeFireball(int index)
        {
            // Aims at a random point within the current camera view and starts the fireball up and
            // to the right of it, offset by the render size times a factor from 0.1 up to 1. With
            // a 320 by 240 render size and a factor of 0.5, the start is 160 right of and 120
            // above the target. Speed is 10 to 13.
            targetPosition = FieldScreen.Camera + new Vector2(GaltaVikGame.Random.Next(FieldScreen.GaltaVikGame.RenderWidth), GaltaVikGame.Random.Next(FieldScreen.GaltaVikGame.RenderHeight));
            fireBalls[index].Speed = 10 + GaltaVikGame.Random.Next(4);
            fireBalls[index].BeginSpell(6, (targetPosition + (new Vector2(FieldScreen.GaltaVikGame.RenderWidth, -FieldScreen.GaltaVikGame.RenderHeight) * (.1f + (float)GaltaVikGame.Random.NextDouble() * .9f))), targetPosition);
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < fireBalls.Length; i++)
            {
                fireBalls[i].Update(gameTime);
            }

            timer.Update(gameTime);
            if (timer.Complete)
            {
                FieldScreen.CurrentEffect = null;
                bool allFireballsDead = true;
                for (int i = 0; i < fireBalls.Length; i++)
                {
                    if (fireBalls[i].Enabled == true)
                    {
                        allFireballsDead = false;
                    }
                }
                if (allFireballsDead)
                {
                    EndSpell();
                }
            }
            else
            {
                // While time remains, any fireball that has gone out is re-aimed at once, so the
                // shower keeps all 15 active until the timer completes.
                for (int i = 0; i < fireBalls.Length; i++)
                {
                    if (!fireBalls[i].Enabled)
                    {
                        
                        InitializeFireball(i);
                    }
                }
            }
            
            base.Update(gameTime);
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            this.flashEffect = new FlashEffect(FieldScreen);
            this.flashEffect.Initialize();
            this.flashEffect.Frequency = 50;
            this.flashEffect.Color = Color.OrangeRed;
            base.Initialize();
        }

        /// <summary>
        /// Also handles an early end: the effect is cleared and every fireball is disabled whatever
        /// state the timer is in.
        /// </summary>
        public override void EndSpell()
        {
            base.EndSpell();
            FieldScreen.CurrentEffect = null;
            for (int i = 0; i < fireBalls.Length; i++)
            {
                fireBalls[i].Enabled = false;
            }
            timer.Stop();
        }

        public override void LoadContent()
        {
            base.LoadContent();
            for (int i = 0; i < fireBalls.Length; i++)
            {
                // Adds each fireball's projectile to this spell's projectiles list and flips it
                // horizontally.
                projectiles.Add(fireBalls[i].Projectile);
                fireBalls[i].Projectile.RotationEffect = SpriteEffects.FlipHorizontally;
            }
        }

        public override Spell CreateInstance()
        {
            Meteo newInstance = new Meteo(FieldScreen);
            Copy(this, newInstance);
            newInstance.Initialize();
            newInstance.LoadContent();
            return newInstance;
        }

        #endregion
    }
}

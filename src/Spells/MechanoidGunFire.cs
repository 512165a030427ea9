/*
 * A spell with one projectile that flies from the caster to a fixed target point, then stops there
 * to play a short non-looping impact animation before being disabled. BeginSpell sets up the
 * flight, and Update switches between the arriving phase and the impact phase. The impact phase is
 * timed by a timer of the same length as the impact animation.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Spells
{
    class MechanoidGunFire : Spell
    {
        public float Speed { get; set; }

        protected Vector2 targetPosition;
        protected Projectile projectile;
        public Projectile Projectile { get { return projectile; } }

        Timer timer = new Timer();
        protected float arrivePercent = 0.66f;
        /// <summary>
        /// This is true while the projectile is travelling and false once it has reached the target
        /// and the impact timer is running.
        /// </summary>
        bool arriving = true;

        public MechanoidGunFire(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            Speed = 3.0f;
            projectile = new Projectile(fieldScreen);
        }

        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            arriving = true;

            Vector2 direction = targetPosition - casterPosition;
            direction.Normalize();
            // The velocity has length 3 times Speed, which is 9 with the default Speed of 3.
            direction *= (3.0f * Speed);
            position = casterPosition;
            projectile.SpriteSheetX = 0;
            projectile.AnimFrames = 1;
            projectile.Arm();

            projectile.LoopAnimation = true;
            projectile.ResetTimer();
            projectile.Flicker = false;
            projectile.Direction = direction;
            projectile.Position = casterPosition;
            this.targetPosition = targetPosition;
            
            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        public override void Update(GameTime gameTime)
        {
            // Once the impact phase disables the projectile, nothing more runs here, including
            // base.Update.
            if (!projectile.Enabled)
                return;

            float totalDistance;
            Vector2 difference;

            difference = targetPosition - projectile.Position;
            totalDistance = difference.Length();

            if (arriving)
            {
                // The arrival range is the velocity length times Speed again. With the defaults
                // that is 9 × 3 = 27, so the shot snaps to the target once within 27 units rather
                // than stepping past it.
                if (totalDistance <= (projectile.Direction.Length() * Speed))
                {
                    arriving = false;

                    projectile.Flicker = true;
                    projectile.Arm();
                    projectile.AnimLength = 250;
                    timer.Play(projectile.AnimLength);

                    projectile.Position = targetPosition;
                    projectile.LoopAnimation = false;

                    // The impact frames start two sprite widths into the sheet and run for two
                    // frames.
                    projectile.SpriteSheetX = projectile.SpriteSheet.SpriteWidth * 2;
                    projectile.AnimFrames = 2;
                    projectile.ResetTimer();

                    projectile.Direction = Vector2.Zero;
                }
            }
            else
            {
                timer.Update(gameTime);
                if (timer.Complete)
                {
                    projectile.Enabled = false;
                }
            }
            
            base.Update(gameTime);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteWidth, spriteHeight);
            projectile.RotationEffect = SpriteEffects.None;
            projectile.Direction = new Vector2(0.0f, 0.0f);
            projectile.SpriteSheetX = spriteSheetIndex.X;
            projectile.SpriteSheetY = spriteSheetIndex.Y;
            // The projectile's attack is built from the inherited value field.
            projectile.Attack = new Attack(base.value, Vector2.Zero, Element.None, DamageType.Phyicical);
            projectile.AnimFrames = 2;
            projectile.AnimLength = 100;
            projectile.Initialize();
            projectile.LoadContent();

        }

        public override Spell CreateInstance()
        {
            MechanoidGunFire instance = new MechanoidGunFire(this.FieldScreen);
            Copy(this, instance);

            // The constructor gives each instance its own projectile, which LoadContent then sets
            // up from the copied settings.
            instance.Initialize();
            instance.LoadContent();
            return instance;
        }


    }
}

/*
 * Runs a holy spell as three timed phases driven from Update: a screen flash, a projectile falling
 * from 120 pixels above the target, and an impact animation during which the projectile is made
 * live. The flags flashing and arriving pick the phase, and one shared timer is re-armed for each
 * phase. Initialize must run before LoadContent and BeginSpell, because both use the flash effect
 * it creates, and CreateInstance keeps that order for each clone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Effects;

namespace GaltaVik.Spells
{
    class HolySpell1 : Spell
    {
        protected Vector2 targetPosition;
        Vector2 startPosition;
        protected Projectile projectile;
        public Projectile Projectile
        {
            get { return projectile; }
        }

        GaltaVik.Effects.FlashEffect flashEffect = null;
        Timer timer = new Timer();
        
        /// <summary>
        /// This is the share of duration spent falling, and the rest goes to the impact, so a
        /// duration of 1000 gives a 330 descent and a 670 impact.
        /// </summary>
        protected float arrivePercent = 0.33f;
        bool arriving = true;
        bool flashing = true;
        bool armProjectile = true;
        public HolySpell1(FieldScreen fieldScreen) : base(fieldScreen)
        {
            projectile = new Projectile(fieldScreen);
        }

        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            flashing = true;
            arriving = true;
            // The flash phase lasts a quarter of duration, which is 250 for a duration of 1000.
            timer.Play(duration * 0.25f);
            FieldScreen.CurrentEffect = flashEffect;
            this.targetPosition = targetPosition;
            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        public override void Update(GameTime gameTime)
        {
            if (flashing)
            {
                timer.Update(gameTime);
                if (timer.Complete)
                {
                    flashing = false;
                    projectile.SpriteSheetX = 0;
                    projectile.AnimFrames = 1;
                    // The projectile stays inert during the descent and is made live only in the
                    // impact phase.
                    projectile.ArmInert();
                    projectile.LoopAnimation = true;
                    projectile.ResetTimer();
                    timer.Play(duration * arrivePercent);
                    projectile.Flicker = false;
                    startPosition = targetPosition;
                    startPosition.Y -= 120;
                    projectile.Position = startPosition;
                    armProjectile = true;
                }
            }
            else if (arriving)
            {
                timer.Update(gameTime);
                // Moves straight down from 120 above the target; at CounterPercent 0.5 the
                // projectile sits 60 pixels above it.
                projectile.Position = Vector2.Lerp(startPosition, targetPosition, timer.CounterPercent);
                if (timer.Complete)
                {
                    arriving = false;
                    // The animation length is reused as the timer length, so the animation and the
                    // phase end together.
                    projectile.AnimLength = (int)(duration * (1 - arrivePercent));
                    timer.Play(projectile.AnimLength);
                    // Snaps exactly onto the target, whatever the last lerp step left.
                    projectile.Position = targetPosition;
                    projectile.LoopAnimation = false;
                    projectile.AnimFrames = 10;
                    projectile.ResetTimer();
                }
            }
            else
            {
                timer.Update(gameTime);
                // The projectile goes live from frame 3 on, and the armProjectile flag makes this
                // happen once per cast; the flag is set back to true when the next descent begins.
                if (projectile.CurrentFrame > 2 && armProjectile)
                {
                    armProjectile = false;
                    projectile.Inert = false;
                }

                if (timer.Complete)
                {
                    projectile.Enabled = false;
                    // The effect is cleared only if it is still this spell's flash, so an effect
                    // another spell set in the meantime is left in place.
                    if (FieldScreen.CurrentEffect == flashEffect)
                        FieldScreen.CurrentEffect = null;
                }
            }

            base.Update(gameTime);
        }

        public override void Initialize()
        {
            flashEffect = new GaltaVik.Effects.FlashEffect(FieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 50;
            flashEffect.Color = Color.White;
            base.Initialize();
        }

        public void SetValue(int value)
        {
            this.value = value;
            // Rebuilds the attack so the new value takes effect; LoadContent builds one the same
            // way from the current value.
            projectile.Attack = new Attack(value, Vector2.Zero, Element.Holy, DamageType.Magic);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            flashEffect.LoadContent();

            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteWidth, spriteHeight);
            projectile.RotationEffect = SpriteEffects.None;
            // Direction is zero because Update sets the projectile's position directly.
            projectile.Direction = new Vector2(0, 0);
            projectile.SpriteSheetX = spriteSheetIndex.X;
            projectile.SpriteSheetY = spriteSheetIndex.Y;
            projectile.Attack = new Attack(value, Vector2.Zero, Element.Holy, DamageType.Magic);

            // Five frames over 500 is only the starting animation; the phase changes in Update
            // later set 1 frame and then 10.
            projectile.AnimFrames = 5;
            projectile.AnimLength = 500;
            projectile.Initialize();
            projectile.LoadContent();
        }

        public override void EndSpell()
        {
            //if the field current effect is my effect, reset it to null
            if (FieldScreen.CurrentEffect == flashEffect)
                FieldScreen.CurrentEffect = null;

            base.EndSpell();
        }

        public override Spell CreateInstance()
        {
            HolySpell1 clone = new HolySpell1(FieldScreen);
            Copy(this, clone);
            // Initialize after Copy gives the clone a fresh flash effect, and LoadContent then
            // sets up its projectile.
            clone.Initialize();
            clone.LoadContent();
            return clone;
        }
    }
}

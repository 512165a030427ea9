/*
 * Drops an ice projectile onto a target in three timed phases driven by Update. First a cyan flash
 * effect plays for a quarter of the duration. Next the projectile, still inert, falls from 120
 * pixels above the target to the target over arrivePercent of the duration, with a looping
 * two-frame animation. Finally it plays eight non-looping frames at the target, leaves Inert after
 * frame 2, and is disabled when the phase ends. The flashing and arriving flags select the phase,
 * and one timer is reused for all three.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Effects;

namespace GaltaVik.Spells
{
    /// <summary>
    /// A targeting spell that drops ice onto a specified target location.
    /// </summary>
    class IceDrop : Spell
    {
        public Projectile Projectile { get { return projectile; } }

        protected Vector2 targetPosition;
        protected Projectile projectile;
        private Timer timer = new Timer();
        /// <summary>
        /// Share of the duration spent falling; the impact phase gets the rest, so a duration of
        /// 1000 gives a fall of about 330 and an impact of about 670.
        /// </summary>
        protected float arrivePercent = 0.33f;
        private bool arriving = true;
        private bool flashing = true;
        /// <summary>
        /// Ensures the switch out of Inert happens only once per cast.
        /// </summary>
        private bool armProjectile = true;
        private FlashEffect flashEffect;

        public IceDrop(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            projectile = new Projectile(fieldScreen);
        }

        #region ISpell Members

        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            flashing = true;
            arriving = true;
            // Resetting both flags restarts from the flash phase, even if a cast was still
            // running.
            this.timer.Play(this.duration * 0.25f);
            this.FieldScreen.CurrentEffect = flashEffect;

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
                    this.FieldScreen.CurrentEffect = null;
                    flashing = false;
                    projectile.SpriteSheetX = 0;
                    projectile.AnimFrames = 2;
                    projectile.ArmInert();
                    projectile.LoopAnimation = true;
                    projectile.ResetTimer();
                    // The timer restarts for the fall, and the projectile starts at position, 120
                    // pixels above the target.
                    timer.Play(duration * arrivePercent);
                    projectile.Flicker = false;
                    position = this.targetPosition;
                    position.Y -= 120;
                    projectile.Position = position;
                    armProjectile = true;
                }
            }
            else if (arriving)
            {
                timer.Update(gameTime);
                // Blends from the start point to the target by the timer's progress.
                projectile.Position = Vector2.Lerp(position, targetPosition, timer.CounterPercent);
                if (timer.Complete)
                {
                    arriving = false;
                    // The impact animation length equals the remaining duration, so its frames
                    // span the whole final phase; these frames start one sprite width into the
                    // sheet.
                    projectile.AnimLength = (int)(duration * (1.0f-arrivePercent));
                    timer.Play(projectile.AnimLength);
                    projectile.Position = targetPosition;
                    projectile.LoopAnimation = false;
                    projectile.SpriteSheetX = projectile.SpriteSheet.SpriteWidth;
                    projectile.AnimFrames = 8;
                    projectile.ResetTimer();
                }
            }
            else
            {
                timer.Update(gameTime);
                // The projectile leaves Inert only from frame 3 onward.
                if (projectile.CurrentFrame > 2 && armProjectile)
                {
                    armProjectile = false;
                    projectile.Inert = false;
                }
                if (timer.Complete)
                {
                    projectile.Enabled = false;
                }
            }

            base.Update(gameTime);
        }

        public override void Initialize()
        {
            // The flash effect must exist before LoadContent, which loads it.
            flashEffect = new FlashEffect(FieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 50;
            flashEffect.Color = Color.Cyan;
            base.Initialize();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            flashEffect.LoadContent();

            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteWidth, spriteHeight);
            projectile.RotationEffect = SpriteEffects.None;
            projectile.Direction = new Vector2(0, 0.0f);
            projectile.SpriteSheetX = spriteSheetIndex.X;
            projectile.SpriteSheetY = spriteSheetIndex.Y;
            // The attack uses the spell's value with the ice element and the magic damage type.
            projectile.Attack = new Attack(value, Vector2.Zero, Element.Ice, DamageType.Magic);
            projectile.AnimFrames = 5;
            projectile.AnimLength = 500;
            projectile.Initialize();
            projectile.LoadContent();
        }

        public override void EndSpell()
        {
            // Clears the screen effect only if it is still this spell's flash.
            if (this.FieldScreen.CurrentEffect == flashEffect)
                this.FieldScreen.CurrentEffect = null;
            base.EndSpell();
        }

        public override Spell CreateInstance()
        {
            IceDrop spell = new IceDrop(this.FieldScreen);
            Copy(this, spell);
            spell.Initialize();
            spell.LoadContent();
            return spell;
        }

        #endregion
    }
}

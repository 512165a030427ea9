/*
 * Strikes a target with a lightning projectile in three phases run by Update, which steps only
 * while the spell is running. A purple flash plays for a quarter of the duration. Then the
 * projectile falls inert from 120 pixels above the target, with a looping two-frame animation,
 * over arrivePercent of the duration. Finally it plays five non-looping frames at the target,
 * leaves Inert after frame 2, and disables itself when the timer completes. SetDuration lets
 * callers change the length that each phase is derived from.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Effects;

namespace GaltaVik.Spells
{
    /// <summary>
    /// A targeting spell that damages all enemies in the area of a specified target location.
    /// </summary>
    class VerticalLightning2 : Spell
    {
        public Projectile Projectile { get { return projectile; } }

        protected Vector2 targetPosition;
        protected Projectile projectile;
        private Timer timer = new Timer();
        private FlashEffect flashEffect;
        /// <summary>
        /// Share of the duration spent falling: a duration of 600 gives a 150 flash, a fall of
        /// about 198 and an impact of about 402.
        /// </summary>
        protected float arrivePercent = 0.33f;
        private bool arriving = true;
        private bool flashing = true;
        private bool armProjectile = true;

        public VerticalLightning2(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            projectile = new Projectile(fieldScreen);
        }
        
        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            // Both flags reset, so every cast starts at the flash phase.
            flashing = true;
            arriving = true;
            this.timer.Play(this.duration*0.25f);
            this.FieldScreen.CurrentEffect = flashEffect;

            this.targetPosition = targetPosition;
            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        /// <summary>
        /// Later phases read duration when they start, so a change made mid-cast affects only the
        /// phases not yet begun.
        /// </summary>
        public void SetDuration(float duration)
        {
            this.duration = duration;
        }

        public override void EndSpell()
        {
            // Clears whatever screen effect is current, not only this spell's flash.
            this.FieldScreen.CurrentEffect = null;
            base.EndSpell();
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing advances while the spell is not running.
            if (!this.running)
                return;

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
                    timer.Play(duration * arrivePercent);
                    // The fall starts 120 pixels above the target.
                    position = this.targetPosition;
                    position.Y -= 120;
                    projectile.Position = position;
                    armProjectile = true;
                }
            }
            else if (arriving)
            {
                timer.Update(gameTime);
                // Position is blended from the start point to the target by the timer's progress.
                projectile.Position = Vector2.Lerp(position, targetPosition, timer.CounterPercent);
                if (timer.Complete)
                {
                    arriving = false;
                    // The impact animation spans the whole last phase, and its frames start one
                    // sprite width into the sheet.
                    projectile.AnimLength = (int)(duration * (1.0f - arrivePercent));
                    timer.Play(projectile.AnimLength);
                    projectile.Position = targetPosition;
                    projectile.LoopAnimation = false;
                    projectile.SpriteSheetX = projectile.SpriteSheet.SpriteWidth;
                    projectile.AnimFrames = 5;
                    projectile.ResetTimer();
                }
            }
            else
            {
                timer.Update(gameTime);
                // Leaves Inert once, at the first update that shows frame 3 or later.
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
            // Must run before LoadContent, which loads this effect.
            flashEffect = new FlashEffect(FieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 50;
            flashEffect.Color = Color.Purple;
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
            // The attack uses the spell's value with the lightning element and the magic damage
            // type.
            projectile.Attack = new Attack(value, Vector2.Zero, Element.Lightning, DamageType.Magic);
            projectile.AnimFrames = 5;
            projectile.AnimLength = 500;
            projectile.Initialize();
            projectile.LoadContent();
        }

        public override Spell CreateInstance()
        {
            // The copy is initialized and loaded after Copy, so it has its own flash effect and
            // projectile.
            VerticalLightning2 spell = new VerticalLightning2(this.FieldScreen);
            Copy(this, spell);
            spell.Initialize();
            spell.LoadContent();
            return spell;
        }
    }
}

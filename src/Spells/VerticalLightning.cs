/*
 * Lightning spell in three phases driven by one timer. First comes a yellow screen flash for a
 * quarter of duration. Next a bolt falls from 120 pixels above the target for arrivePercent of
 * duration. Last, a strike animation plays at the target for the rest. With duration 2000 that is
 * 500, 660 and about 1340. The projectile starts inert and becomes active only once the strike
 * animation passes frame 2, and is disabled when the strike timer ends.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Spells
{
    class VerticalLightning : Spell
    {
        protected Vector2 startingPosition;
        Timer timer = new Timer();

        protected Vector2 targetPosition;
        protected Projectile projectile;
        public Projectile Projectile
        {
            get { return projectile; }
        }

        /// <summary>
        /// Share of duration used for the descent; the strike gets the remainder.
        /// </summary>
        protected float arrivePercent = 0.33f;

        bool arriving = true;
        bool flashing = true;

        /// <summary>
        /// Makes sure the projectile is activated once per strike rather than on every frame after
        /// frame 2.
        /// </summary>
        bool armProjectile = true;

        Effects.FlashEffect flashEffect;

        public VerticalLightning(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            projectile = new Projectile(fieldScreen);

        }

        /// <summary>
        /// Resets the phase flags so an instance can be cast again, installs the flash as the
        /// screen's current effect, and stores the target for the later phases.
        /// </summary>
        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            flashing = true;
            arriving = true;
            timer.Play(duration * 0.25f);

            FieldScreen.CurrentEffect = flashEffect;

            this.targetPosition = targetPosition;

            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        public override void Update(GameTime gameTime)
        {
            if (!running)
                return;

            if (flashing)
            {
                timer.Update(gameTime);

                if (timer.Complete)
                {
                    FieldScreen.CurrentEffect = null;
                    flashing = false;

                    // Switches the projectile to an inert, looping two-frame animation from column
                    // 0, placed 120 pixels above the target. A target of (200, 150) starts the
                    // bolt at (200, 30).
                    projectile.SpriteSheetX = 0;
                    projectile.AnimFrames = 2;
                    projectile.ArmInert();
                    projectile.LoopAnimation = true;
                    projectile.ResetTimer();

                    timer.Play(duration * arrivePercent);
                    startingPosition = targetPosition;

                    startingPosition.Y -= 120;
                    projectile.Position = startingPosition;

                    armProjectile = true;
                }
            }

            else if (arriving)
            {
                timer.Update(gameTime);

                // Interpolates by timer progress. From (200, 30) to (200, 150), progress 0.5 puts
                // the bolt at (200, 90).
                projectile.Position = Vector2.Lerp(startingPosition, this.targetPosition, timer.CounterPercent);

                if (timer.Complete)
                {
                    arriving = false;

                    // The strike runs for the rest of duration as a five-frame animation that does
                    // not loop, with SpriteSheetX set to one sprite width.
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

                // Becomes active only once the strike reaches frame 3, and only once.
                if (projectile.CurrentFrame > 2 && armProjectile)
                {
                    armProjectile = false;
                    projectile.Inert = false;
                }

                if (timer.Complete)
                {
                    // Only the projectile is disabled; running stays true until EndSpell.
                    projectile.Enabled = false;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// The flash is created here because LoadContent, called afterwards, loads its content.
        /// </summary>
        public override void Initialize()
        {
            flashEffect = new Effects.FlashEffect(FieldScreen);
            flashEffect.Initialize();
            flashEffect.Frequency = 50.0f;
            flashEffect.Color = Color.Yellow;
            base.Initialize();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            flashEffect.LoadContent();

            // Uses the spell's own texture and sprite size, so base.LoadContent must run first to
            // load spriteTexture.
            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteWidth, spriteHeight);
            projectile.RotationEffect = SpriteEffects.None;
            projectile.Direction = new Vector2(0.0f, 0.0f);
            projectile.SpriteSheetX = spriteSheetIndex.X;
            projectile.SpriteSheetY = spriteSheetIndex.Y;

            // Damage comes from the XML Value. The element is always Lightning, whatever the
            // Element attribute says.
            projectile.Attack = new Attack(value, Vector2.Zero, Element.Lightning, DamageType.Magic);
            projectile.AnimFrames = 5;
            projectile.AnimLength = 500;

            projectile.Initialize();
            projectile.LoadContent();
        }

        /// <summary>
        /// Clears the flash in case the spell ends while it is still showing.
        /// </summary>
        public override void EndSpell()
        {
            FieldScreen.CurrentEffect = null;
            base.EndSpell();
        }

        public override Spell CreateInstance()
        {
            VerticalLightning s = new VerticalLightning(FieldScreen);
            Copy(this, s);
            s.Initialize();
            s.LoadContent();

            return s;
        }
    }
}

/*
 * Runs a dropped coin pickup through three timed phases: a short birth hop, an idle stretch, then
 * a dying stretch in which it blinks before switching itself off. Spawn places the coin, stores
 * its amount and starts the birth timer. Update advances one shared Timer and moves to the next
 * phase whenever that timer completes, restarting it with the next phase's length. Position drives
 * both the collision box and the coin animation, which is created in LoadContent and so must exist
 * before Spawn or Update runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik
{
    class CoinDrop : DrawableEntity
    {
        /// <summary>
        /// Phases only move forward, Birth to Idle to Dying; only Spawn sets Birth again.
        /// </summary>
        public enum CoinDropState
        {
            Birth,
            Idle,
            Dying
        }

        private int amount;
        /// <summary>
        /// Resting spot given to Spawn; the birth hop is measured from it, so Position differs from
        /// it only during Birth.
        /// </summary>
        private Vector2 dropPosition;
        private CoinDropState currentState;

        private SpriteAnimation coinAnimation;

        /// <summary>
        /// One timer serves every phase, so each transition must call Play with the next phase's
        /// length before the next Update.
        /// </summary>
        Timer timer = new Timer();
        float birthLength = 500;
        float idleLength = 8000;
        float deathLength = 3000;

        #region Properties

        public int Amount
        {
            get { return amount; }
        }

        public CoinDropState CurrentState
        {
            get { return currentState; }
        }

        public override Rectangle WorldSpaceCollisionBox
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, 5, 7);
            }
        }

        #endregion

        #region Initialization Methods

        public CoinDrop(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            
        }

        #endregion

        #region Methods

        public void Spawn(Vector2 position, int amount)
        {
            this.dropPosition = position;
            this.Position = position;
            this.amount = amount;
            timer.Play(birthLength);
            Enabled = true;

            currentState = CoinDropState.Birth;

            // coinAnimation is null until LoadContent has run, so Spawn must come after
            // LoadContent.
            coinAnimation.Position = position;
        }

        public override void LoadContent()
        {
            coinAnimation = new SpriteAnimation(FieldScreen, "Coin1", 5, 7, 700, 4);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {   
            if (currentState == CoinDropState.Birth)
            {
                float yOffset = 0f;
                timer.Update(gameTime);
                // The hop rises during the first half of birthLength and falls during the second.
                // With birthLength 500, a Counter of 125 gives -24 * (125 / 250) = -12 and 250
                // gives the peak of -24. At 375 the other branch applies and gives -24 * (125 /
                // 250) = -12 again.
                if (timer.CounterPercent > 0.5f)
                    yOffset = -24f * ((birthLength - timer.Counter) / (birthLength / 2));
                else
                    yOffset = -24f * (timer.Counter / (birthLength / 2));

                if (timer.Complete)
                {
                    Position = dropPosition;
                    currentState = CoinDropState.Idle;
                    timer.Play(idleLength);
                }

                // This runs after the completion check, so the frame that switches to Idle still
                // sets Position from this frame's offset.
                Position = new Vector2(dropPosition.X, dropPosition.Y + yOffset);
            }
            else
            {
                if (currentState == CoinDropState.Idle)
                {
                    timer.Update(gameTime);
                    if (timer.Complete)
                    {
                        currentState = CoinDropState.Dying;
                        timer.Play(deathLength);
                    }
                }
                else
                {
                    if (currentState == CoinDropState.Dying)
                    {
                        timer.Update(gameTime);
                        if (timer.Complete)
                        {
                            Enabled = false;
                        }
                    }
                }
            }

            // Keeps the animation on the current Position every frame, in every phase.
            coinAnimation.Position = Position;
            coinAnimation.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // While Dying, the coin is drawn only on frames where the game's FlickerOn is true, so
            // it blinks until Update sets Enabled to false.
            if (currentState != CoinDropState.Dying || FieldScreen.GaltaVikGame.FlickerOn)
            {
                coinAnimation.Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        #endregion
    }
}

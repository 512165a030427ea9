using Microsoft.Xna.Framework;

namespace GaltaVik.States
{
    /// <summary>
    /// Represents a state where an avatar was pushed with some force
    /// </summary>
    class PushedState : AvatarState
    {
        #region Properties
        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        #endregion

        #region Fields

        protected Timer timer = new Timer();

        private float duration = 250;
        private Vector2 direction;

        #endregion

        /// <summary>
        /// Construct a new PushedState
        /// </summary>
        /// <param name="avatar">The avatar of thsi state</param>
        public PushedState(Avatar avatar)
            : base(avatar)
        {

        }

        /// <summary>
        /// Load avatar state resources
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Called when a state begins
        /// </summary>
        public override void BeginState()
        {
            // Duration is read only here, so changing it during a push takes effect only at the
            // next BeginState.
            timer.Play(duration);
            base.BeginState();
        }

        /// <summary>
        /// Update the avatar state
        /// </summary>
        /// <param name="gameTime">The gametime</param>
        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);

            if (timer.Complete)
            {
                // On the update where the timer completes, the avatar is not moved.
                EndState();
            }
            else
            {
                if (avatar.EnvironmentCollisionDisabled)
                {
                    // The direction is added once per update and is not scaled by elapsed time, so
                    // the distance depends on the frame count. For example, (2, 0) over 15 updates
                    // moves the avatar 30 units.
                    avatar.Position += direction;
                }
                else
                {
                    // Otherwise the step is routed through CorrectCollision so the push respects
                    // environment collision.
                    avatar.Position = avatar.CorrectCollision(avatar.Position, direction);
                }
            }
        }

        /// <summary>
        /// Called when the state ends
        /// </summary>
        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
        }
    }
}

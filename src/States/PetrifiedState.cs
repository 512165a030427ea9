/*
 * Holds an avatar in a petrified ailment state for one 7000 timer, showing the StoneStatus icon.
 * When the timer completes, the avatar returns to its default state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class PetrifiedState : AilmentState
    {
        private Timer stateTimer = new Timer();
        private float stateLength = 7000;

        #region Properties

        public override string IconName
        {
            get
            {
                return "StoneStatus";
            }
        }

        #endregion

        #region Initialization Methods

        public PetrifiedState(Avatar avatar)
            : base(avatar)
        {
            
        }

        #endregion

        #region Methods

        public override void BeginState()
        {
            // Starts the timer only when it is not already running, so beginning the state again
            // while petrified does not extend it.
            if (!stateTimer.Running)
            {
                stateTimer.Play(stateLength);
            }
        }

        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
        }

        public override void Update(GameTime gameTime)
        {
            stateTimer.Update(gameTime);
            if (stateTimer.Complete)
            {
                EndState();
            }

            base.Update(gameTime);
        }

        #endregion
    }
}

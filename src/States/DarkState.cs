/*
 * Marks an avatar as blinded for one 8000 timer, showing the BlindStatus icon and still allowing
 * movement. When the timer completes, the avatar switches back to its default state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class DarkState : AilmentState
    {
        private Timer stateTimer = new Timer();
        private float stateLength = 8000;

        #region Properties

        public override string IconName
        {
            get
            {
                return "BlindStatus";
            }
        }

        public override void LoadContent()
        {

            base.LoadContent();
        }

        public override bool AllowMovement
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Initialization Methods

        public DarkState(Avatar avatar)
            : base(avatar)
        {
            
        }

        #endregion

        #region Methods

        public override void BeginState()
        {
            // Restarts the timer on every call, so beginning the state again while it is active
            // grants the full 8000 again.
            stateTimer.Play(stateLength);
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

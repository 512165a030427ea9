/*
 * Slows an avatar to half speed for ten seconds while still letting it move. BeginState starts the
 * timer and halves SpeedMultiplier. Update ticks the timer each frame, and once the timer
 * completes, EndState returns the avatar to its default state and restores full speed.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.States
{
    class SlowState : AilmentState
    {
        public override string IconName
        {
            get { return "SlowStatus"; }
        }

        public override bool AllowMovement
        {
            get { return true; }
        }

        private Timer stateTimer = new Timer();
        private float stateLength = 10000f; //in milliseconds

        public SlowState(Avatar avatar) : base(avatar)
        {
        }

        public override void BeginState()
        {
            stateTimer.Play(stateLength);
            avatar.SpeedMultiplier = 0.5f;
        }

        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
            avatar.SpeedMultiplier = 1f;
        }

        public override void Update(GameTime gameTime)
        {
            stateTimer.Update(gameTime);

            // The timer is ticked before this check, so the state ends on the same frame the timer
            // completes, and base.Update still runs that frame.
            if (stateTimer.Complete)
            {
                EndState();
            }
            base.Update(gameTime);
        }
    }
}

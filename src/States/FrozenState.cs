/*
 * Ailment that keeps the avatar frozen for stateLength of timer time, then returns it to the
 * Default state. BeginState starts the timer; Update advances it, calls EndState when it
 * completes, and reports the FrozenStatus icon.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.States
{
    class FrozenState : AilmentState
    {
        public override string IconName
        {
            get { return "FrozenStatus"; }
        }

        private Timer stateTimer = new Timer();
        private float stateLength = 5000f; //in milliseconds


        public FrozenState(Avatar avatar) : base(avatar)
        {
        }

        public override void BeginState()
        {
            stateTimer.Play(stateLength);
        }

        public override void  EndState()
        {
             avatar.ChangeState(AvatarStateType.Default);
        }

         public override void  Update(GameTime gameTime)
        {
             stateTimer.Update(gameTime);

             if (stateTimer.Complete)
             {
                 // The base update still runs in the same frame after EndState.
                 EndState();
             }
 	         base.Update(gameTime);
        }
    }
}

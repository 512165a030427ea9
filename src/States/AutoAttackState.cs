using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class AutoAttackState : AvatarState
    {
        public override bool AllowMovement
        {
            get
            {
                return false;
            }
        }
        protected Timer pauseTimer = new Timer();

        public AutoAttackState(Avatar avatar)
            : base(avatar)
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Random.Next(500) returns 0 to 499, so the first pause lasts 500 to 999.
        /// </summary>
        public override void BeginState()
        {
            pauseTimer.Play(500 + GaltaVikGame.Random.Next(500));
        }

        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
        }

        public override void Update(GameTime gameTime)
        {
            // If the avatar is currently pausing before attacking, count down and then begin attacking when the timer is over
            // Otherwise, update the avatar's attack timer. If it's done attacking then start pausing for the next attack
            if (pauseTimer.Running)
            {
                pauseTimer.Update(gameTime);
                if (pauseTimer.Complete)
                    avatar.StartAttackTimer();
            }
            else
            {
                avatar.UpdateAttackTimer(gameTime);
                // When an attack finishes, a new random pause begins. Attacks and pauses alternate
                // until the state changes.
                if (!avatar.IsAttacking)
                    pauseTimer.Play(500 + GaltaVikGame.Random.Next(500));
            }

            base.Update(gameTime);
        }
    }
}

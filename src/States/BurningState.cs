/*
 * Burns an avatar for a fixed stretch. Every damageBufferTimerLength, a player avatar takes 50
 * damage and flickers for damageTimerLength; after stateLength the state ends. BeginState starts
 * both the damage interval and the overall timer. On ending, the avatar returns to its default
 * state with its speed multiplier reset to 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class BurningState : AilmentState
    {
        public override string IconName
        {
            get
            {
                return "BurningStatus";
            }
        }

        public override bool AllowMovement
        {
            get
            {
                return true;
            }
        }

        private Timer damageBufferTimer = new Timer();
        private float damageBufferTimerLength = 3000;

        private Timer damageTimer = new Timer();
        private float damageTimerLength = 1000;

        private Timer stateTimer = new Timer();
        private float stateLength = 10000;

        #region Initialization Methods

        public BurningState(Avatar avatar)
            :base(avatar)
        {
            
        }

        public override void LoadContent()
        {

            base.LoadContent();
        }

        #endregion

        #region Methods

        public override void BeginState()
        {
            damageBufferTimer.Play(damageBufferTimerLength);
            stateTimer.Play(stateLength);
        }

        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
            avatar.SpeedMultiplier = 1.0f;
        }

        public override void Update(GameTime gameTime)
        {
            damageBufferTimer.Update(gameTime);
            // During the flicker the avatar is hidden on frames without FlickerOn. On the frame
            // the damage timer stops, the avatar is made visible, so the flicker never leaves it
            // hidden.
            if (damageTimer.Running)
            {
                damageTimer.Update(gameTime);
                if (avatar.FieldScreen.GaltaVikGame.FlickerOn || !damageTimer.Running)
                {
                    avatar.Opacity = 1.0f;
                }
                else
                {
                    avatar.Opacity = 0;
                }
            }

            // The interval restarts for any avatar, but only a Player takes damage. With lengths
            // of 3000 and 10000, the interval completes at about 3000, 6000 and 9000, so a player
            // takes three hits of 50.
            if (damageBufferTimer.Complete)
            {
                if (avatar is Player)
                {
                    Player player = (Player)avatar;
                    player.TakeDamage(50, player.Position);
                    damageTimer.Play(damageTimerLength);
                }
                damageBufferTimer.Play(damageBufferTimerLength);
            }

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

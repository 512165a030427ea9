/*
 * Poison ailment that still allows movement. Each time a buffer timer runs out, a player takes 2
 * damage and flickers for the length of a second timer, and the buffer restarts. Update drives
 * both timers, so damage comes only while the state is being updated.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.States
{
    class PoisonedState : AilmentState
    {
        public override string IconName
        {
            get 
            {
                return "PoisonStatus";
            }
        }

        public override bool AllowMovement
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gap between hits; restarted in BeginState and after every hit.
        /// </summary>
        private Timer damageBufferTimer = new Timer();
        private float damageBufferTimerLength = 3000f;

        /// <summary>
        /// Started after each hit and controls how long the avatar flickers.
        /// </summary>
        private Timer damageTimer = new Timer();
        private float damageTimerLength = 1000f;

        int spriteX = 0;


        public PoisonedState(Avatar avatar)
            : base(avatar)
        {

        }


        public override void BeginState()
        {
            damageBufferTimer.Play(damageBufferTimerLength);
        }

        public override void EndState()
        {
            // Leaving the state returns the avatar to its default state and resets the speed
            // multiplier to 1.
            avatar.ChangeState(AvatarStateType.Default);
            avatar.SpeedMultiplier = 1f;
        }


        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            damageBufferTimer.Update(gameTime);

            if (damageTimer.Running)
            {
                damageTimer.Update(gameTime);

                // While the damage timer runs, opacity follows the game's shared flicker flag. On
                // the update where the timer stops, opacity is restored to 1 so the avatar is not
                // left hidden.
                if (avatar.FieldScreen.GaltaVikGame.FlickerOn || !damageTimer.Running)
                {
                    avatar.Opacity = 1f;
                }
                else
                {
                    avatar.Opacity = 0f;
                }
            }

            if (damageBufferTimer.Complete)
            {
                // Only a Player takes damage; other avatars just restart the buffer.
                if (avatar is Player)
                {
                    Player player = (Player)avatar;
                    // 2 damage from the player's own position, with the remaining arguments set to
                    // 0 or false.
                    player.TakeDamage(2, player.Position, 0f, false, 0);                    
                        
                    damageTimer.Play(damageTimerLength);                    
                }

                // Restarted for any avatar, so hits repeat at a steady interval for as long as the
                // state is updated.
                damageBufferTimer.Play(damageBufferTimerLength);
                
            }

            base.Update(gameTime);
        }
    }
}

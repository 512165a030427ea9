/*
 * A poison ailment that lets the avatar keep moving and, every 3000 ms, deals 15 damage to a
 * Player and makes it flicker for 1000 ms. damageBufferTimer paces the damage and restarts each
 * time it completes, while damageTimer only times the flicker.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik.States
{
    class Poisoned2State : AilmentState
    {
        private Timer damageBufferTimer = new Timer();
        private float damageBufferTimerLength = 3000f;
        private Timer damageTimer = new Timer();
        private float damageTimerLength = 1000f;

        private int spriteX;


        public override string IconName
        {
            get { return "Poison2Status"; }
        }

        public override bool AllowMovement
        {
            get { return true; }
        }


        public Poisoned2State(Avatar avatar)
            : base(avatar)
        {
        }

        public override void LoadContent()
        {

            base.LoadContent();
        }

        public override void BeginState()
        {
            // The first damage tick comes one full interval after the state begins.
            this.damageBufferTimer.Play(this.damageBufferTimerLength);
        }

        public override void EndState()
        {
            // Ending the state hands the avatar back to its Default state.
            this.avatar.ChangeState(AvatarStateType.Default);

            //reset player speed
            this.avatar.SpeedMultiplier = 1f;
        }

        public override void Update(GameTime gameTime)
        {
            this.damageBufferTimer.Update(gameTime);

            if (this.damageTimer.Running)
            {
                this.damageTimer.Update(gameTime);
                // While the flicker runs, the avatar is hidden on frames when FlickerOn is false;
                // once damageTimer stops, opacity is set back to 1 so the avatar is not left
                // invisible.
                if (this.avatar.FieldScreen.GaltaVikGame.FlickerOn || !this.damageTimer.Running)
                {
                    this.avatar.Opacity = 1f;
                }
                else
                {
                    this.avatar.Opacity = 0f;
                }
            }

            if (this.damageBufferTimer.Complete)
            {
                // Only Player avatars take damage; for any other avatar the interval still
                // restarts but nothing else happens.
                if (this.avatar is Player)
                {
                    Player player = ((Player)this.avatar);
                    player.TakeDamage(15, player.Position, 0f, false, 0);
                    this.damageTimer.Play(this.damageTimerLength);
                }

                this.damageBufferTimer.Play(this.damageBufferTimerLength);
            }

            base.Update(gameTime);
        }
    }
}

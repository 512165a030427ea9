/*
 * An enemy special attack that makes one enemy invincible for a fixed time while its opacity
 * pulses. StartAttack stores the enemy and its current opacity, starts the timer and marks the
 * attack running. Each Update then moves opacity down to 0 and back up to 1, until the timer
 * completes. At that point invincibility is cleared and the saved opacity is put back.
 */
namespace GaltaVik
{
    public class GhostInvincibility : EnemySpecialAttack
    {
        private Enemy enemy;
        Timer timer = new Timer();
        float length = 7000;

        protected bool running;
        public override bool Running
        { get { return running; } }

        protected float startOpacity;
        protected bool addOpacity;
        /// <summary>
        /// Opacity change per Update. One fade from 1 to 0, or from 0 to 1, takes 1 / 0.02 = 50
        /// updates.
        /// </summary>
        protected float stepAmt = 0.02f;

        public GhostInvincibility(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override object Clone()
        {
            GhostInvincibility gI = (GhostInvincibility)base.Clone();

            // Gives the copy its own timer so that clones don't share one countdown.
            gI.timer = new Timer();

            return gI;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (!running) return;

            timer.Update(gameTime);

            if (addOpacity)
            {
                enemy.Opacity += stepAmt;
                if (enemy.Opacity >= 1)
                {
                    enemy.Opacity = 1;
                    addOpacity = false;
                }
            }
            else
            {
                enemy.Opacity -= stepAmt;
                if (enemy.Opacity <= 0)
                {
                    enemy.Opacity = 0;
                    addOpacity = true;
                }
            }

            if (timer.Complete)
            {
                running = false;
                enemy.Invincible = false;
                enemy.Opacity = startOpacity;
            }
        }

        public override void StartAttack(Enemy enemy)
        {
            this.enemy = enemy;

            enemy.Invincible = true;
            addOpacity = false;
            startOpacity = enemy.Opacity;
            timer.Play(length);
            running = true;

            if (enemy.InView)
                GaltaVikGame.PlaySFX("Ghost");
        }
    }
}

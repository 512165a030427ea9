/*
 * A special attack that holds a breath projectile in front of an enemy for twice the projectile's
 * animation length. StartAttack records the enemy, sets the duration, offsets the projectile by
 * the facing offset and starts the timer. Update then keeps the projectile attached to the enemy
 * each frame. It makes the projectile flicker in the last third and disables it when the timer
 * completes. Once the timer is no longer running, the enemy reference is dropped.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik
{
    public class EnemyBreath : EnemySpecialAttack
    {
        private Timer breathTimer = new Timer();
        private float breathLength = 1000; //breath attack length (in ms)

        private Enemy enemy;

        public EnemyBreath(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override object Clone()
        {
            EnemyBreath clone = (EnemyBreath)base.Clone();
            // A fresh timer for the clone, so its breath duration is tracked apart from the
            // original's.
            clone.breathTimer = new Timer();
            return clone;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!Enabled) 
            {
                return; 
            }

            if (breathTimer.Running)
            {
                // Recomputed from the enemy every frame, so the breath follows the enemy as it
                // moves or turns.
                projectile.Position = enemy.Position + GetBreathOffset();
                breathTimer.Update(gameTime);
                if (breathTimer.Complete)
                {
                    projectile.Enabled = false;
                }
                else if (projectile != null && breathTimer.CounterPercent > 0.66f)
                {
                    projectile.Flicker = true;
                }
            }
            else
            {
                if (enemy != null)
                {
                    enemy = null;
                }
            }
            
        }

        private Vector2 GetBreathOffset()
        {
            if (enemy.Direction == AvatarDirection.Up)
            {
                return upDirectionOffset;                
            }
            else if (enemy.Direction == AvatarDirection.Down)
            {
                return downDirectionOffset;
            }
            else if (enemy.Direction == AvatarDirection.Right)
            {
                return rightDirectionOffset;
            }
            else if (enemy.Direction == AvatarDirection.Left)
            {
                return leftDirectionOffset;
            }
            // A facing other than the four handled gets no offset.
            return Vector2.Zero;
        }

        public override void StartAttack(Enemy enemy)
        {
            Enabled = true;
            base.StartAttack(enemy);

            this.enemy = enemy;
            // For example, a 300 ms projectile animation gives a 600 ms breath.
            breathLength = projectile.AnimLength *2 ;
            projectile.Flicker = false;
            projectile.Position += GetBreathOffset();
                                    
            breathTimer.Play(breathLength);
         }
    }
}

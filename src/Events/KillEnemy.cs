/*
 * Plays a one-second death flicker on an enemy and then disables it. BeginEvent puts the enemy
 * back in its default state and ends its attack timer. Update then toggles its opacity with the
 * game-wide flicker flag until deathTimer completes.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class KillEnemy : Event
    {
        protected int enemyID;
        private Enemy enemy;

        #region Abstract Implementation
        public override bool Asynchronous
        {
            get { return true; }
        }
        #endregion
        #region VarsConst

        Timer deathTimer = new Timer();
        #endregion

        #region Constructors
        public KillEnemy(FieldScreen fieldScreen) : base(fieldScreen) { }
        #endregion

        public override void BeginEvent()
        {
            enemy = fieldScreen.GetEnemyByEnemyID(enemyID);
            enemy.ChangeState(AvatarStateType.Default);
            enemy.EndAttackTimer();
            deathTimer.Play(1000);
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if (deathTimer.Running)
            {
                deathTimer.Update(gameTime);
                if (fieldScreen.GaltaVikGame.FlickerOn)
                {
                    enemy.Opacity = 1f;
                }
                else
                {
                    enemy.Opacity = 0f;
                }

                // Opacity is forced back to 1 before disabling, so a flicker-off frame does not
                // leave the enemy at 0. The return skips base.Update once EndEvent has run.
                if (deathTimer.Complete)
                {
                    enemy.Opacity = 1f;
                    enemy.Enabled = false;
                    EndEvent();
                    return;
                }
            }
            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            base.EndEvent();
        }

        public override void LoadXML(XElement node)
        {
            // EnemyID is required; a missing attribute throws.
            enemyID = int.Parse(node.Attribute("EnemyID").Value);
        }
    }
}

/*
 * Puts the enemy with the XML EnemyID into its auto-attack state. Each frame it drives that
 * state's update and sprite-sheet movement until the enemy leaves the state, which ends the event.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class EnemyAutoAttack : Event
    {
        protected int enemyID;
        protected Enemy enemy;

        #region Abstract Implementation
        public override bool Asynchronous
        {
            get { return true; }
        }
        #endregion

        public EnemyAutoAttack(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }
        public override void BeginEvent()
        {
            enemy = fieldScreen.GetEnemyByEnemyID(enemyID);
            enemy.ChangeState(AvatarStateType.AutoAttack);
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            // The enemy switching out of AutoAttack is what ends the event; EndEvent then drops
            // the cached enemy reference.
            if (enemy.CurrentStateType == AvatarStateType.AutoAttack)
            {
                enemy.CurrentState.Update(gameTime);
                enemy.UpdateSpriteSheetPosition(gameTime);
            }
            else
            {
                EndEvent();
            }

            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            enemy = null;
            base.EndEvent();
        }

        public override void LoadXML(XElement node)
        {
            // EnemyID is required; a missing attribute throws.
            enemyID = int.Parse(node.Attribute("EnemyID").Value);
        }
    }
}

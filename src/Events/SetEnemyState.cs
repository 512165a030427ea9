/*
 * Event that forces an enemy, looked up by EnemyID, into a named avatar state, stops its attack
 * timer and resets its animation. On its first update it refreshes the sprite frame and ends.
 */
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using System;

namespace GaltaVik.Events
{
    class SetEnemyState : Event
    {
        protected int enemyID;
        protected AvatarStateType stateType;

        Enemy enemy;
        public override bool Asynchronous
        {
            get { return true; }
        }

        public SetEnemyState(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            enemy = fieldScreen.GetEnemyByEnemyID(enemyID);
            enemy.ChangeState(stateType);
            enemy.EndAttackTimer();
            enemy.ResetAnimationTimer();
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            enemy.UpdateSpriteSheetPosition(gameTime);
            EndEvent();

            base.Update(gameTime);
        }

        public override void EndEvent()
        {
            base.EndEvent();
        }

        public override void LoadXML(XElement node)
        {
            enemyID = int.Parse(node.Attribute("EnemyID").Value);
            // The state name is matched case-insensitively. Unlike the other events here, this
            // override does not call base.LoadXML.
            stateType = (AvatarStateType)Enum.Parse(typeof(AvatarStateType), node.Attribute("StateType").Value, true);
        }
    }
}

/*
 * A boss made of a parent enemy and five child enemies that it creates in LoadContent. It
 * registers each child with the field screen as a spawn point that does not respawn, and places
 * the children in a fixed formation to its left, all facing right. The parent's MoveEnabled is
 * passed on to every child. Each Update checks whether the parent and all five children are dead,
 * and once they are it queues game event 13 and disables itself. LoadContent must run before
 * MoveEnabled is set or Update runs, since both read every entry of the children array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System.Xml.Linq;

using GaltaVik.Events;

namespace GaltaVik.Bosses
{
    class VolcanoGuardGroup : Enemy
    {
        /// <summary>
        /// Setting this also sets MoveEnabled on each child's enemy, so the whole group freezes or
        /// moves together.
        /// </summary>
        public override bool MoveEnabled
        {
            get
            {
                return base.MoveEnabled;
            }
            set
            {
                base.MoveEnabled = value;
                for (int index = 0; index < children.Length; index++)
                {
                    children[index].Enemy.MoveEnabled = value;
                }
            }
        }

        public override bool IsBoss
        {
            get { return true; }
        }

        /// <summary>
        /// The getter always returns true no matter what was set, though the setter still stores
        /// the value in the base.
        /// </summary>
        public override bool KeepInCameraView
        {
            get
            {
                return true;
            }
            set
            {
                base.KeepInCameraView = value;
            }
        }

        // Children.
        EnemySpawnPoint[] children = new EnemySpawnPoint[5];

        public VolcanoGuardGroup(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[87])
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            for (int i = 0; i < children.Length; i++)
            {
                Enemy enemy;

                // Children 0 and 1 use enemy type 88, children 2 and 3 use type 89, and child 4
                // uses type 90.
                if (i >= 4)
                    enemy = new Enemy(fieldScreen, GaltaVikGame.EnemyTypes[90]);
                else if (i >= 2)
                    enemy = new Enemy(fieldScreen, GaltaVikGame.EnemyTypes[89]);
                else
                    enemy = new Enemy(fieldScreen, GaltaVikGame.EnemyTypes[88]);

                enemy.KeepInCameraView = true;
                enemy.Initialize();
                enemy.LoadContent();
                enemy.Respawn();

                // Offsets come from the parent's position at this moment, so Position must be set
                // before LoadContent. For a parent at (400, 200) the children land at (368, 168),
                // (368, 232), (352, 136), (352, 264) and (320, 200).
                Vector2 position = this.Position;
                if (i == 0)
                {
                    position.X -= 32.0f;
                    position.Y -= 32.0f;
                }
                if (i == 1)
                {
                    position.X -= 32.0f;
                    position.Y += 32.0f;
                }
                else if (i == 2)
                {
                    position.X -= 48.0f;
                    position.Y -= 64.0f;
                }
                else if (i == 3)
                {
                    position.X -= 48.0f;
                    position.Y += 64.0f;
                }
                else if (i == 4)
                {
                    position.X -= 80.0f;
                }

                enemy.Position = position;
                enemy.Respawn();
                enemy.Enabled = true;

                EnemySpawnPoint enemySpawnPoint = new EnemySpawnPoint();
                enemySpawnPoint.Enemy = enemy;
                // AutoRespawn is off so a killed guard stays dead, which lets the all-dead check
                // in Update eventually pass.
                enemySpawnPoint.AutoRespawn = false;

                children[i] = enemySpawnPoint;

                // Add to the level.
                fieldScreen.AddEnemySpawnPoint(enemySpawnPoint);

                enemy.Direction = AvatarDirection.Right;
                enemy.UpdateSpriteSheetPosition(null);
            }

            base.LoadContent();
            Direction = AvatarDirection.Right;
            UpdateSpriteSheetPosition(null);
        }

        public override void Update(GameTime gameTime)
        {
            // This starts true only if the parent itself is dead, and any living child then clears
            // it.
            bool childrenAreDead = (currentStateType == AvatarStateType.Dead);

            // Check to see it any child is alive.
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                    childrenAreDead = false;
            }

            // If all the children are dead and the parent is dead, we want
            // to move onto the next boss.

            if (childrenAreDead)
            {
                fieldScreen.GaltaVikGame.QueueEvent(13);
                Enabled = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This override is empty and does not call the base OnDeath, so the parent's own death
        /// triggers nothing here. The group's end is handled in Update instead.
        /// </summary>
        protected override void OnDeath()
        {

        }

    }
}

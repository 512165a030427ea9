/*
 * A boss made of three enemies, created at fixed positions when content loads and each registered
 * with the field screen through a spawn point that does not auto-respawn. Every update checks the
 * group and all three children; once all are dead, it queues game event 13 and disables itself.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Bosses
{
    class GuardGroup : Enemy
    {
        /// <summary>
        /// LoadContent fills every slot and Update reads each slot's enemy, so Update must not run
        /// before LoadContent.
        /// </summary>
        private EnemySpawnPoint[] children = new EnemySpawnPoint[3];
        public override bool IsBoss { get { return true; } }
        public override bool KeepInCameraView { get { return true; } set { base.KeepInCameraView = value; } }

        public GuardGroup(FieldScreen fieldScreen) : base(fieldScreen, GaltaVikGame.EnemyTypes[59])
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            Point layout = new Point(14, 3);

            // Children are placed from (1472, 1584): the second 14 × 16 = 224 pixels right at
            // (1696, 1584), the third 3 × 16 = 48 pixels lower at (1472, 1632).
            for (int i = 0; i < children.Length; i++)
            {
                Enemy child = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[12]);
                child.KeepInCameraView = true;
                child.Initialize();
                child.LoadContent();
                child.Respawn();
                Vector2 pos = new Vector2(1472, 1584);
                if (i == 1)
                    pos.X += layout.X * 16;
                else if (i == 2)
                    pos.Y += layout.Y * 16;
                child.Position = pos;
                child.Respawn();
                child.Enabled = true;

                EnemySpawnPoint childSpawnPoint = new EnemySpawnPoint();
                childSpawnPoint.Enemy =  child;
                childSpawnPoint.AutoRespawn = false;

                children[i] = childSpawnPoint;
                FieldScreen.AddEnemySpawnPoint(childSpawnPoint);
            }

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Starts from the group's own state, so the event fires only when the group itself and
            // all three children are dead.
            bool allDead = currentStateType == AvatarStateType.Dead;
            for (int i = 0; i < children.Length; i++)
            {
                if (children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                    allDead = false;
            }

            if (allDead)
            {
                FieldScreen.GaltaVikGame.QueueEvent(13);
                Enabled = false;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Overridden empty, so the group's own death adds nothing here; completion is handled in
        /// Update.
        /// </summary>
        protected override void OnDeath()
        {
        }
    }
}

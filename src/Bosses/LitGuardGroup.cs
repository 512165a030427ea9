/*
 * Runs a boss encounter made of this enemy plus five escort enemies, which it creates, places and
 * registers with the field screen as separate spawn points when content loads. The group's
 * MoveEnabled setting is pushed to every escort. Each frame, Update checks whether the group and
 * all five escorts are dead, and only then queues game event 13 and disables itself. The escorts
 * are placed relative to this.position, so the group must be positioned before LoadContent runs.
 */
using Microsoft.Xna.Framework;

namespace GaltaVik.Bosses
{
    class LitGuardGroup : Enemy
    {
        /// <summary>
        /// Setting this also sets MoveEnabled on all five escorts, so the whole group freezes or
        /// moves together; it relies on LoadContent having filled children first.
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

                for (int i = 0; i < this.children.Length; i++)
                {
                    this.children[i].Enemy.MoveEnabled = value;
                }
            }
        }

        public override bool IsBoss
        {
            get { return true; }
        }

        public override bool KeepInCameraView
        {
            // Always reports true; a value set here is still stored on the base but is never read
            // back through this property.
            get
            {
                return true;
            }
            set
            {
                base.KeepInCameraView = value;
            }
        }

        /// <summary>
        /// Spawn points for the five escorts, filled by LoadContent and read by MoveEnabled and
        /// Update.
        /// </summary>
        private EnemySpawnPoint[] children = new EnemySpawnPoint[5];


        public LitGuardGroup(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[91])
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            for (int i = 0; i < this.children.Length; i++)
            {
                Enemy enemy;
                // Indices 3 and 4 use enemy type 94, index 2 uses type 93, and indices 0 and 1 use
                // type 92.
                if (i >= 3)
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[94]);
                }
                else if (i >= 2)
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[93]);
                }
                else
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[92]);
                }
                enemy.KeepInCameraView = true;
                enemy.Initialize();
                enemy.LoadContent();
                enemy.Respawn();
                enemy.Direction = AvatarDirection.Down;
                
                // Offsets from the group position: 0 at (-48,-16), 1 at (+48,-16), 2 at (0,-32), 3
                // at (-96,+64) facing Right, and 4 at (+96,+96) facing Left; escorts 0 to 2 keep
                // facing Down.
                Vector2 pos = this.position;
                if (i == 0)
                {
                    pos.X -= 48f;
                    pos.Y -= 16f;
                }
                if (i == 1)
                {
                    pos.X += 48f;
                    pos.Y -= 16f;
                }
                else if (i == 2)
                {
                    pos.Y -= 32f;
                }
                else if (i == 3)
                {
                    pos.X -= 96f;
                    pos.Y += 64f;
                    enemy.Direction = AvatarDirection.Right;
                }
                else if (i == 4)
                {
                    pos.X += 96f;
                    pos.Y += 96f;
                    enemy.Direction = AvatarDirection.Left;
                }
                enemy.Position = pos;
                enemy.Respawn();
                enemy.Enabled = true;
                EnemySpawnPoint spawn = new EnemySpawnPoint();
                spawn.Enemy = enemy;
                spawn.AutoRespawn = false;
                this.children[i] = spawn;
                this.FieldScreen.AddEnemySpawnPoint(spawn);
            }

            this.Direction = AvatarDirection.Down;

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // The fight counts as complete only when the group itself and every escort are in the
            // Dead state; one living escort keeps it going.
            bool complete = this.currentStateType == AvatarStateType.Dead;
            for (int i = 0; i < this.children.Length; i++)
            {
                if (this.children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                {
                    complete = false;
                }
            }
            if (complete)
            {
                this.FieldScreen.GaltaVikGame.QueueEvent(13);
                this.Enabled = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Overridden with an empty body, so nothing happens at the moment of death; completion is
        /// handled in Update once the escorts are also dead.
        /// </summary>
        protected override void OnDeath()
        {
        }
    }
}

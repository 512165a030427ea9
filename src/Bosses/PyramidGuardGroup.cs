/*
 * Boss made of four child enemies set out in a two-by-two grid, each registered with the field
 * screen as a spawn point that does not respawn. LoadContent builds the children, and MoveEnabled
 * and Update both loop over them, so LoadContent has to run first. Setting MoveEnabled passes the
 * value on to every child. Once the group and all its children are dead, each update queues event
 * 13 and disables the group.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Bosses
{
    class PyramidGuardGroup : Enemy
    {

        EnemySpawnPoint[] children = new EnemySpawnPoint[4];

        public override bool MoveEnabled
        {
            get
            {
                return base.MoveEnabled;
            }
            set
            {
                base.MoveEnabled = value;

                for (int i = 0; i < children.Length; i++)
                    children[i].Enemy.MoveEnabled = value;

            }
        }

        public override bool IsBoss
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The getter returns true whatever value the setter has stored in the base.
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

        public PyramidGuardGroup(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[78])
        {
        }

        public override void Initialize()
        {
            
            base.Initialize();
        }

        public override void LoadContent()
        {

            // Spacing is kept in 16-pixel units, six across and four down, and is multiplied back
            // to 96 and 64 pixels below.
            Point spacing = new Point(96 / 16, 64 / 16);

            for (int i = 0; i < children.Length; i++)
            {

                Enemy enemy = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[79]);

                enemy.KeepInCameraView = true;
                enemy.Initialize();
                enemy.LoadContent();
                enemy.Respawn();

                // Children sit at the base point or are shifted 96 right, 64 down, or both; for
                // example, i = 3 gives (1696, 1376).
                Vector2 newPos = new Vector2(1600, 1312);

                if (i == 1) newPos.X += spacing.X * 16;
                else if (i == 2) newPos.Y += spacing.Y * 16;
                else if (i == 3)
                {
                    newPos.Y += spacing.Y * 16;
                    newPos.X += spacing.X * 16;
                }

                enemy.Position = newPos;

                enemy.Respawn();

                enemy.Enabled = true;

                EnemySpawnPoint esp = new EnemySpawnPoint();
                esp.Enemy = enemy;
                // AutoRespawn is false, so a child that dies stays dead, and that is what lets the
                // group's death check below pass.
                esp.AutoRespawn = false;
                children[i] = esp;

                FieldScreen.AddEnemySpawnPoint(esp);
                

            }
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {



            // The group counts as dead only if it is Dead itself and no child is in any other
            // state.
            bool dead = currentStateType == AvatarStateType.Dead;

            for (int i = 0; i < children.Length; i++)
                if (children[i].Enemy.CurrentStateType != AvatarStateType.Dead)
                    dead = false;

            if (dead)
            {
                FieldScreen.GaltaVikGame.QueueEvent(13);

                this.Enabled = false;
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// This override is empty and does not call the base OnDeath.
        /// </summary>
        protected override void OnDeath()
        {

        }

    }
}

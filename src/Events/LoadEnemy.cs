/*
 * Spawns one enemy of an XML-chosen type at a tile position, facing a given way, through a spawn
 * point that does not respawn it. LoadXML must run before BeginEvent, and BeginEvent must run
 * before Update, because Update reads the spawn point that BeginEvent creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    class LoadEnemy : Event
    {
        public override bool Asynchronous
        {
            get { return true; }
        }

        protected Vector2 position;
        protected int enemyID;
        protected int instanceID;
        protected AvatarDirection direction;
        private EnemySpawnPoint spawnPoint;

        public LoadEnemy(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {
            spawnPoint = new EnemySpawnPoint();
            Enemy enemy = new Enemy(fieldScreen, GaltaVikGame.EnemyTypes[enemyID]);

            enemy.Initialize();
            enemy.LoadContent();
            enemy.Respawn();

            enemy.Enabled = true;
            // Tile coordinates are scaled by TileWidth on both axes. For example, (3,5) with
            // 32-pixel tiles becomes (96,160).
            enemy.Position = position * fieldScreen.Map.TileWidth;
            enemy.Direction = direction;
            enemy.ID = instanceID;

            spawnPoint.Position = position * fieldScreen.Map.TileWidth;
            spawnPoint.Enemy = enemy;
            spawnPoint.AutoRespawn = false;

            fieldScreen.AddEnemySpawnPoint(spawnPoint);

            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            // All four attributes are required, and EnemyID must index an entry of
            // GaltaVikGame.EnemyTypes.
            enemyID = int.Parse(node.Attribute("EnemyID").Value);
            instanceID = int.Parse(node.Attribute("InstanceID").Value);
            position = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
            direction = (AvatarDirection)Enum.Parse(typeof(AvatarDirection), node.Attribute("Direction").Value, true);
            base.LoadXML(node);
        }

        public override void Update(GameTime gameTime)
        {
            // Advances the enemy's sprite frame once, then the event ends in the same call.
            spawnPoint.Enemy.UpdateSpriteSheetPosition(gameTime);

            EndEvent();
            base.Update(gameTime);
        }
    }
}

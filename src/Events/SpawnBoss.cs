/*
 * Spawns a boss described by event XML. LoadXML reads a tile position, a boss type number and an
 * optional instance ID, and BeginEvent turns these into a ready boss. It scales the tile position
 * to pixels, builds and sets up the numbered boss class, and wraps it in a spawn point that it
 * passes to the field screen. The event ends itself on its first Update.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using GaltaVik.Effects;
using GaltaVik.Bosses;

namespace GaltaVik.Events
{
    /// <summary>
    /// Spawns a boss at the given tile position.
    /// </summary>
    class SpawnBoss : Event
    {
        /// <summary>
        /// Holds the spawned boss; it is filled in and handed to the field screen each time
        /// BeginEvent runs.
        /// </summary>
        EnemySpawnPoint spawnPoint = new EnemySpawnPoint();
        protected Vector2 position;
        protected int bossID;
        int instanceID;

        public SpawnBoss(FieldScreen fieldScreen)
            : base(fieldScreen)
        {

        }

        public override void BeginEvent()
        {
            Enemy enemy = null;
            // Position is in tiles, and scaling by tile size gives pixels: tile (3, 5) on a 16 by
            // 16 map becomes (48, 80).
            Vector2 objectPosition = position;
            objectPosition.X = objectPosition.X * fieldScreen.Map.TileWidth;
            objectPosition.Y = objectPosition.Y * fieldScreen.Map.TileHeight;

            // Each boss number from 1 to 20 selects one boss class.
            if (bossID == 1) enemy = new GiantBat(fieldScreen);
            else if (bossID == 2) enemy = new GeneralBoosh1(fieldScreen);
            else if (bossID == 3) enemy = new GuardGroup(fieldScreen);
            else if (bossID == 4) enemy = new Medusa(fieldScreen);
            else if (bossID == 5) enemy = new FrostGiant(fieldScreen);
            else if (bossID == 6) enemy = new Salamander(fieldScreen);
            else if (bossID == 7) enemy = new Elric(fieldScreen);
            else if (bossID == 8) enemy = new Mechanoid(fieldScreen);
            else if (bossID == 9) enemy = new Kraken(fieldScreen);
            else if (bossID == 10) enemy = new KingJerric(fieldScreen);
            else if (bossID == 11) enemy = new GrandDemon(fieldScreen);
            else if (bossID == 12) enemy = new PyramidGuardGroup(fieldScreen);
            else if (bossID == 13) enemy = new IceCaveGuardGroup(fieldScreen);
            else if (bossID == 14) enemy = new WaterCaveGuardGroup(fieldScreen);
            else if (bossID == 15) enemy = new VolcanoGuardGroup(fieldScreen);
            else if (bossID == 16) enemy = new LitGuardGroup(fieldScreen);
            else if (bossID == 17) enemy = new TarkanAmush(fieldScreen);
            else if (bossID == 18) enemy = new SupremeBeing1(fieldScreen);
            else if (bossID == 19) enemy = new SupremeBeing2(fieldScreen);
            else if (bossID == 20) enemy = new SupremeBeing3(fieldScreen);

            enemy.ID = instanceID;
            enemy.Position = objectPosition;
            // Setup runs in this order: Initialize, LoadContent, then Respawn, and only after that
            // is the boss enabled.
            enemy.Initialize();
            enemy.LoadContent();
            enemy.Respawn();
            enemy.Enabled = true;
            spawnPoint.Enemy = enemy;
            spawnPoint.Position = objectPosition;
            spawnPoint.AutoRespawn = false;

            fieldScreen.AddEnemySpawnPoint(spawnPoint);

            base.BeginEvent();
        }

        public override void LoadXML(XElement node)
        {
            position = GaltaVikGame.Vector2FromString(node.Attribute("Position").Value);
            bossID = int.Parse(node.Attribute("BossID").Value);
            // ID is optional; when it is absent, instanceID keeps its default of 0.
            if (node.Attribute("ID") != null)
                instanceID = int.Parse(node.Attribute("ID").Value);

            base.LoadXML(node);
        }

        public override void Update(GameTime gameTime)
        {
            EndEvent();
            base.Update(gameTime);
        }
    }
}

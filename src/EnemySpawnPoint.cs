using Microsoft.Xna.Framework;

namespace GaltaVik
{
    /// <summary>
    /// Represents a monster spawn point.
    /// Monsters are respawning at the designated locations
    /// </summary>
    public class EnemySpawnPoint
    {
        #region Variable Declarations

        //whether or not the spawn point is automatically respawning 
        protected bool autoRespawn = true;

        private Timer respawnDelayTimer = new Timer();

        #endregion

        #region Properties

        /// <summary>
        /// The spawn point's position
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The enemy at the spawn point
        /// </summary>
        public Enemy Enemy { get; set; }

        /// <summary>
        /// whether or not the enemy should be inverted when respawning
        /// </summary>
        public bool InvertDirection { get; set; }

        /// <summary>
        /// whether or not the spawn point is automatically respawning 
        /// </summary>
        public bool AutoRespawn
        {
            get { return autoRespawn; }
            set { autoRespawn = value; }
        }

        #endregion


        public void StartRespawnTimer()
        {
            this.respawnDelayTimer.Play(respawnDelay);
        }

        /// <summary>
        /// Delay handed to the timer by StartRespawnTimer, in whatever units the timer counts.
        /// </summary>
        private float respawnDelay = 5000;

        /// <summary>
        /// Updates the spawn point.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //set the enemy's position..
            if (Enemy.CurrentStateType == AvatarStateType.Dead && autoRespawn) 
            {
                // Keeps a dead enemy pinned to this spawn point every frame, so it reappears here
                // when respawned.
                Enemy.Position = this.Position;

                // The timer is only advanced once StartRespawnTimer has been called.
                if (respawnDelayTimer.Running)
                {
                    respawnDelayTimer.Update(gameTime);
                }

                //respawn the enemy
                if (!Enemy.InActiveArea && respawnDelayTimer.Complete)
                {
                    // Needs both the finished delay and the enemy outside the active area; checked
                    // again each frame until both hold.
                    Enemy.Respawn();
                }
            }
        }
    }
}

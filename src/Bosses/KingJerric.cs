/*
 * A boss enemy that patrols four fixed waypoints, fires timed volleys of three downward wave
 * projectiles, swings at the player when close, casts a holy spell at the player or heals itself,
 * and keeps bringing back up to three guard enemies. LoadContent builds the wave projectiles and
 * the guards' spawn points, and Update then drives every behaviour from a set of timers. A volley
 * is a two-timer cycle: the delay timer fires wave 0, the wave timer fires waves 1 and 2, and then
 * the delay timer restarts. Starting a melee swing stops both volley timers, and finishing the
 * swing restarts the delay. While attacking or casting, the boss stops moving.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Items;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
    class KingJerric : Enemy
    {
        #region Fields

        /// <summary>
        /// Counts down the pause before each volley. It is started in the constructor, so the first
        /// volley comes waveAttackFrequency ms after the timer first advances.
        /// </summary>
        private Timer waveAttackDelayTimer = new Timer();
        /// <summary>
        /// Index into projectiles of the next wave to fire within the current volley (1 or 2 while
        /// the wave timer runs).
        /// </summary>
        private int currentWave;
        private Timer waveAttackTimer = new Timer();
        /// <summary>
        /// Milliseconds between the waves of one volley.
        /// </summary>
        private float waveFrequency = 200f;
        private float waveAttackFrequency = 2000f; // waiting until next set of waves.
        /// <summary>
        /// Milliseconds between attempts to bring back a guard.
        /// </summary>
        private float spawnChildRate = 6000f;
        private int nextWaypoint;
        /// <summary>
        /// Added once per Update call, with no scaling by elapsed time. Because position is rounded
        /// every frame, 64 + 2/3 rounds to 65, so the boss actually moves one pixel per update.
        /// </summary>
        private float moveSpeed = 2f / 3;

        private Timer spawnChildTimer = new Timer();

        /// <summary>
        /// The three guards reuse these spawn points for the whole fight. No new enemies are
        /// created after LoadContent.
        /// </summary>
        private EnemySpawnPoint[] children = new EnemySpawnPoint[3];

        private GaltaVik.Spells.HolySpell1 holySpell1; // Holy Flame
        private GaltaVik.Spells.SelfSpell healSpell;

        /// <summary>
        /// Given in tiles and multiplied by 16 in Update to get pixels. Visited in order 0,1,2,3
        /// and then back to 0. Y is aligned before X, so going from (64,34) to (78,38) means moving
        /// down to row 38 first and then right.
        /// </summary>
        private Vector2[] waypoints = new Vector2[]{
                                                   new Vector2(64, 38),
                                                    new Vector2(64, 34),
                                                    new Vector2(78, 38),
                                                    new Vector2(78, 34)
                                                };

        #endregion

        #region Properties
        public override bool IsBoss { get { return true; } }
        #endregion Properties

        #region Constructors

        public KingJerric(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[73])
        {
            // One-second cast wind-up and half-second melee swing, which the animation code later
            // splits into thirds.
            this.castingTimerLength = 1000f;
            this.attackTimerLength = 500f;
            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;
            waveAttackDelayTimer.Play(waveAttackFrequency);
            // castSpellFrequency comes from the base class.
            castSpellTimer.Play(castSpellFrequency);

            holySpell1 = (GaltaVik.Spells.HolySpell1)GaltaVikGame.SpellList[1206].CreateInstance();
            healSpell = (GaltaVik.Spells.SelfSpell)GaltaVikGame.SpellList[602].CreateInstance();

        }

        #endregion Constructors

        #region  Abstract Methods
        public override void LoadContent()
        {
            base.LoadContent();
            Texture2D texture = this.FieldScreen.Content.Load<Texture2D>("EnemySprites//KingAxe");
            // Sprite sheet for the axe drawn during melee. Its frame column is chosen from the
            // attack progress at the end of Update.
            weaponSpriteSheet = new SpriteSheet(texture, 72 * 2, 48 * 4);
            Texture2D waveSprite = this.FieldScreen.Content.Load<Texture2D>("SpellSprites//KingAxeWave");
            // Three wave projectiles are created here. Update addresses them as projectiles[0] to
            // [2], which relies on them being the first entries in the list.
            for (var i = 0; i < 3; i++)
            {
                Projectile projectile = new Projectile(this.FieldScreen);
                projectile.SpriteSheet = new SpriteSheet(waveSprite, 48, 16);
                projectile.SpriteSheetX = 0;
                projectile.SpriteSheetY = 0;
                projectile.RotationEffect = SpriteEffects.None;
                projectile.AnimFrames = 3;
                projectile.AnimLength = 300;
                // Each wave deals 150 physical damage with no element and a zero vector.
                projectile.Attack = new Attack(150, Vector2.Zero, Element.None, DamageType.Phyicical);
                this.projectiles.Add(projectile);
            }

            // Adding the spell's projectile to the shared list lets UpdateProjectiles advance it
            // along with the waves.
            this.projectiles.Add(this.holySpell1.Projectile);

            // KingJerric now spawns his own enemies to protect him. :O
            for (var i = 0; i < children.Length; i++)
            {
                Enemy enemy;
                // Guard i uses enemy type 102 + i.
                if (i == 0)
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[102]);
                }
                else if (i == 1)
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[103]);
                }
                else
                {
                    enemy = new Enemy(this.FieldScreen, GaltaVikGame.EnemyTypes[104]);
                }
                enemy.Initialize();
                enemy.LoadContent();
                EnemySpawnPoint spawnPoint = new EnemySpawnPoint();
                spawnPoint.Enemy = enemy;
                // With auto-respawn off, a dead guard returns only through SpawnChild.
                spawnPoint.AutoRespawn = false;
                children[i] = spawnPoint;
                // Registering with the field screen puts the guards in the world. SpawnChild only
                // repositions and re-enables them.
                this.FieldScreen.AddEnemySpawnPoint(spawnPoint);
            }
            // The first guard appears spawnChildRate ms after loading.
            spawnChildTimer.Play(spawnChildRate);
        }

        /// <summary>
        /// Starts a swing by setting the counter to 1. UpdateAttackTimer then advances it, and
        /// IsAttacking and the frame selection below read it.
        /// </summary>
        public override void StartAttackTimer()
        {
            attackTimer = 1;
        }

        public override void Update(GameTime gameTime)
        {
            // The spells and projectiles are advanced before the death check, so a heal or a shot
            // already in flight finishes its update even while the boss is dying.
            if (healSpell.Running)
            {
                healSpell.Update(position, gameTime);
            }
            if (this.holySpell1.Running)
            {
                this.holySpell1.Update(gameTime);
            }
            if (damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }
            UpdateProjectiles(gameTime);

            if (this.CurrentState != null)
            {
                this.CurrentState.Update(gameTime);
                // Once dying or dead, all attack, spawn and movement logic is skipped.
                if (this.currentStateType == AvatarStateType.Dying ||
                    this.currentStateType == AvatarStateType.Dead)
                {
                    return;
                }
            }

            // Covers a dead boss that has no current state object.
            if (this.currentStateType == AvatarStateType.Dead)
            {
                return;
            }


            // The guard timer runs even outside the active area.
            spawnChildTimer.Update(gameTime);
            if (spawnChildTimer.Complete)
            {
                this.SpawnChild();
                spawnChildTimer.Play(spawnChildRate);
            }

            // Wraps the animation clock into [0, AnimLength).
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % this.AnimLength;

            Point attackLeeway;
            Rectangle attackRect;
            Vector2 castPosition;
            // Attacks and casting happen only in the active area. Movement further down does not
            // depend on it.
            if (InActiveArea)
            {
                if (!IsCasting)
                {
                    // When not casting, use waves..

                    attackLeeway = new Point(20, 30);
                    attackRect = this.WorldSpaceCollisionBox;
                    attackRect.X -= attackLeeway.X;
                    attackRect.Width += (attackLeeway.X * 2);
                    attackRect.Y -= attackLeeway.Y;
                    attackRect.Height += (attackLeeway.Y * 2);
                    // After a swing, a 1000 ms cooldown must run out before another melee can
                    // start.
                    if (this.attackRateTimer.Running)
                    {
                        this.attackRateTimer.Update(gameTime);
                    }
                    else if (attackRect.Intersects(this.FieldScreen.Player.WorldSpaceCollisionBox) &&
                                currentStateType != AvatarStateType.Dying &&
                                !IsAttacking &&
                                attackRateTimer.Complete)
                    {
                        // Stopping both volley timers drops any volley in progress, so waves and
                        // melee never overlap.
                        waveAttackDelayTimer.Stop();
                        waveAttackTimer.Stop();
                        StartAttackTimer();

                    }
                    else if (IsAttacking)
                    {
                        UpdateAttackTimer(gameTime);
                        if (!IsAttacking)
                        {
                            attackRateTimer.Play(1000);
                            // The volley cycle restarts from its full delay after each swing.
                            waveAttackDelayTimer.Play(waveAttackFrequency);
                        }
                    }
                    // These branches are exclusive, so only one volley timer advances per frame.
                    if (waveAttackDelayTimer.Running)
                    {
                        waveAttackDelayTimer.Update(gameTime);
                        if (waveAttackDelayTimer.Complete)
                        {
                            StartAttackTimer();
                            this.projectiles[0].Arm();
                            // Each wave starts half a sprite height below the boss's position and
                            // moves 4 units per step straight down.
                            this.projectiles[0].Position = new Vector2(this.position.X, this.position.Y + spriteHeight / 2);
                            this.projectiles[0].Direction = new Vector2(0, 4);
                            GaltaVikGame.PlaySFX(this.EnemyType.SoundEffectName);
                            // Wave 0 was just fired, so the wave timer continues from index 1.
                            currentWave = 1;
                            waveAttackTimer.Play(waveFrequency);
                        }
                    }
                    else if (waveAttackTimer.Running)
                    {
                        waveAttackTimer.Update(gameTime);
                        if (waveAttackTimer.Complete)
                        {
                            this.projectiles[currentWave].Arm();
                            this.projectiles[currentWave].Position = new Vector2(this.position.X, this.position.Y + spriteHeight / 2);
                            this.projectiles[currentWave].Direction = new Vector2(0, 4);
                            GaltaVikGame.PlaySFX(this.EnemyType.SoundEffectName);
                            currentWave++;
                            // Worked trace: wave 1 fires at +200 ms and currentWave becomes 2,
                            // then wave 2 fires at +400 ms and currentWave becomes 3. The cycle
                            // then waits the 2000 ms delay before the next volley.
                            if (currentWave < 3)
                            {
                                waveAttackTimer.Play(waveFrequency);
                            }
                            else
                            {
                                waveAttackDelayTimer.Play(waveAttackFrequency);
                            }
                        }
                    }

                }

                // The cast cooldown only counts down while the boss is neither swinging nor
                // casting.
                if (!IsAttacking && !IsCasting &&
                    this.castSpellTimer.Running)
                {
                    castSpellTimer.Update(gameTime);
                    if (this.castSpellTimer.Complete)
                    {
                        StartCastingTimer();
                    }
                }

                if (IsCasting)
                {
                    castingTimer.Update(gameTime);
                    // The spell is released on the frame the cast wind-up ends.
                    if (!IsCasting)
                    {
                        castSpellTimer.Play(castSpellFrequency);

                        castPosition = this.FieldScreen.Player.Position;
                        // Centres the spell horizontally on the player. A 64-wide spell over a
                        // 32-wide player shifts left by 16. It is then raised by half its own
                        // height plus the player's height.
                        castPosition.X -= (holySpell1.SpriteWidth - this.FieldScreen.Player.SpriteWidth) / 2f;
                        castPosition.Y -= (holySpell1.SpriteHeight / 2) + this.FieldScreen.Player.SpriteHeight;
                        // Above half HP the boss always casts the holy spell. Below half HP it
                        // chooses the holy spell or a heal with equal chance.
                        if (this.HP < this.MaxHP / 2)
                        {
                            if (GaltaVikGame.Random.NextDouble() < 0.5)
                            {
                                this.holySpell1.BeginSpell(9, position, castPosition);
                            }
                            else
                            {

                                healSpell.BeginSpell(5, this, Vector2.Zero, gameTime);
                            }
                        }
                        else
                        {
                            this.holySpell1.BeginSpell(9, position, castPosition);
                        }
                    }
                }
            }

            // Movement is frozen during swings and casts.
            if (!IsAttacking && !IsCasting)
            {
                Vector2 waypoint = waypoints[nextWaypoint] * 16;
                // Exact float comparison works here because positions are rounded to whole pixels
                // every frame and waypoints are whole multiples of 16.
                if (position.Y == waypoint.Y)
                {
                    float deltaX = position.X - waypoint.X;
                    if (Math.Abs(deltaX) < 1f)
                    {
                        position.X = waypoint.X;
                        // Advances to the next waypoint, wrapping from index 3 back to 0.
                        nextWaypoint = ++nextWaypoint % waypoints.Length;
                    }
                    else if (deltaX < 0)
                    {
                        position.X += moveSpeed;
                    }
                    else
                    {
                        position.X -= moveSpeed;
                    }
                }
                else
                {
                    float deltaY = position.Y - waypoint.Y;
                    if (Math.Abs(deltaY) < 1f)
                    {
                        position.Y = waypoint.Y;
                    }
                    else if (deltaY < 0)
                    {
                        position.Y += moveSpeed;
                    }
                    else
                    {
                        position.Y -= moveSpeed;
                    }
                }

            }

            // The rounding snaps the boss to whole pixels, which is what makes the waypoint
            // equality test hold.
            position.X = (float)Math.Round(position.X, 0);
            position.Y = (float)Math.Round(position.Y, 0);

            // The base sprite frame is computed first, and the attack and cast branches then
            // override it.
            this.UpdateSpriteSheetPosition(gameTime);
            if (IsAttacking)
            {
                // The axe sheet is drawn one sprite width left of and one sprite height above the
                // body.
                weaponPositionOffsetX = -this.spriteWidth;
                weaponPositionOffsetY = -this.spriteHeight;
                // The swing is split into thirds of AttackTimerLength. A counter above two-thirds
                // shows frame 2, above one-third shows frame 1, and otherwise frame 0, for both
                // body and axe.
                if (this.attackTimer > (this.AttackTimerLength * (2f / 3)))
                {
                    spriteSheetX = spriteWidth * 2;
                    weaponSpriteSheetX = weaponSpriteSheet.SpriteWidth * 2;
                }
                else if (this.attackTimer > this.AttackTimerLength / 3)
                {
                    weaponSpriteSheetX = weaponSpriteSheet.SpriteWidth;
                    spriteSheetX = spriteWidth;
                }
                else
                {
                    weaponSpriteSheetX = 0;
                    spriteSheetX = 0;
                }
            }
            if(IsCasting)
            {
                // Casting uses the second sprite row, with the frame column chosen by which third
                // of the wind-up has elapsed.
                spriteSheetY = this.spriteHeight;
                if (this.castingTimer.CounterPercent > (2f / 3))
                {
                    spriteSheetX = spriteWidth * 2;
                }
                else if (this.castingTimer.CounterPercent > 1f / 3)
                {
                    spriteSheetX = spriteWidth;
                }
                else
                {
                    spriteSheetX = 0;
                }
            }
        }

        protected void SpawnChild()
        {
            // Tile (71,33), which is pixel (1136,528).
            Vector2 spawnPosition = new Vector2(71, 33) * 16;
            EnemySpawnPoint childSpawn = GetFreeSpawnPoint();
            // When all three guards are alive and enabled, this spawn tick does nothing.
            if (childSpawn != null)
            {
                childSpawn.Enemy.Position = spawnPosition;
                childSpawn.Enemy.Respawn();
                childSpawn.Enemy.Enabled = true;
                childSpawn.Position = spawnPosition;
            }
        }
        /// <summary>
        /// Returns the first guard that is disabled or dead, scanning in order, so lower indices
        /// are refilled first. Returns null when none qualifies.
        /// </summary>
        protected EnemySpawnPoint GetFreeSpawnPoint()
        {
            for (int i = 0; i < children.Length; i++)
            {
                if (!children[i].Enemy.Enabled ||
                    children[i].Enemy.CurrentStateType == AvatarStateType.Dead)
                {
                    return children[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Ends the holy spell and switches back to the level's music.
        /// </summary>
        protected override void OnDeath()
        {
            this.holySpell1.EndSpell();
            this.FieldScreen.PlayLevelMusic();
        }

        public override void Draw(GameTime gameTime)
        {
            // The heal is drawn after the base draw so it appears over the boss, and it is not
            // drawn once the boss is dead.
            base.Draw(gameTime);

            if (currentStateType == AvatarStateType.Dead)
            {
                return;
            }
            if (this.healSpell.Running)
            {
                this.healSpell.Draw(gameTime);
            }
        }

        #endregion Abstract Methods
    }


    
}

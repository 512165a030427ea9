/*
 * A boss enemy. Once inside the active area it drifts sideways within 150 pixels of where it was
 * born and bobs up and down. Whenever its wing sound has stopped, it plays it again. On a timer it
 * fires a three-shot fan toward the player, and it periodically spawns up to two child enemies.
 * LoadContent builds the projectiles and registers two child spawn points with the field screen,
 * and Update starts both timers on the first frame the bat is active. SpawnChild reuses only
 * children that are disabled or dead. On death the bat drops an item, restores the level music and
 * stops the wing sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik.Bosses
{
    class GiantBat : Enemy
    {
        public override bool IsBoss
        {
             get
             {
                 return true;
             }
        }

        /// <summary>
        /// Played again in Update whenever its state is Stopped, so the flapping repeats while the
        /// bat moves; OnDeath stops it.
        /// </summary>
        SoundEffectInstance wingSoundInstance = null;

        /// <summary>
        /// Pixels moved per Update; horizontal speed is moveSpeed and vertical speed is twice that.
        /// </summary>
        protected float moveSpeed =1.0f;
        /// <summary>
        /// Filled in LoadContent with spawn points that are also registered on the field screen, so
        /// they persist there between spawns.
        /// </summary>
        protected EnemySpawnPoint[] children = new EnemySpawnPoint[2];
        protected float fireRate = 4000; //fire a projectile every X milliseconds
        protected Timer spawnChildTimer = new Timer();
        /// <summary>
        /// Milliseconds between SpawnChild calls.
        /// </summary>
        protected float spawnChildRate = 6000;
        protected float waveHeight = 50; //how far up and down the bat will bob

        public GiantBat(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[11])
        {
            // A zero heading marks that the bat has not activated yet; Update sets the real
            // heading and starts both timers on the first frame spent in the active area.
            heading = Vector2.Zero;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            wingSoundInstance = GaltaVikGame.SoundEffectManager.GetInstance("BatWingFlap");
           
            // One 64x64 sheet is shared by all three shots; the 64 must match the half-size
            // correction applied when firing.
            SpriteSheet spriteSheet = new SpriteSheet(FieldScreen.EnemyProjectiles, 64, 64);
            // The fire loop in Update arms projectiles[0] to projectiles[2], so this count and
            // that loop must stay in step.
            for (int i = 0; i < 3; i++)
            {
                Projectile p = new Projectile(FieldScreen);
                p.SpriteSheet = spriteSheet;
                p.SpriteSheetX = 0;
                p.SpriteSheetY = 0;
                p.RotationEffect = SpriteEffects.None;
                p.AnimFrames = 3;
                p.AnimLength = 300;
                p.Attack = new Attack(5, Vector2.Zero, Element.None, DamageType.Phyicical);
                projectiles.Add(p);
            }

            for (int i = 0; i < children.Length; i++)
            {
                // Each child is created, initialized and loaded up front, so spawning later only
                // repositions and respawns it.
                Enemy enemy = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[2]);
                enemy.Initialize();
                enemy.LoadContent();
                EnemySpawnPoint child = new EnemySpawnPoint();
                child.Enemy = enemy;
                child.AutoRespawn = false; //only spawn them if I want to
                children[i] = child;
                FieldScreen.AddEnemySpawnPoint(child);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Projectiles are updated before the state and death checks, so shots already fired
            // keep flying during a state or after death.
            UpdateProjectiles(gameTime);

            if (damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            // An active state takes over the whole frame: movement, timers and attacks all pause
            // until it clears.
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);
                return;
            }

            if (currentStateType == AvatarStateType.Dead)
            {
                return;
            }

            // Keeps animTimer wrapped into the range 0 to AnimLength.
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

            if (InActiveArea)
            {
                if (heading == Vector2.Zero)
                {
                    // With moveSpeed 1 the first heading is (1, 2), moving right and down.
                    heading = new Vector2(moveSpeed, moveSpeed * 2);
                    projectileBuffer.Play(fireRate);
                    spawnChildTimer.Play(spawnChildRate);
                }
                else 
                {
                    if (wingSoundInstance != null && wingSoundInstance.State == SoundState.Stopped)
                    {
                        wingSoundInstance.Play();
                    }
                
                
                    // Horizontal patrol: once the bat is more than 150 px right of birth,
                    // heading.X becomes -1, and it flips back past -150. Between those bounds the
                    // sign is kept, so the bat crosses the full 300-px span.
                    float diff = position.X - birthPosition.X;
                    if (diff > 150) //stay within max range.  This helps prevent unintended conflicts with things
                    {
                        heading.X = -moveSpeed;
                    }
                    else if (diff < -150)
                    {
                        heading.X = moveSpeed;
                    }

                    // The same bounce on the vertical axis, bounded by waveHeight at twice the
                    // speed.
                    float diffY = position.Y - birthPosition.Y;
                    if (diffY > waveHeight)
                    {
                        heading.Y = -moveSpeed * 2;
                    }
                    else if (diffY < -waveHeight)
                    {
                        heading.Y = moveSpeed * 2;
                    }
               }
                    
                 position += heading;
                    UpdateSpriteSheetPosition(gameTime);

                spawnChildTimer.Update(gameTime);
                if (spawnChildTimer.Complete)
                {
                    SpawnChild();
                    spawnChildTimer.Play(spawnChildRate);
                }

                //timed attack
                if (projectileBuffer.Running)
                {
                    projectileBuffer.Update(gameTime);
                }

                // The timer is restarted before the shots are set up, so the next volley is
                // fireRate ms after this one.
                if (projectileBuffer.Complete)
                {
                    projectileBuffer.Play(fireRate);

                    // Aim snaps to the dominant axis. A player offset of (100, -30) becomes (100,
                    // 0), and after normalizing and scaling it is (3, 0).
                    Vector2 direction = FieldScreen.Player.Position - position;
                    if (Math.Abs(direction.X) > Math.Abs(direction.Y))
                    {
                        direction.Y = 0;
                    }
                    else
                    {
                        direction.X = 0;
                    }

                    direction.Normalize();
                    direction *= 3.0f;

                    GaltaVikGame.PlaySFX(EnemyType.SoundEffectName);

                    for (int i = 0; i < 3; i++)
                    {
                        // Each shot starts at the bat's sprite centre. It is then shifted back by
                        // half the 64-px projectile size so the centres line up, and advanced by
                        // the bat's heading plus one step of its own direction.
                        projectiles[i].Position = new Vector2(position.X + spriteWidth / 2, position.Y + spriteHeight / 2);
                        projectiles[i].Position -= new Vector2(64, 64) * .5f;//get the center
                        projectiles[i].Position += heading;

                        Vector2 spreadDirection = direction;
                        // Shots 1 and 2 are rotated by plus and minus pi/16 (11.25 degrees) around
                        // the aimed shot, forming a three-way fan.
                        if (i == 1)
                        {
                            spreadDirection = Vector2.Transform(spreadDirection, Matrix.CreateRotationZ(MathHelper.PiOver4 / 4));
                        }
                        else if (i == 2)
                        {
                            spreadDirection = Vector2.Transform(spreadDirection, Matrix.CreateRotationZ(-MathHelper.PiOver4 / 4));
                        }
                        projectiles[i].Position += spreadDirection;
                        projectiles[i].Direction = spreadDirection;

                        projectiles[i].Arm();
                    }
                }
            }
        }

        protected void SpawnChild()
        {
            Vector2 position = this.position;

            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                {
                    // Children appear 16 px to the left and right of the bat's position and 16 px
                    // below it.
                    position = new Vector2(this.position.X - 16, this.position.Y + 16);
                }
                else
                {
                    position = new Vector2(this.position.X + 16, this.position.Y + 16);
                }
                // Respawning enables the child, so a second call in the same SpawnChild finds the
                // other child if it is free. With no free point, that side is skipped.
                EnemySpawnPoint spawnPoint = GetFreeSpawnPoint();
                if (spawnPoint != null)
                {
                    spawnPoint.Enemy.Position = position;
                    spawnPoint.Enemy.Respawn();
                    spawnPoint.Enemy.Enabled = true;
                    spawnPoint.Position = position;
                }
            }
         
        }

        protected EnemySpawnPoint GetFreeSpawnPoint()
        {
            for (int i = 0; i < this.children.Length; i++)
            {
                // A child counts as free when its enemy is disabled or dead; null means both are
                // in use.
                if (!children[i].Enemy.Enabled || children[i].Enemy.CurrentStateType == AvatarStateType.Dead)
                {
                    return children[i];
                }
            }
            return null;
        }

        protected override void OnDeath()
        {
            // The drop is placed at the birth position rather than where the bat died.
            FieldScreen.DropItem(birthPosition, 501, float.MaxValue);
            FieldScreen.PlayLevelMusic();
            if (wingSoundInstance != null)
            {
                wingSoundInstance.Stop();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}

/*
 * Boss enemy that walks a fixed rectangular loop, swings its weapon when the player comes close,
 * fires a downward projectile every few seconds and periodically casts a vertical lightning strike
 * above the player. Update drives everything each frame. It ticks the lightning, damage recovery,
 * projectiles and the current state. While the boss is in the active area it runs the melee, wave
 * and spell timers. It walks the loop whenever the boss is neither attacking nor casting, and it
 * picks sprite frames last. LoadContent must run before the first wave shot, because that shot
 * uses projectiles[0], which LoadContent creates ahead of the lightning's projectile.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

using GaltaVik;
using static GaltaVik.GaltaVikGame;
using GaltaVik.Spells;
using TiledLib;

namespace GaltaVik.Bosses
{
    class GeneralBoosh1 : Enemy
    {
        /// <summary>
        /// Pixels added per frame along one axis. Update rounds the position afterwards, so a 2/3
        /// step from a whole pixel lands on the next one (320 + 0.667 rounds to 321), and the boss
        /// moves one pixel per frame.
        /// </summary>
        private float moveSpeed = 2f / 3f;
        private int nextWaypoint = 0;
        /// <summary>
        /// Loop corners in 16-pixel tile units, scaled by 16 in Update, so (20, 72) is pixel (320,
        /// 1152). Neighbouring corners share an X or a Y, so each leg is a straight horizontal or
        /// vertical walk.
        /// </summary>
        private Vector2[] waypoints = new Vector2[]
        {
            new Vector2(20, 72),
            new Vector2(20, 74),
            new Vector2(10, 74),
            new Vector2(10, 72)
        };
        /// <summary>
        /// Milliseconds between wave shots; the timer restarts with this value after every shot and
        /// after every melee swing.
        /// </summary>
        private float waveAttackFrequency = 3000;
        private Timer waveAttackTimer = new Timer();

        public override bool IsBoss
        {
            get
            {
                return true;
            }
        }

        private VerticalLightning verticalLightning;
        /// <summary>
        /// Both cooldown timers start here, so the first wave shot comes 3000 ms after creation
        /// unless a melee swing stops that timer first. The lightning instance is made here so
        /// LoadContent can add its projectile.
        /// </summary>
        public GeneralBoosh1(FieldScreen fieldScreen)
            :base(fieldScreen, GaltaVikGame.EnemyTypes[10])
        {
            castingTimerLength = 1000;
            attackTimerLength = 500;
            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;
            waveAttackTimer.Play(waveAttackFrequency);
            castSpellTimer.Play(castSpellFrequency);

            verticalLightning = (VerticalLightning)GaltaVikGame.SpellList[1200].CreateInstance();
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Texture2D textureSheet = FieldScreen.Content.Load<Texture2D>("EnemySprites//guardcapsword2");
            weaponSpriteSheet = new SpriteSheet(textureSheet, 144, 192);

            // Builds the single wave projectile: three frames over 300 ms from sheet cell (0, 64),
            // with an Attack of 20, no element and the physical damage type.
            for (int n = 0; n < 1; n++)
            {
                Projectile projectile = new Projectile(FieldScreen);
                projectile.SpriteSheet = new SpriteSheet(FieldScreen.EnemyProjectiles, 64, 64);
                projectile.SpriteSheetX = 0;
                projectile.SpriteSheetY = 64;
                projectile.RotationEffect = SpriteEffects.None;
                projectile.AnimFrames = 3;
                projectile.AnimLength = 300;
                projectile.Attack = new Attack(20, Vector2.Zero, Element.None, DamageType.Phyicical);
                projectiles.Add(projectile);
            }

            // Added after the wave shot, which keeps the wave shot at index 0.
            projectiles.Add(verticalLightning.Projectile);
        }

        /// <summary>
        /// Starts a swing by setting attackTimer to 1; IsAttacking and UpdateAttackTimer come from
        /// the base class and read this value.
        /// </summary>
        public override void StartAttackTimer()
        {
            attackTimer = 1f;
        } 

        public override void Update(GameTime gameTime)
        {
            // Updated before any early return, so a strike in flight keeps running until EndSpell
            // is called.
            verticalLightning.Update(gameTime);

            if(damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            UpdateProjectiles(gameTime);

            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);
                // Once the state reports Dying or Dead, the lightning is ended and timers,
                // movement and frame choice are skipped for the rest of the frame.
                if(currentStateType == AvatarStateType.Dying || currentStateType == AvatarStateType.Dead)
                {
                    verticalLightning.EndSpell();
                    return;
                }
            }

            if (currentStateType == AvatarStateType.Dead)
            {
                return;
            }

            //animation frame updates.
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

            if(InActiveArea)
            {
                if (!IsCasting)
                {
                    // The detector is the collision box grown by 20 pixels left and right and 30
                    // above and below, so a 32x48 box becomes 72x108 around the same centre.
                    Point playerDetectionBuffer = new Point(20, 30);
                    Rectangle playerDetector = WorldSpaceCollisionBox;
                    playerDetector.X -= playerDetectionBuffer.X;
                    playerDetector.Width += playerDetectionBuffer.X * 2;
                    playerDetector.Y -= playerDetectionBuffer.Y;
                    playerDetector.Height += playerDetectionBuffer.Y * 2;
                    // Melee cycle: while the 1000 ms cooldown runs, nothing else starts. Otherwise
                    // a player inside the detector starts a swing and stops the wave timer. During
                    // a swing the attack timer advances, and when the swing ends the cooldown and
                    // the wave timer both restart.
                    if (attackRateTimer.Running)
                    {
                        attackRateTimer.Update(gameTime);
                    }
                    else if (playerDetector.Intersects(FieldScreen.Player.WorldSpaceCollisionBox) &&
                        currentStateType != AvatarStateType.Dying && !IsAttacking && attackRateTimer.Complete)
                    {
                        waveAttackTimer.Stop();
                        StartAttackTimer();
                    }
                    else if (IsAttacking)
                    {
                        UpdateAttackTimer(gameTime);
                        if (!IsAttacking)
                        {
                            attackRateTimer.Play(1000);
                            waveAttackTimer.Play(waveAttackFrequency);
                        }
                    }

                    // The wave shot also calls StartAttackTimer, so it plays the swing frames. The
                    // projectile is armed, placed half a sprite height below the boss and given
                    // direction (0, 4), pointing down.
                    if (waveAttackTimer.Running)
                    {
                        waveAttackTimer.Update(gameTime);
                        if (waveAttackTimer.Complete)
                        {
                            StartAttackTimer();
                            projectiles[0].Arm();
                            projectiles[0].Position = new Vector2(position.X, position.Y + spriteHeight / 2);
                            projectiles[0].Direction = new Vector2(0, 4);
                            GaltaVikGame.PlaySFX(EnemyType.SoundEffectName);
                            waveAttackTimer.Play(waveAttackFrequency);
                        }
                    }
                }

                // The spell cooldown counts only while the boss is neither attacking nor casting,
                // so melee swings delay the next cast.
                if (!IsAttacking && !IsCasting && castSpellTimer.Running)
                {
                    castSpellTimer.Update(gameTime);
                    if (castSpellTimer.Complete)
                    {
                        StartCastingTimer();
                    }
                }

                // IsCasting turns false on the frame the casting timer finishes; that frame
                // restarts the cooldown and releases the lightning.
                if (IsCasting)
                {
                    castingTimer.Update(gameTime);

                    if (!IsCasting)
                    {
                        castSpellTimer.Play(castSpellFrequency);
                        // Centres the strike sprite on the player horizontally and lifts it by
                        // half its height plus the player's height. For example, a 64-wide strike
                        // over a 32-wide player shifts left by 16.
                        Vector2 spellPosition = FieldScreen.Player.Position;
                        spellPosition.X -= (verticalLightning.SpriteWidth - FieldScreen.Player.SpriteWidth) / 2f;
                        spellPosition.Y -= (verticalLightning.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);
                        verticalLightning.BeginSpell(5, position, spellPosition);
                    }
                }
            }

            // Until Y matches the corner exactly, the boss moves vertically; after that it moves
            // horizontally. Coming within a pixel in X snaps onto the corner and advances the
            // index, wrapping after the fourth. On vertical legs X already matches, so the index
            // advances on the frame after Y snaps.
            if (!IsAttacking && !IsCasting)
            {
                Vector2 waypoint = waypoints[nextWaypoint] * 16;
                if (position.Y == waypoint.Y)
                {
                    float change = position.X - waypoint.X;
                    if (Math.Abs(change) < 1)
                    {
                        position.X = waypoint.X;
                        nextWaypoint = (nextWaypoint + 1) % waypoints.Length;
                    }
                    else if (change < 0)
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
                    float change = position.Y - waypoint.Y;
                    if (Math.Abs(change) < 1)
                    {
                        position.Y = waypoint.Y;
                    }
                    else if (change < 0)
                    {
                        position.Y += moveSpeed;
                    }
                    else
                    {
                        position.Y -= moveSpeed;
                    }

                }
            }

            // Rounding every frame keeps the position on whole pixels, which turns the 2/3 step
            // into a one-pixel step.
            position.X = (float)Math.Round(position.X, 0); 
            position.Y = (float)Math.Round(position.Y, 0); 

            UpdateSpriteSheetPosition(gameTime);

            // Swing frames split the attack length into thirds. With AttackTimerLength 500, values
            // above 333.3 show column 2 and above 166.7 column 1, for both body and weapon sheets.
            // The weapon offsets are minus one body sprite width and height.
            if (IsAttacking)
            {
                weaponPositionOffsetX = -spriteWidth;
                weaponPositionOffsetY = -spriteHeight;

                if (attackTimer > AttackTimerLength * 2f / 3f)
                {
                    spriteSheetX = spriteWidth * 2;
                    weaponSpriteSheetX = WeaponSpriteSheet.SpriteWidth * 2;
                }
                else if(attackTimer > AttackTimerLength / 3f)
                {
                    weaponSpriteSheetX = WeaponSpriteSheet.SpriteWidth;
                    spriteSheetX = spriteWidth;
                }
                else
                {
                    weaponSpriteSheetX = 0;
                    spriteSheetX = 0;
                }
            }

            // Casting uses the second sprite row, with columns chosen by thirds of the casting
            // timer's progress. It is set after the attack frames, so it wins if both apply.
            if(IsCasting)
            {
                spriteSheetY = spriteHeight;
                if (castingTimer.CounterPercent > 2f/3f)
                {
                    spriteSheetX = spriteWidth * 2;
                }
                else if (castingTimer.CounterPercent > 1f / 3f)
                {
                    spriteSheetX = spriteWidth;
                }
                else
                {
                    spriteSheetX = 0;
                }
            }
        }

        /// <summary>
        /// Creates two enemies from EnemyTypes[2], 16 pixels below the boss and 16 to its left and
        /// right. Each is initialized, loaded, respawned and enabled, then registered through a
        /// spawn point that does not auto-respawn.
        /// </summary>
        protected void SpawnChild()
        {
            Vector2 childPosition = position;
            for(int n = 0; n < 2; n++)
            {
                if(n==0)
                {
                    childPosition = new Vector2(position.X - 16, position.Y + 16);
                }
                else
                {
                    childPosition = new Vector2(position.X + 16, position.Y + 16);
                }
                Enemy child = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[2]);
                child.Position = childPosition;
                child.Initialize();
                child.LoadContent();
                child.Respawn();
                child.Enabled = true;
                EnemySpawnPoint spawnPoint = new EnemySpawnPoint();
                spawnPoint.Enemy = child;
                spawnPoint.Position = childPosition;
                spawnPoint.AutoRespawn = false;
                FieldScreen.AddEnemySpawnPoint(spawnPoint);
            }
        }

        /// <summary>
        /// Ends any lightning strike and switches back to the level's music.
        /// </summary>
        protected override void OnDeath()
        {
            verticalLightning.EndSpell();
            FieldScreen.PlayLevelMusic();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}

/*
 * Runs a boss that drifts between the field's waypoints while a stateTimer steps it through a
 * fixed loop of idle, mouth and eye states. While the mouth is open it revives pooled child
 * enemies below itself. While the eyes are open it fires pairs of petrifying projectiles at the
 * player, and on reaching a target late in a firing interval it heads for a spot above the player.
 * Eye and mouth overlays drawn over the body flicker during the opening and closing states. The
 * behaviour only runs while no avatar state such as damage or dying is active.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
    class Medusa : Enemy
    {
        /// <summary>
        /// Values are consecutive from 1 because Update advances with currentState + 1, wrapping
        /// from ClosingEyes to Idle; without the petrify shortcut one loop takes 30000 ms.
        /// </summary>
        private enum MedusaState
        {
            Idle = 1,
            OpeningMouth,
            SpittingSnakes,
            ClosingMouth,
            Idle2,
            OpeningEyes,
            Gazing,
            ClosingEyes            
        }

        public override bool IsBoss
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Matches the waypoint used for the first target in LoadContent.
        /// </summary>
        private int targetWaypoint = 3;
        private MedusaState currentState = MedusaState.Idle;

        /// <summary>
        /// A fixed pool of five children, reused rather than recreated.
        /// </summary>
        private EnemySpawnPoint[] children = new EnemySpawnPoint[5];

        private float moveSpeed = 1.66f;
        /// <summary>
        /// Used for Idle and Idle2; the open states use openTime and the four opening and closing
        /// states use transitionTime.
        /// </summary>
        private float idleTime = 5000;
        private float transitionTime = 2500;
        private float openTime = 5000;

        private SoundEffectInstance hissSound;

        private Texture2D eyes;
        private Point eyesSpriteOffset;

        private Texture2D mouth;
        private Point mouthSpriteOffset;

        private Vector2 targetPosition;

        /// <summary>
        /// Shared by the eye and mouth flicker, which never run in the same state.
        /// </summary>
        private Timer flickerTimer = new Timer();
        private float flickerLength = 150;

        private Timer spittingTimer = new Timer();
        private float spitLength = 1000;

        private float fireRate = 3000;
        private Timer stateTimer = new Timer();
        public Medusa(FieldScreen fieldScreen) : base(fieldScreen, GaltaVikGame.EnemyTypes[14])
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            hissSound = GaltaVikGame.SoundEffectManager.GetInstance("Hiss");

            this.eyes = FieldScreen.Content.Load<Texture2D>("EnemySprites//Medusa2");

            this.mouth = FieldScreen.Content.Load<Texture2D>("EnemySprites//Medusa3");

            Texture2D projectileTex = FieldScreen.Content.Load<Texture2D>("SpellSprites//medusaprojectile");

            // The projectile sheet holds four frames side by side.
            SpriteSheet ss = new SpriteSheet(projectileTex, projectileTex.Width / 4, projectileTex.Height);

            // Two projectiles, one for each side of the face; they do no damage and only carry the
            // petrify ailment.
            for (int i = 0; i < 2; i++)
            {
                Projectile newProjectile = new Projectile(this.FieldScreen);
                newProjectile.SpriteSheet = ss;
                newProjectile.SpriteSheetX = 0;
                newProjectile.SpriteSheetY = 0;
                newProjectile.RotationEffect = SpriteEffects.None;
                newProjectile.AnimFrames = 4;
                newProjectile.AnimLength = 300;
                newProjectile.RotationSpeed = 0.01f;
                newProjectile.Attack = new Attack(0, Vector2.Zero, Element.None, DamageType.Phyicical);
                newProjectile.AilmentType = AilmentType.Petrify;

                this.projectiles.Add(newProjectile);
            }

            // Children are created, loaded and registered up front but left for SpawnChild to
            // revive; AutoRespawn is off so the field does not revive them itself.
            for (int i = 0; i < children.Length; i++)
            {
                Enemy e = new Enemy(FieldScreen, GaltaVikGame.EnemyTypes[9]);
                e.Initialize();
                e.LoadContent();

                EnemySpawnPoint point = new EnemySpawnPoint();
                point.Enemy = e;
                point.AutoRespawn = false;

                children[i] = point;
                FieldScreen.AddEnemySpawnPoint(point);
            }

            this.targetPosition = new Vector2(FieldScreen.Waypoints[3].Bounds.X, FieldScreen.Waypoints[3].Bounds.Y);

            flickerTimer.Play(flickerLength);
            stateTimer.Play(idleTime);
        }

        public void GetNextPosition()
        {
            // Once projectileBuffer's CounterPercent passes 0.75 while gazing, the next target is
            // 200 px above the player.
            if (this.currentState == MedusaState.Gazing && this.projectileBuffer.CounterPercent > 0.75f)
            {
                this.targetPosition = this.FieldScreen.Player.Position + new Vector2(0, -200);
                return;
            }

            // Rolls 0 to 6, moves a repeat of the current waypoint to the next index and turns 0
            // into 1, so waypoint 0 is never a target; at waypoint 3, a roll of 3 becomes 4 when
            // there are more than four waypoints.
            int rnd = GaltaVikGame.Random.Next() % 7;
            if (rnd == targetWaypoint)
            {
                rnd = (rnd + 1) % this.FieldScreen.Waypoints.Count;
            }

            if (rnd == 0)
            {
                rnd++;
            }

            targetWaypoint = rnd;
            this.targetPosition = new Vector2(FieldScreen.Waypoints[targetWaypoint].Bounds.X, FieldScreen.Waypoints[targetWaypoint].Bounds.Y);
        }

        public override void Update(GameTime gameTime)
        {
            this.UpdateProjectiles(gameTime);

            if (this.damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            // While an avatar state is active, only that state updates, and the boss neither moves
            // nor changes phase.
            if (this.CurrentState != null)
            {
                this.CurrentState.Update(gameTime);
            }
            else
            {
                if (this.currentStateType == AvatarStateType.Dead)
                {
                    return;
                }

                animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % this.AnimLength;

                Vector2 direction = this.targetPosition - this.position;

                // Picks a new target once the next step would reach the current one.
                if (direction.Length() <= this.moveSpeed)
                {
                    this.GetNextPosition();
                    direction = this.targetPosition - this.position;
                }

                direction.Normalize();
                direction *= this.moveSpeed;

                this.position += direction;

                // Replays the hiss whenever it has finished while the boss moves.
                if (direction.Length() > 0)
                {
                    if (hissSound != null)
                    {
                        if (hissSound.State == SoundState.Stopped)
                        {
                            hissSound.Play();
                        }
                    }
                }

                this.UpdateSpriteSheetPosition(gameTime);

                stateTimer.Update(gameTime);

                if (stateTimer.Complete)
                {
                    if (this.currentState == MedusaState.ClosingEyes)
                    {
                        currentState = MedusaState.Idle;
                    }
                    else
                    {
                        currentState = currentState + 1;
                    }

                    if (currentState == MedusaState.OpeningMouth)
                    {
                        GaltaVikGame.PlaySFX("MedusaOpeningMouth");
                    }

                    if (currentState == MedusaState.Idle || currentState == MedusaState.Idle2)
                    {
                        stateTimer.Play(idleTime);
                    }
                    else if (currentState == MedusaState.Gazing || currentState == MedusaState.SpittingSnakes)
                    {
                        stateTimer.Play(openTime);
                        if (currentState == MedusaState.SpittingSnakes)
                        {
                            // One ms, so the first child comes on the next tick, then one per
                            // second.
                            spittingTimer.Play(1);
                        }
                        else if (currentState == MedusaState.Gazing)
                        {
                            // Likewise, the first pair fires almost at once, then every 3 seconds.
                            projectileBuffer.Play(1);
                        }
                    }
                    else
                    {
                        stateTimer.Play(transitionTime);
                    }
                }

                if (currentState == MedusaState.SpittingSnakes)
                {
                    this.spittingTimer.Update(gameTime);
                    if (this.spittingTimer.Complete)
                    {
                        this.SpawnChild(gameTime);
                        this.spittingTimer.Play(this.spitLength);
                    }
                }

                if (currentState == MedusaState.Gazing)
                {
                    // A petrified player makes it skip ClosingEyes and the idles and reopen its
                    // mouth, using the longer openTime.
                    if (this.FieldScreen.Player.CurrentStateType == AvatarStateType.Petrified)
                    {
                        GaltaVikGame.PlaySFX("MedusaOpeningMouth");
                        currentState = MedusaState.OpeningMouth;
                        stateTimer.Play(openTime);
                    }

                    if (projectileBuffer.Running)
                    {
                        projectileBuffer.Update(gameTime);
                    }

                    if (projectileBuffer.Complete)
                    {
                        projectileBuffer.Play(fireRate);

                        // Direction gets the heading scaled to length 3; with spriteWidth 64, the
                        // two shots start 16 px either side of the sprite centre, then one heading
                        // step ahead.
                        Vector2 heading = this.FieldScreen.Player.Position - Position;
                        heading.Normalize();
                        heading = heading * 3;

                        GaltaVikGame.PlaySFX(this.EnemyType.SoundEffectName);
                        for (int i = 0; i < 2; i++)
                        {
                            projectiles[i].Position = new Vector2(position.X + spriteWidth / 2, position.Y + spriteHeight / 2);

                            if (i == 0)
                            {
                                projectiles[i].Position += new Vector2(spriteWidth / 4, 0);
                            }
                            else
                            {
                                projectiles[i].Position += new Vector2(-spriteWidth / 4, 0);
                            }
                            
                            Vector2 offset = heading;
                            projectiles[i].Position = projectiles[i].Position + offset;
                            projectiles[i].Direction = offset;
                            projectiles[i].Arm();
                        }
                    }
                }
            }
        }

        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            this.spriteSheetX = 0;
            this.spriteSheetY = 0;
            this.weaponSpriteSheetX = 0;
            this.weaponSpriteSheetY = 0;

            //bodyspritesheet animation timer
            if (this.animTimer > this.AnimLength * 2.0f / 3.0f)
            {
                this.spriteSheetX += this.spriteWidth * 2;
            }
            else if (this.animTimer > this.AnimLength / 3.0f)
            {
                this.spriteSheetX += this.spriteWidth;
            }

            //eye spritesheet animation timer
            //just on or off
            if (this.currentState == MedusaState.ClosingEyes || this.currentState == MedusaState.OpeningEyes)
            {
                this.flickerTimer.Update(gameTime);
                if (this.flickerTimer.Complete)
                {
                    // Toggles between columns 0 and 64 every 150 ms.
                    if (this.eyesSpriteOffset.X == 64)
                    {
                        this.eyesSpriteOffset.X = 0;
                    }
                    else
                    {
                        this.eyesSpriteOffset.X = 64;
                    }
                    this.flickerTimer.Play(this.flickerLength);
                }
            }
            else if (currentState == MedusaState.Gazing)
            {
                // Column 0 is held while gazing and 64 in every other state.
                this.eyesSpriteOffset.X = 0;
            }
            else
            {
                this.eyesSpriteOffset.X = 64;
            }

            //mouth spritesheet animation imer
            //also just 2 frames
            if (this.currentState == MedusaState.ClosingMouth || this.currentState == MedusaState.OpeningMouth)
            {
                this.flickerTimer.Update(gameTime);
                if (this.flickerTimer.Complete)
                {
                    if (this.mouthSpriteOffset.X == 64)
                    {
                        this.mouthSpriteOffset.X = 0;
                    }
                    else
                    {
                        this.mouthSpriteOffset.X = 64;
                    }
                    this.flickerTimer.Play(this.flickerLength);
                }
            }
            else
            {
                // Column 64 is held while spitting and 0 in the idle and eye states.
                if (this.currentState == MedusaState.SpittingSnakes)
                {
                    this.mouthSpriteOffset.X = 64;
                    return;
                }

                this.mouthSpriteOffset.X = 0;
            }
        }

        protected void SpawnChild(GameTime gameTime)
        {
            // Children appear 32 px right of and 48 px below the boss's position.
            Vector2 origin = this.position;
            origin.X += 32;
            origin.Y += 48;

            EnemySpawnPoint enemySpawn = this.GetFreeSpawnPoint();

            // When every child is enabled and alive, nothing spawns this time.
            if (enemySpawn != null)
            {
                enemySpawn.Enemy.Position = origin;

                // Revives the child only when CorrectCollision with a downward vector moves it off
                // the origin; otherwise the spitting timer still restarts and the next try comes a
                // second later.
                if (enemySpawn.Enemy.CorrectCollision(enemySpawn.Enemy.Position, new Microsoft.Xna.Framework.Vector2(0, 1)) != enemySpawn.Enemy.Position)
                {
                    enemySpawn.Enemy.Respawn();
                    enemySpawn.Enemy.Enabled = true;
                    enemySpawn.Position = origin;
                    enemySpawn.Enemy.Direction = AvatarDirection.Down;
                    enemySpawn.Enemy.UpdateSpriteSheetPosition(gameTime);
                    // Sends the revived child downward at 1.33 for 500 ms.
                    enemySpawn.Enemy.Push(new Vector2(0, 1.33f), 500);
                }
            }
        }

        protected EnemySpawnPoint GetFreeSpawnPoint()
        {
            for (int i = 0; i < this.children.Length; i++)
            {
                // Returns the first disabled or dead child in array order.
                if (!this.children[i].Enemy.Enabled || this.children[i].Enemy.CurrentStateType == AvatarStateType.Dead)
                {
                    return this.children[i];
                }
            }

            return null;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Overlays use 64 by 64 source rectangles at the boss's position and are skipped once
            // it is dead.
            if (this.currentStateType != AvatarStateType.Dead)
            {
                this.FieldScreen.SpriteBatch.Draw(this.eyes, this.position,
                    new Rectangle(this.eyesSpriteOffset.X, 0, 64, 64), Color.White);

                this.FieldScreen.SpriteBatch.Draw(this.mouth, this.position,
                    new Rectangle(this.mouthSpriteOffset.X, 0, 64, 64), Color.White);
            }
        }

        protected override void OnDeath()
        {
            // Stops the hiss and returns to the level's music.
            hissSound.Stop();
            this.FieldScreen.PlayLevelMusic();
        }
    }
}

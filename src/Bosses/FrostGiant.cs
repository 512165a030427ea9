/*
 * Runs a boss fight as a timer-driven phase machine (frostGiantState) on top of the base Enemy
 * avatar states. LoadContent builds two FrostGiantHand enemies registered through spawn points,
 * two breath projectiles and an IceDrop spell whose projectile joins the same list. Each Update
 * advances recovery, projectiles and the spell, pushes the giant's avatar state into both hands,
 * then moves to the next phase when stateTimer completes. Stopped and Moving alternate, and the
 * count of finished moves picks breath, ground smash or cast. The hands report ReadyToSmash and
 * ReadyToCast back, and drawing is split between PreMapDraw and Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik;

namespace GaltaVik.Bosses
{
    class FrostGiant : Enemy
    {
        public enum FrostGiantStateType
        {
            Moving,
            Stopped,
            OpeningMouth,
            Breathing,
            PreparingGroundSmash,
            Smashing,
            Casting,
            PreDying
        }

        /// <summary>
        /// Boss phase, kept apart from the base avatar state in currentStateType, which can be
        /// TakingDamage or Dead whatever phase this holds.
        /// </summary>
        private FrostGiantStateType frostGiantState = FrostGiantStateType.Stopped;
        private GaltaVik.Spells.IceDrop iceDrop;
        /// <summary>
        /// Index 0 holds the left hand's spawn point and index 1 the right's.
        /// </summary>
        private EnemySpawnPoint[] handSpawnPoints = new EnemySpawnPoint[2];
        
        /// <summary>
        /// Every phase restarts this timer with its own length, and Update changes phase only when
        /// it completes.
        /// </summary>
        private Timer stateTimer = new Timer();
        /// <summary>
        /// Counts completed Moving phases; whether it divides by 3, 5 or 7 selects the next attack.
        /// </summary>
        private int moveCounter;
        /// <summary>
        /// Direction of the horizontal sway; it flips once the giant drifts more than 96 pixels
        /// from birthPosition.
        /// </summary>
        private bool moveLeft;
        private float offsetTimer;
        private Texture2D head;
        private Texture2D body;
        private Vector2 drawOffset = Vector2.Zero;
        private Vector2 targetPosition;

        private FrostGiantHand leftHand;
        private FrostGiantHand rightHand;

        public FrostGiantStateType FrostGiantState
        {
            get { return frostGiantState; }
        }

        public bool BothHandsReadyToSmash
        {
            get { return leftHand.ReadyToSmash && rightHand.ReadyToSmash; }
        }

        public override bool IsBoss
        {
            get { return true; }
        }

        public FrostGiant(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[26])
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();


            body = FieldScreen.Content.Load<Texture2D>("EnemySprites//IceGiantBody");


            #region Load Hands

            Enemy handEnemy;
            EnemySpawnPoint handSpawnPoint;
            // Pass 0 builds the left hand and pass 1 the right. Each hand is initialized and
            // loaded, wrapped in a spawn point with AutoRespawn off and registered with
            // FieldScreen, then respawned and enabled.
            for (int i = 0; i < 2; ++i)
            {
                if (i == 0)
                {
                    leftHand = new FrostGiantHand(FieldScreen);
                    leftHand.FrostGiant = this;
                    leftHand.RightHand = false;
                    handEnemy = leftHand;
                }
                else
                {
                    rightHand = new FrostGiantHand(FieldScreen);
                    rightHand.FrostGiant = this;
                    rightHand.RightHand = true;
                    handEnemy = rightHand;
                }
                handEnemy.Initialize();
                handEnemy.LoadContent();

                handSpawnPoint = new EnemySpawnPoint();
                handSpawnPoint.Enemy = handEnemy;
                handSpawnPoint.AutoRespawn = false;
                handSpawnPoints[i] = handSpawnPoint;

                FieldScreen.AddEnemySpawnPoint(handSpawnPoint);

                handSpawnPoint.Enemy.Respawn();
                handSpawnPoint.Enemy.Enabled = true;
                // The spawn point takes the giant's own position; the hands' real positions are
                // set after the loop.
                handSpawnPoint.Position = this.Position;

                iceDrop = (GaltaVik.Spells.IceDrop)GaltaVikGame.SpellList[1201].CreateInstance();

            }

            // The hands sit 16 pixels below the giant and 96 to each side. For a giant at (400,
            // 100), the right hand goes to (496, 116) and the left to (304, 116).
            Vector2 offset = this.Position;
            offset.Y += 16;
            rightHand.Position = offset + new Vector2(96, 0);
            leftHand.Position = offset + new Vector2(-96, 0);

            #endregion

            #region Load Breath Attack

            Texture2D breath = FieldScreen.Content.Load<Texture2D>("SpellSprites//iceGiantBreath");
            // The breath texture holds six frames in one row, so each frame is one sixth of its
            // width.
            SpriteSheet breathSpriteSheet = new SpriteSheet(breath, breath.Width / 6, breath.Height);

            // Update and OnDeath address the breath as projectiles[0], so these are added before
            // the ice drop projectile.
            for (int i = 0; i < 2; i++)
            {
                Projectile projectile = new Projectile(FieldScreen);
                projectile.SpriteSheet = breathSpriteSheet;
                projectile.SpriteSheetX = 0;
                projectile.SpriteSheetY = 0;
                projectile.RotationEffect = SpriteEffects.None;
                projectile.AnimFrames = 6;
                projectile.AnimLength = 1000;
                // Each breath hit deals 50 ice damage; the position is filled in when the breath
                // is fired.
                projectile.Attack = new Attack(50, Vector2.Zero, Element.Ice, DamageType.Phyicical);
                projectile.LoopAnimation = false;
                projectiles.Add(projectile);
            }

            projectiles.Add(iceDrop.Projectile);

            #endregion
        }

        public override void Initialize()
        {
            base.Initialize();

            // The fight opens with a 3000 ms Stopped pause before the first move.
            stateTimer.Play(3000f);
            frostGiantState = FrostGiant.FrostGiantStateType.Stopped;

            id = 666;
        }

        /// <summary>
        /// Starts a 1000 ms Smashing phase with screen shake. While it lasts, Update stuns the
        /// player on any frame they are not jumping. When it ends, the shake stops and a 3000 ms
        /// Stopped pause follows.
        /// </summary>
        public void SmashGround()
        {
            GaltaVikGame.PlaySFX("GroundPound");
            frostGiantState = FrostGiant.FrostGiantStateType.Smashing;
            FieldScreen.ShakeScreen = true;
            stateTimer.Play(1000f);
        }

        /// <summary>
        /// Ends the ice drop spell, restores level music, stops the shake and disables the breath
        /// projectile.
        /// </summary>
        protected override void OnDeath()
        {
            iceDrop.EndSpell();
            FieldScreen.PlayLevelMusic();
            FieldScreen.ShakeScreen = false;

            projectiles[0].Enabled = false;
            
        }

        public override void Update(GameTime gameTime)
        {
            // The recovery timer, projectiles and spell advance before the Dead check, so a breath
            // already in flight keeps moving after the boss dies.
            if (damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            UpdateProjectiles(gameTime);

            iceDrop.Update(gameTime);

            // Once Dead, each frame ends the spell, forces both hands Dead and skips all other
            // boss logic.
            if (currentStateType == AvatarStateType.Dead)
            {
                iceDrop.EndSpell();
                leftHand.ChangeState(AvatarStateType.Dead);
                rightHand.ChangeState(AvatarStateType.Dead);
                return;
            }

            // Both hands copy the giant's avatar state before that state updates. A state that
            // forbids movement ends the frame here, except TakingDamage, which lets the phase
            // logic continue.
            if (CurrentState != null)
            {
                
                leftHand.ChangeState(currentStateType);
                rightHand.ChangeState(currentStateType);

                CurrentState.Update(gameTime);

                if (currentStateType != AvatarStateType.TakingDamage && CurrentState != null && !CurrentState.AllowMovement)
                {
                    return;
                }
            }

            stateTimer.Update(gameTime);

            if (stateTimer.Complete)
            {
                if (frostGiantState == FrostGiantStateType.Stopped)
                {
                    frostGiantState = FrostGiantStateType.Moving;
                    stateTimer.Play(1000f);
                }
                else if (frostGiantState == FrostGiantStateType.Moving)
                {
                    // The checks run in the order 3, 5, 7, so a count divisible by several takes
                    // the first match. A count of 15 or 21 gives breath, 5, 10 or 35 give smash,
                    // and 7, 14 or 28 give cast; any other count returns to Stopped.
                    moveCounter++;

                    if (moveCounter % 3 == 0)
                    {
                        frostGiantState = FrostGiantStateType.OpeningMouth;
                        stateTimer.Play(1000f);
                    }
                    else if (moveCounter % 5 == 0)
                    {
                        frostGiantState = FrostGiantStateType.PreparingGroundSmash;
                        // The long timer holds the giant in this phase. Update has no branch for
                        // its completion; SmashGround moves it on to Smashing.
                        stateTimer.Play(99999f);
                    }
                    else if (moveCounter % 7 == 0)
                    {
                        // Both hands get ResetState(1000) while the giant waits 1500 ms; the spell
                        // fires only after both report ReadyToCast.
                        stateTimer.Play(1500f);
                        frostGiantState = FrostGiantStateType.Casting;
                        leftHand.ResetState(1000f);
                        rightHand.ResetState(1000f);
                    }
                    else
                    {
                        frostGiantState = FrostGiantStateType.Stopped;
                        stateTimer.Play(1000f);
                    }
                    // Every end of a Moving step shakes the screen and plays a sound, whatever
                    // phase follows. The lower branch switches the shake off once the next phase's
                    // stateTimer.Counter passes 250.
                    FieldScreen.ShakeScreen = true;
                    GaltaVikGame.PlaySFX("DoorOpened");
                }
                else if (frostGiantState == FrostGiantStateType.OpeningMouth)
                {
                    frostGiantState = FrostGiantStateType.Breathing;
                    stateTimer.Play(2000f);
                    GaltaVikGame.PlaySFX("FrostGiantBreath");
                    // The breath starts 48 pixels below the giant's position and is fired straight
                    // down with direction (0, 1.5).
                    projectiles[0].Position = new Vector2(this.Position.X, this.Position.Y + 48);
                    projectiles[0].Arm();
                    projectiles[0].Direction = new Vector2(0f, 1.5f);
                    projectiles[0].ResetTimer();
                }
                else if (frostGiantState == FrostGiantStateType.Breathing)
                {
                    frostGiantState = FrostGiantStateType.Stopped;
                    stateTimer.Play(3000f);
                }
                else if (frostGiantState == FrostGiantStateType.Smashing)
                {
                    FieldScreen.ShakeScreen = false;
                    frostGiantState = FrostGiantStateType.Stopped;
                    stateTimer.Play(3000f);
                }
                else if (frostGiantState == FrostGiantStateType.Casting)
                {
                    // If either hand is not ready, the phase stays Casting and nothing here
                    // restarts the timer.
                    if (leftHand.ReadyToCast && rightHand.ReadyToCast)
                    {
                        Vector2 target = FieldScreen.Player.Position;
                        // Centres the drop horizontally over the player and raises it above the
                        // player's head. For a 64-wide drop, a 32-wide player at x 200 gives X =
                        // 200 - 16 = 184.
                        target.X -= (iceDrop.SpriteWidth - FieldScreen.Player.SpriteWidth) / 2f;
                        target.Y -= (iceDrop.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);
                        leftHand.ResetState(5000f);
                        rightHand.ResetState(5000f);
                        iceDrop.BeginSpell(10, Position, target);
                        frostGiantState = FrostGiantStateType.Stopped;
                        stateTimer.Play(5000f);
                    }
                }
            }


            // While Moving, the giant shifts one pixel per update and reverses beyond 96 pixels
            // from birthPosition. It also hops along a sine arc whose peak is 128 / 32 = 4 pixels:
            // at CounterPercent 0.5 it is 4 pixels above birth Y, and at 0 or 1 it is back on it.
            if (frostGiantState == FrostGiantStateType.Moving)
            {
                if (moveLeft)
                {
                    position.X -= 1f;
                }
                else
                {
                    position.X += 1f;
                }


                if (Position.X - birthPosition.X > 96f)
                {
                    moveLeft = true;
                }
                else if (birthPosition.X - Position.X > 96f)
                {
                    moveLeft = false;
                }

                position.Y = birthPosition.Y - (float)System.Math.Sin(stateTimer.CounterPercent * System.Math.PI) * 128f / 32f;
            }
            else if (frostGiantState != FrostGiantStateType.Smashing)
            {
                if (FieldScreen.ShakeScreen && stateTimer.Counter > 250f)
                {
                    FieldScreen.ShakeScreen = false;
                }
            }
            // The hands sync again here, which also covers frames where CurrentState was null and
            // the earlier sync was skipped.
            leftHand.ChangeState(currentStateType);
            rightHand.ChangeState(currentStateType);
            

            if (currentStateType == AvatarStateType.Dead || currentStateType == AvatarStateType.Dying)
            {
                return;
            }

            // Any frame of Smashing where the player is not jumping stuns them and sets
            // moveCounter to 6. The next completed move makes it 7, which falls through 3 and 5
            // and selects Casting.
            if (frostGiantState == FrostGiantStateType.Smashing && !FieldScreen.Player.Jumping)
            {
                FieldScreen.Player.ChangeState(AvatarStateType.Stunned);
                moveCounter = 6;
            }

            UpdateSpriteSheetPosition(gameTime);

            
        }

        /// <summary>
        /// Picks the frame x offset: 0 by default, 128 during the second half of each AnimLength
        /// cycle while OpeningMouth, and 64 whenever TakingDamage, which overrides the mouth frame.
        /// With AnimLength 400, the mouth frame shows once animTimer passes 200 and until it wraps.
        /// </summary>
        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            spriteSheetX = 0;
            spriteSheetY = 0;

            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;

            if (frostGiantState == FrostGiantStateType.OpeningMouth)
            {
                animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;
                if (animTimer > AnimLength / 2f)
                {
                    spriteSheetX = 128;
                }
            }

            if (currentStateType == AvatarStateType.TakingDamage)
            {
                spriteSheetX = 64;
            }
        }

        public override int TakeDamage(Attack attack)
        {
            return base.TakeDamage(attack);
        }

        /// <summary>
        /// The body is centred against a 64-pixel frame and dropped 16 pixels. A 192-wide body
        /// shifts 64 pixels left, and the division is integer.
        /// </summary>
        public override void PreMapDraw(GameTime gameTime)
        {
            if (currentStateType != AvatarStateType.Dead)
            {
                Vector2 pos = this.Position;
                pos.X -= (body.Width - 64) / 2;
                pos.Y += 16;
                FieldScreen.SpriteBatch.Draw(body, pos, new Color(new Vector4(opacity)));
            }

            // While Dying, Draw returns at once, so the head and hands are drawn here, and the
            // hands are also updated here.
            if (currentStateType == AvatarStateType.Dying)
            {
                base.Draw(gameTime);
                leftHand.Update(gameTime);
                rightHand.Update(gameTime);
                leftHand.DrawHand();
                rightHand.DrawHand();
            }
            base.PreMapDraw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (currentStateType == AvatarStateType.Dying)
            {
                return;
            }

            // drawOffset is added only for the base draw and removed right after, so Position is
            // left unchanged.
            Position += drawOffset;
            base.Draw(gameTime);
            Position -= drawOffset;

            if (currentStateType != AvatarStateType.Dead)
            {
                leftHand.DrawHand();
                rightHand.DrawHand();
            }
        }
    }
}

/*
 * Runs a boss through a timer-driven state machine. It starts submerged and hidden, then rises
 * while flickering. After that it swims between waypoints, and after each idle pause it picks a
 * tentacle sweep, a water spell or an ink volley before swimming on. Update advances the shared
 * timer and the per-state logic, while UpdateSpriteSheetPosition picks frames and also drives the
 * ink volley's spawn, launch and finish from frame changes. Attacks are projectiles in one
 * inherited list laid out by LoadContent: large tentacles at 0–3, ink balls at 4–6, then the water
 * spell's projectiles.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Spells;
using GaltaVik;

namespace GaltaVik.Bosses
{
    class Kraken : Enemy
    {
        /// <summary>
        /// Single countdown shared by the Submerged, Rising, Idle and CastingWater states; Update
        /// only checks Complete in those states, so every transition into one of them restarts it
        /// with Play.
        /// </summary>
        Timer timer = new Timer();
        /// <summary>
        /// Starting state: Draw skips everything while Submerged, and the first timer completion
        /// (started in Initialize) switches to Rising.
        /// </summary>
        private KrakenState krakenState = KrakenState.Submerged;

        private Vector2 targetPosition;
        /// <summary>
        /// Index into FieldScreen.Waypoints of the current swim target; GetNextPosition keeps it in
        /// 2–8, and idling at waypoint 2 is what allows tentacle and water attacks.
        /// </summary>
        private int targetWaypoint = 3;
        /// <summary>
        /// Pixels moved per Update while swimming, and also the arrival tolerance, so the kraken
        /// stops within one step of the target rather than exactly on it.
        /// </summary>
        private float moveSpeed = 1.66f;
        private float idleLength = 1000f;
        /// <summary>
        /// Fixed for a whole swim leg: StartSwimming sets it to the unit vector toward
        /// targetPosition scaled by moveSpeed.
        /// </summary>
        private Vector2 velocity = new Vector2(1, 0);
        private int[] risingAnimSequence = new int[] { 0, 1, 2, 3 };
        /// <summary>
        /// The repeated 1 holds that frame for two slots between spawning and launching the ink; in
        /// the 2000 ms ink cycle each entry lasts 400 ms.
        /// </summary>
        private int[] inkFireAnimSequence = new int[] { 0, 1, 1, 2, 3 };
        private int[] defaultAnimSequence = new int[] { 0, 1, 2, 3 };
        private int[] castingAnimSequence = new int[] { 1, 2};
        /// <summary>
        /// A full extend-and-retract swing; value 1 is followed by 0 only at its end, which Update
        /// uses to detect a finished swing.
        /// </summary>
        private int[] largeTentacleAnimSequence = new int[] { 0, 1, 2, 3, 4, 4, 3, 2, 1, 0 };
        private int[] largeTentacleCastingAnimSequence = new int[] { 0, 1};

        /// <summary>
        /// Positions of the eight small tentacles relative to the kraken's Position, filled in
        /// LoadContent.
        /// </summary>
        private Vector2[] tentacleOffsets = new Vector2[8];
        /// <summary>
        /// Anchor offsets for the four large tentacles; index i pairs with projectiles[i].
        /// </summary>
        private Vector2[] largeTentacleOffsets = new Vector2[4];
        /// <summary>
        /// Source X per small tentacle, recomputed each frame in UpdateSpriteSheetPosition and read
        /// by Draw.
        /// </summary>
        private int[] tentacleSpriteSheetX = new int[8];

        /// <summary>
        /// Per-tentacle clocks kept in [0, tentacleAnimLength) by Update's modulo, staggered in
        /// LoadContent.
        /// </summary>
        private float[] tentacleAnimTimers = new float[8];
        private float tentacleAnimLength = 750f;
        private int largeTentacleAnimLength = 750;
        private int risingAnimLength = 1500;
        /// <summary>
        /// Cycle length used by Update's modulo and by frame selection: 2000 ms in the ink attack,
        /// the rise duration while rising, otherwise the inherited value.
        /// </summary>
        protected override float AnimLength
        {
            get 
            {
                if (krakenState == KrakenState.InkAttack)
                    return 2000f;
                else if (krakenState == KrakenState.Rising)
                    return risingAnimLength;
                else
                    return base.AnimLength;
            }
        }


        private SpriteSheet smallTentacle1;
        private SpriteSheet smallTentacle2;

        private enum KrakenState
        {
            Idle = 1,
            Swimming = 2,
            TentacleAttack = 3,
            InkAttack = 4,
            CastingWater = 5,
            Rising = 6,
            Submerged = 7
        };

        /// <summary>
        /// Swings done in the current tentacle attack; values 0–3 select the active tentacle, and
        /// reaching 4 ends the attack.
        /// </summary>
        private int attackingTentacle = 0;
        /// <summary>
        /// Index (not value) into the current animation sequence from the last frame, compared with
        /// the new index to detect ink-attack frame changes.
        /// </summary>
        private int previousFrame = 0;
        /// <summary>
        /// Created in LoadContent; its projectiles are appended to this enemy's list, and
        /// UpdateProjectiles updates it with the kraken's position.
        /// </summary>
        private AttackSpell waterSpell;

        public override bool IsBoss
        {
            get { return true; }
        }

        public Kraken(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[70])
        {
            // How long StartWaterSpell waits, with the tentacles wobbling, before CastWaterSpell
            // fires.
            castingTimerLength = 3500f;
        }

        public override void LoadContent()
        {
            // Each small tentacle sheet is cut into four equal-width frames in one row, matching
            // the four entries of defaultAnimSequence that animate them.
            Texture2D smallTentacleSheet = FieldScreen.Content.Load<Texture2D>("EnemySprites//SmallTentacleSheet1");
            smallTentacle1 = new SpriteSheet(smallTentacleSheet, smallTentacleSheet.Width / 4, smallTentacleSheet.Height);
            smallTentacleSheet = FieldScreen.Content.Load<Texture2D>("EnemySprites//SmallTentacleSheet2");
            smallTentacle2 = new SpriteSheet(smallTentacleSheet, smallTentacleSheet.Width / 4, smallTentacleSheet.Height);

            tentacleOffsets[0] = new Vector2(-24, 28);
            tentacleOffsets[1] = new Vector2(48, 28);
            tentacleOffsets[2] = new Vector2(58, 54);
            tentacleOffsets[3] = new Vector2(-44, 54);
            tentacleOffsets[4] = new Vector2(-44, 80);
            tentacleOffsets[5] = new Vector2(48, 80);
            tentacleOffsets[6] = new Vector2(20, 96);
            tentacleOffsets[7] = new Vector2(-12, 96);

            largeTentacleOffsets[0] = new Vector2(-130, -64);
                largeTentacleOffsets[1] = new Vector2(80, -64);
                largeTentacleOffsets[2] = new Vector2(108, 24);
                largeTentacleOffsets[3] = new Vector2(-150, 16);

            for (int i = 0; i < 8; i++)
            {
                // Staggers the clocks by 750 / 8 = 93.75 ms each, so tentacle 4 starts at 375 ms,
                // half a cycle after tentacle 0, and they don't move in unison.
                tentacleAnimTimers[i] = i * tentacleAnimLength / 8;
            }

            
            //large tentacles
            Texture2D largeTentacleSheet = FieldScreen.Content.Load<Texture2D>("EnemySprites//LargeTentacleSheet");
            // Five columns by two rows; largeTentacleAnimSequence values run 0–4 across the
            // columns.
            SpriteSheet largeTentacleSpriteSheet = new SpriteSheet(largeTentacleSheet, largeTentacleSheet.Width / 5, largeTentacleSheet.Height / 2);
            // Other methods index the large tentacles as projectiles[0..3] and the ink balls as
            // [4..6], so these loops must keep this order and come before the water spell
            // projectiles.
            for (int i = 0; i < 4; i++)
            {
                Projectile tentacle = new Projectile(FieldScreen);
                tentacle.SpriteSheet = largeTentacleSpriteSheet;
                tentacle.SpriteSheetX = 0;
                tentacle.AnimSequence = largeTentacleAnimSequence;
                tentacle.AnimLength = largeTentacleAnimLength;
                tentacle.Enabled = false;
                tentacle.Flicker = false;
                tentacle.Position = largeTentacleOffsets[i];
                // Tentacles 1 and 2 have positive X offsets, on the kraken's right, and are
                // mirrored.
                if (i == 1 || i == 2)
                    tentacle.RotationEffect = SpriteEffects.FlipHorizontally;
                // Offsets become absolute using the load-time Position; StartTentacleAttack
                // recomputes them from the current Position.
                tentacle.Position += Position;
                projectiles.Add(tentacle);
            }

            //ink balls
            Texture2D inkBallSheet = FieldScreen.Content.Load<Texture2D>("SpellSprites//KrakenInkShot");
            SpriteSheet inkBallSpriteSheet = new SpriteSheet(inkBallSheet, inkBallSheet.Width / 5, inkBallSheet.Height);
            for (int i = 0; i < 3; i++)
            {
                Projectile inkBall = new Projectile(FieldScreen);
                inkBall.SpriteSheet = inkBallSpriteSheet;
                inkBall.SpriteSheetX = 0;
                inkBall.AnimFrames = 5;
                inkBall.AnimLength = largeTentacleAnimLength;
                inkBall.Enabled = false;
                inkBall.Flicker = false;
                inkBall.Attack = new Attack(100, Vector2.Zero, Element.None, DamageType.Phyicical);
                inkBall.AilmentType = AilmentType.Dark;
                inkBall.AilmentChance = 1f;
                projectiles.Add(inkBall);
            }

            // Its projectiles are appended after the ink balls, so they start at index 7.
            waterSpell = (AttackSpell)GaltaVikGame.SpellList[11].CreateInstance();
            for (int i = 0; i < waterSpell.Projectiles.Count; i++)
            {
                projectiles.Add(waterSpell.Projectiles[i]);
            }

            base.LoadContent();
        }

        public override void Initialize()
        {
            // Picks a first target now, but StartSwimming after the rise picks again; e.g.
            // waypoint 3 becomes 4 here, then 5 on the first swim unless a detour to 2 is rolled.
            GetNextPosition();
            timer.Play(idleLength);

            base.Initialize();
        }

        public override int TakeDamage(Attack attack)
        {
            int damage = base.TakeDamage(attack);
            if (currentStateType == AvatarStateType.Dying)
            {
                // Once this hit leaves the kraken dying, the large tentacles and any ink balls
                // still at zero Direction (spawned, not launched) are disabled; ink balls already
                // in flight keep going.
                for (int i = 0; i < 7; i++)
                {
                    if (projectiles[i].Direction == Vector2.Zero)
                    {
                        projectiles[i].Enabled = false;
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// Opens the casting window: the tentacles appear with the two-frame casting loop and the
        /// shared timer runs castingTimerLength. Update wobbles them meanwhile and calls
        /// CastWaterSpell when the timer completes.
        /// </summary>
        private void StartWaterSpell(GameTime gameTime)
        {
            krakenState = KrakenState.CastingWater;
            timer.Play(castingTimerLength);

            for (int i = 0; i < 4; i++)
            {
                projectiles[i].AnimSequence = largeTentacleCastingAnimSequence;
                projectiles[i].ArmInert();
                projectiles[i].Enabled = true;
                projectiles[i].ResetTimer();
            }
        }

        /// <summary>
        /// Runs when the casting timer completes: it hides the tentacles, turns toward the player
        /// and starts the spell. Update calls StartSwimming right after, so the spell plays out
        /// while the kraken moves.
        /// </summary>
        private void CastWaterSpell(GameTime gameTime)
        {
            for (int i = 0; i < 4; i++)
            {
                projectiles[i].Enabled = false;
            }

            //check our position relative to the player
            float dy = FieldScreen.Player.Position.Y - Position.Y;
            // Example: kraken Y 100 and player Y 300 give dy 200, so the cast goes Down; with
            // player Y 200 the side check decides.
            if (dy > 140) //if we're way above the player, we can cast straight down
                Direction = AvatarDirection.Down;
            else if (FieldScreen.Player.Position.X > Position.X) //faces right
                Direction = AvatarDirection.Right;
            else //faces left
                Direction = AvatarDirection.Left;

            waterSpell.BeginSpell(3, this, Position, gameTime);
        }

        /// <summary>
        /// Always picks a new waypoint first so the velocity points at it. Example: from (0,0)
        /// toward (30,40), the unit vector (0.6,0.8) times 1.66 gives (0.996,1.328) per Update.
        /// </summary>
        private void StartSwimming()
        {
            GetNextPosition();
            velocity = targetPosition - Position;
            velocity.Normalize();
            velocity *= moveSpeed;

            krakenState = KrakenState.Swimming;
        }

        /// <summary>
        /// Re-anchors all four tentacles to the current Position, since the kraken has moved since
        /// load, then starts the first swing; Update chains the rest.
        /// </summary>
        private void StartTentacleAttack()
        {
            attackingTentacle = 0;
            for (int i = 0; i < 4; i++)
            {
                projectiles[i].Position = Position + largeTentacleOffsets[i];
            }
            krakenState = KrakenState.TentacleAttack;

            StartCurrentTentacle();
        }

        private void StartCurrentTentacle()
        {
            GaltaVikGame.PlaySFX("KrakenTentacle");
            // Each swing gets a fresh Attack from enemyType.Attack, and the timer and sequence are
            // reset so it plays from its first frame.
            projectiles[attackingTentacle % 4].Attack = new Attack(enemyType.Attack, Vector2.Zero, Element.None, DamageType.Phyicical);
            projectiles[attackingTentacle % 4].Enabled = true;
            projectiles[attackingTentacle % 4].Arm();
            projectiles[attackingTentacle % 4].ResetTimer();
            projectiles[attackingTentacle % 4].AnimSequence = largeTentacleAnimSequence;
        }

        /// <summary>
        /// Only sets up the state: the spawn, the launch and the return to swimming are triggered
        /// from UpdateSpriteSheetPosition as the ink sequence advances.
        /// </summary>
        private void StartInkAttack()
        {
            krakenState = KrakenState.InkAttack;
            // Zeroing both makes the cycle start at index 0, so the 0-to-1 spawn transition fires
            // on the way in.
            animTimer = 0;
            previousFrame = 0;
        }

        /// <summary>
        /// Places all three ink balls together, stationary and flickering on a single frame, at a
        /// mouth position chosen from where the player is relative to the sprite center.
        /// </summary>
        private void SpawnInkBall()
        {
            Vector2 krakenToPlayer = FieldScreen.Player.Position - (Position + new Vector2(spriteWidth/2, spriteHeight/2));
            for (int i = 0; i < 3; i++)
            {
                Projectile projectile = projectiles[4 + i];
                // Sideways only when the horizontal gap is more than twice the vertical one:
                // player offset (200, 50) fires sideways (200 > 100), while (120, 80) fires
                // downward (120 < 160).
                if (Math.Abs(krakenToPlayer.X) > Math.Abs(krakenToPlayer.Y)*2)
                {
                    projectile.Rotation = 0;
                    projectile.RotationEffect = SpriteEffects.None;
                    if (krakenToPlayer.X > 0)
                    {
                        projectile.RotationEffect = SpriteEffects.FlipHorizontally;
                        projectile.Position = Position + new Vector2(24, 72);
                    }
                    else
                        projectile.Position = Position + new Vector2(0, 72);
                }
                else
                {
                    projectile.RotationEffect = SpriteEffects.None;
                    // Downward shots are rotated; a Rotation of 0 is how LaunchInkBall tells the
                    // sideways case apart.
                    projectile.Rotation = MathHelper.ToRadians(-90);
                    projectile.Position = Position + new Vector2(10, 92);
                }
                projectile.Flicker = true;
                // Zero Direction keeps the ball in place until launch and marks it as unlaunched
                // for TakeDamage.
                projectile.Direction = Vector2.Zero;
                projectile.Enabled = true;
                projectile.AnimFrames = 1;
                projectile.ResetTimer();
            }
        }

        /// <summary>
        /// Sends the three waiting balls out in a fan: downward by default, remapped to a sideways
        /// fan when SpawnInkBall left them unrotated.
        /// </summary>
        private void LaunchInkBall()
        {
            GaltaVikGame.PlaySFX("InkSpell");
            for (int i = 0; i < 3; i++)
            {
                Projectile projectile = projectiles[4 + i];
                projectile.Arm();
                projectile.Flicker = false;
                projectile.AnimFrames = 5;
                projectile.ResetTimer();

                // Base fan: straight down, down-right and down-left, all with Y speed 2.
                if (i == 0)
                    projectile.Direction = new Vector2(0, 2f); //middle shot
                if (i == 1)
                    projectile.Direction = new Vector2(2f, 2f); //right
                else if (i == 2)
                    projectile.Direction = new Vector2(-2f, 2f); //left

                // The old X component becomes the new Y, turning the fan sideways: facing left,
                // ball 1's (2, 2) becomes (-3, 2) and ball 0's (0, 2) becomes (-3, 0).
                if (projectile.Rotation == 0) //shot is facing left or right
                {
                    if (projectile.RotationEffect == SpriteEffects.None)//shot is facing left
                        projectile.Direction = new Vector2(-3, projectile.Direction.X);
                    else
                        projectile.Direction = new Vector2(3f, projectile.Direction.X);
                }
            }
        }

        /// <summary>
        /// Projectiles update first, even while another avatar state is active. With such a state,
        /// only that state updates, and the AI and frame selection are skipped.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateProjectiles(gameTime);
            if (damageRecoveryTimer.Running)
                damageRecoveryTimer.Update(gameTime);
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);
                return;
            }
            else
            {
                if (currentStateType == AvatarStateType.Dead)
                    return;
                // Wraps by the current state's AnimLength; a state change later in this Update can
                // leave animTimer above the new length, which UpdateSpriteSheetPosition clamps.
                animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

                for (int i = 0; i < 8; i++)
                {
                    tentacleAnimTimers[i] = (tentacleAnimTimers[i] + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % tentacleAnimLength;
                }

                timer.Update(gameTime);
                // Timed states advance only once the shared timer completes. The ink attack has no
                // branch here because frame changes drive it. Swimming, TentacleAttack and
                // CastingWater do their per-frame work in the branch below.
                if ((krakenState == KrakenState.Idle || krakenState == KrakenState.CastingWater || krakenState == KrakenState.Rising || krakenState == KrakenState.Submerged) && timer.Complete)
                {
                    if (krakenState == KrakenState.Idle)
                    {
                        // Waypoint 2 is the only spot for tentacle and water attacks; idling
                        // anywhere else starts the ink attack.
                        if (targetWaypoint == 2)
                        {
                            //check our position relative to the player
                            float dy = FieldScreen.Player.Position.Y - Position.Y;
                            if (dy > 140) //if we're way above the player, we can cast straight down
                                StartWaterSpell(gameTime);
                            else
                            {
                                // With the player not far below, the split is 80% tentacle sweep
                                // and 20% water spell.
                                if (GaltaVikGame.Random.NextDouble() < .8)
                                {
                                    StartTentacleAttack();
                                }
                                else
                                {
                                    StartWaterSpell(gameTime);
                                }
                            }
                        }
                        else
                        {
                            StartInkAttack();
                        }
                    }
                    else if (krakenState == KrakenState.CastingWater)
                    {
                        CastWaterSpell(gameTime);
                        StartSwimming();
                    }
                    else if (krakenState == KrakenState.Submerged)
                    {
                        // Restarting animTimer makes the rise animation play once over the same
                        // 1500 ms the timer counts.
                        animTimer = 0;
                        krakenState = KrakenState.Rising;
                        timer.Play(risingAnimLength);
                    }
                    else if (krakenState == KrakenState.Rising)
                    {
                        // The screen shake and the Earth2 sound end together with the rise.
                        FieldScreen.ShakeScreen = false;
                        GaltaVikGame.StopSFX("Earth2");
                        StartSwimming();
                    }
                }
                else if (krakenState != KrakenState.Idle)
                {
                    if (krakenState == KrakenState.TentacleAttack)
                    {
                        // A swing is over when the tentacle's frame steps from 1 to 0. Then the
                        // next tentacle starts, or after four swings the kraken swims off.
                        if (projectiles[attackingTentacle % 4].CurrentFrame == 0 && projectiles[attackingTentacle % 4].PreviousFrame == 1)
                        {
                            projectiles[attackingTentacle % 4].Enabled = false;
                            attackingTentacle++;
                            if (attackingTentacle < 4)
                            {
                                StartCurrentTentacle();
                            }
                            else
                            {
                                StartSwimming();
                            }
                        }
                    }
                    else if (krakenState == KrakenState.Swimming)
                    {
                        Vector2 distVec = targetPosition - Position;
                        // Position is not snapped to the target, so the kraken may stop up to
                        // moveSpeed short of it.
                        if (distVec.Length() <= moveSpeed)
                        {
                            krakenState = KrakenState.Idle;
                            timer.Play(idleLength);
                        }
                        else
                        {
                            Position += velocity;
                        }
                    }
                    else if (krakenState == KrakenState.CastingWater)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Vector2 wobbleOffset = new Vector2(0, 1) * 4;
                            // Each tentacle circles on a 4 px radius at an angle of 10π times
                            // CounterPercent, five turns per unit of progress; tentacles 0 and 3,
                            // on the left, mirror X so they turn the other way.
                            wobbleOffset = Vector2.Transform(wobbleOffset, Matrix.CreateRotationZ((float)(Math.PI * 10 * timer.CounterPercent)));
                            if (i == 0 || i == 3)
                                wobbleOffset.X *= -1;
                            projectiles[i].Position = Position + largeTentacleOffsets[i] + wobbleOffset;
                        }
                    }
                }
            }

            // Runs after this Update's state changes, so the frames and any ink-attack triggers
            // reflect the new state.
            UpdateSpriteSheetPosition(gameTime);
        }

        /// <summary>
        /// Stops the boss's ongoing effects: it ends the water spell, restores the level music and
        /// stops the WaterFall sound.
        /// </summary>
        protected override void OnDeath()
        {
            waterSpell.EndSpell();
            FieldScreen.PlayLevelMusic();
            GaltaVikGame.StopSFX("WaterFall");
        }

        /// <summary>
        /// Besides choosing frames, this method drives the ink attack, so it must run on every
        /// Update while that state is active.
        /// </summary>
        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            //avatar animation
            spriteSheetX = 0;
            spriteSheetY = 0;
            weaponSpriteSheetX = 0;
            weaponSpriteSheetY = 0;

            // Row 1 is the default body row; ink and casting move to row 2, and rising uses row 0.
            spriteSheetY = SpriteHeight;

            int[] animSequence = defaultAnimSequence;
            if (krakenState == KrakenState.InkAttack)
                animSequence = inkFireAnimSequence;
            else if (krakenState == KrakenState.CastingWater)
                animSequence = castingAnimSequence;
            else if (krakenState == KrakenState.Rising)
                animSequence = risingAnimSequence;
            // Maps animTimer linearly onto the sequence; Math.Min covers animTimer running past
            // AnimLength right after a state change. Example: the ink attack at 1300 ms gives 5 *
            // 1300 / 2000 = 3.25, index 3, value 2.
            int i = (int)Math.Min(animSequence.Length - 1, animSequence.Length * animTimer / AnimLength);

            if (krakenState == KrakenState.InkAttack)
            {
                spriteSheetY += SpriteHeight;
                // Value changes drive the volley: 0 to 1 at 400 ms spawns, 1 to 2 at 1200 ms
                // launches, and the wrap from 3 back to 0 at 2000 ms ends the attack; the step
                // from index 1 to 2 keeps value 1 and triggers nothing.
                if(animSequence[i] == 2 && animSequence[previousFrame] == 1)
                {
                    LaunchInkBall();
                }
                else if (animSequence[i] == 1 && animSequence[previousFrame] == 0)
                {
                    SpawnInkBall();
                }
                else if (animSequence[i] == 0 && animSequence[previousFrame] == 3)
                {
                    StartSwimming();
                }
            }
            else if (krakenState == KrakenState.CastingWater)
            {
                spriteSheetY += SpriteHeight;
            }
            else if (krakenState == KrakenState.Rising)
            {
                spriteSheetY = 0;
            }
            previousFrame = i;    
            spriteSheetX = animSequence[i] * SpriteWidth;

            for (int j = 0; j < 8; j++)
            {
                // The clocks stay below 750, so this index is 0–3; e.g. 400 ms gives 4 * 400 / 750
                // = 2.13, index 2. Both sheets are stepped by smallTentacle1's frame width.
                i = (int)(defaultAnimSequence.Length * tentacleAnimTimers[j] / tentacleAnimLength);
                tentacleSpriteSheetX[j] = defaultAnimSequence[i] * smallTentacle1.SpriteWidth;
            }

        }

        /// <summary>
        /// Steps to the next waypoint in 2–8, wrapping 8 back to 2, and from any waypoint but 2
        /// detours to 2 with a one-in-three chance. Example: 8 gives 9 % 9 = 0, raised to 2; 5
        /// gives 6, or 2 on a detour. The target is the waypoint bounds' top-left corner.
        /// </summary>
        public void GetNextPosition()
        {
            int x = (targetWaypoint + 1) % 9;
            if (x < 2)
                x = 2;
            if (targetWaypoint != 2 && GaltaVikGame.Random.NextDouble() < .33)
                x = 2;
            targetWaypoint = x;
            targetPosition = new Vector2(FieldScreen.Waypoints[targetWaypoint].Bounds.X, FieldScreen.Waypoints[targetWaypoint].Bounds.Y);
        }

        /// <summary>
        /// The water spell follows the kraken's current Position and is updated before the base
        /// projectiles.
        /// </summary>
        protected override void UpdateProjectiles(GameTime gameTime)
        {
            if (waterSpell.Running)
                waterSpell.Update(Position, gameTime);

            base.UpdateProjectiles(gameTime);
        }

        /// <summary>
        /// Submerged draws nothing at all. While rising, the small tentacles are drawn only on
        /// flicker-on frames, and once dead only base.Draw runs.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (krakenState == KrakenState.Submerged) //don't draw enemy if submerged
                return;

            if (currentStateType != AvatarStateType.Dead)
            {
                if (krakenState != KrakenState.Rising || FieldScreen.GaltaVikGame.FlickerOn)
                {
                    // A non-white tint restarts the batch with the colorize effect, so the small
                    // tentacles get a 30% color-burn blend of that color.
                    if (color != Color.White)
                    {
                        FieldScreen.SpriteBatch.End();

                        FieldScreen.BeginSpriteBatch(colorize, BlendState.AlphaBlend);
                        colorize.CurrentTechnique = colorize.Techniques["Colorize"];
                        colorize.Parameters["xColor"].SetValue(color.ToVector4());
                        colorize.Parameters["xColorPercent"].SetValue(.3f);
                        colorize.Parameters["xBlendMode"].SetValue((int)BlendModes.ColorBurn);
                        colorize.CurrentTechnique.Passes[0].Apply();
                    }

                    Rectangle tentacleRectangle = new Rectangle(0, 0, smallTentacle1.SpriteWidth, smallTentacle1.SpriteHeight);
                    for (int i = 0; i < 8; i++)
                    {
                        tentacleRectangle.X = tentacleSpriteSheetX[i];
                        SpriteSheet texture = smallTentacle1;
                        // Even-numbered tentacles use the second sheet and odd ones the first.
                        if (i % 2 == 0)
                            texture = smallTentacle2;
                        FieldScreen.SpriteBatch.Draw(texture.Texture, Position + tentacleOffsets[i], tentacleRectangle, Color.White * opacity);
                    }

                    // The batch is always restarted without an effect, so base.Draw does not carry
                    // on with the colorize shader.
                    FieldScreen.SpriteBatch.End();
                    FieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);
                }
            }

            base.Draw(gameTime);
        }
    }
}

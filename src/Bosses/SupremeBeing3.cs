/*
 * Drives a boss enemy through a state machine run by one shared stateTimer and by arrival checks:
 * it patrols six tile waypoints, and each time the patrol timer completes it either casts a spell
 * or breathes a row of fire balls, ending each attack in a one-second pause. After four attacks it
 * swoops across the top waypoint row, flies to a start point and dashes from side to side across
 * the field while asteroids keep falling. Update runs the timer-driven transitions first and the
 * per-frame movement second, then UpdateSpriteSheetPosition picks the sprite row, frame and
 * looping sound from the same state. LoadContent must run before any attack, since fire balls and
 * asteroids are reached by fixed indexes into projectiles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
    class SupremeBeing3 : Enemy
    {
        #region Variable Declarations

        /// <summary>
        /// Restarted whenever it is not playing while the boss flies, and stopped during attacks,
        /// dashes and walking; every use null-checks both sound instances.
        /// </summary>
        private SoundEffectInstance wingSoundInstance;
        /// <summary>
        /// Played only while the boss heads for waypoint 5, the one stretch it walks.
        /// </summary>
        private SoundEffectInstance stepSoundInstance;

        /// <summary>
        /// Moving is the patrol; PreBreathAttack only waits, PreSwoop and PreChaosShift fly to a
        /// start point, and PostSwoop and Pausing are timed holds before the next step.
        /// </summary>
        enum SupremeBeing3State
        {
            Moving,
            Casting,
            PreBreathAttack,
            BreathAttack,
            PostBreathAttack,
            PreSwoop,
            Swoop,
            PostSwoop,
            PreChaosShift,
            ChaosShift,
            Pausing
        }

        /// <summary>
        /// Left unset, so the boss starts in Moving, the enum's first value; it changes only in the
        /// Start, Select, Cast and End methods and in the arrival checks of the Update...State
        /// methods.
        /// </summary>
        private SupremeBeing3State supremeBeing3State;

        //a list of next locations for the avatar to move to
        private Vector2[] waypoints = new Vector2[] {
            new Vector2(3, 17),
            new Vector2(16, 17),
            new Vector2(3, 17),
            new Vector2(16, 17),
            new Vector2(16, 21),
            new Vector2(3, 21)
        };

        /// <summary>
        /// Tile coordinates, scaled by 16 when used: x is -768 or 768 pixels, so each dash target
        /// lies far to the left or right at one of two heights.
        /// </summary>
        private Vector2[] chaosShiftPoints = new Vector2[] {
            new Vector2(-48, 16),
            new Vector2(48, 16),
            new Vector2(-48, 19),
            new Vector2(48, 19)
        };

        /// <summary>
        /// Pixel point (96, 0) once scaled, reached before the first dash.
        /// </summary>
        private Vector2 chaosShiftStartPoint = new Vector2(6, 0);

        //the index of the next waypoint the avatar will head for
        private Vector2 nextChaosShiftPoint;
        /// <summary>
        /// Index of the current patrol target; StartChaosShift resets it to 0, and MoveSpeed and
        /// the sprite code treat 5 as walking.
        /// </summary>
        private int nextWaypoint;

        //a state timer
        private Timer stateTimer = new Timer();

        /// <summary>
        /// Created once in the constructor and reused for every cast; its projectile is added to
        /// projectiles in LoadContent.
        /// </summary>
        private GaltaVik.Spells.HolySpell1 holySpell1;
        /// <summary>
        /// Cast only below half HP, and drawn by this class's Draw.
        /// </summary>
        private GaltaVik.Spells.SelfSpell healSpell;

        //spell cast animation sequence
        private int[] castAnimSequence = new int[] { 0, 1, 2 };
        /// <summary>
        /// Gives sprite rows during a dash, whereas castAnimSequence gives columns.
        /// </summary>
        private int[] chaosShiftAnimSequence = new int[] { 0, 1, 2 };
        /// <summary>
        /// Attacks left before the swoop; SelectAttack post-decrements it, so from 4 the boss makes
        /// four attacks and swoops on the fifth selection.
        /// </summary>
        private int chaosShiftCountdown = 4;

        /// <summary>
        /// Fire balls fill projectiles 1 to 12 and asteroids 13 to 24, which relies on the holy
        /// spell projectile sitting at index 0.
        /// </summary>
        private int fireBallStartIndex = 1;
        private int fireBallCount = 12;
        private int asteroidCount = 12;
        /// <summary>
        /// 1 + 12 = 13 with the counts above.
        /// </summary>
        protected int AsteroidStartIndex { get { return fireBallStartIndex + fireBallCount; } }

        protected override float AnimLength
        {
            get
            {
                // A 500 ms cycle while dashing, so each of the three dash rows shows for about 167
                // ms; Update also wraps animTimer at this length.
                if (supremeBeing3State == SupremeBeing3State.ChaosShift)
                    return 500.0f;

                return base.AnimLength;
            }
        }

        /// <summary>
        /// the movement speed, slower while walking on the lower waypoints
        /// </summary>
        public float MoveSpeed
        {
            get
            {
                // Positions are rounded after every step, so 1.6667 moves 2 pixels per frame (100
                // + 1.67 = 101.67, rounded to 102) and 1.3333 moves 1; the walk to waypoint 5 runs
                // at half flying speed.
                if (nextWaypoint < 5)
                    return 1.6666666f;

                return 1.3333334f;
            }
        }

        private bool intro = true;
        /// <summary>
        /// Dash arrivals so far; reset to 0 when the dashes begin.
        /// </summary>
        private int chaosShiftCount = 0;

        #endregion

        /// <summary>
        ///  Create a new instance of the supreme being
        /// </summary>
        public SupremeBeing3(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[108])
        {
            //load up the HolySpell1
            holySpell1 = (GaltaVik.Spells.HolySpell1)GaltaVikGame.SpellList[1206].CreateInstance();
            healSpell = (GaltaVik.Spells.SelfSpell)GaltaVikGame.SpellList[602].CreateInstance();
        }

        /// <summary>
        /// overide initialize to change the id of the supreme being
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Set after base.Initialize so the base call cannot overwrite it.
            this.id = 666;
        }

        /// <summary>
        /// overide LoadContent to add projectiles
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Added first so that, with an empty list from the base, it lands at index 0 and the
            // fire balls start at 1.
            projectiles.Add(holySpell1.Projectile);

            wingSoundInstance = GaltaVikGame.SoundEffectManager.GetInstance("WingFlap");
            stepSoundInstance = GaltaVikGame.SoundEffectManager.GetInstance("HolyStep");

            Texture2D fireBallSheet = FieldScreen.Content.Load<Texture2D>("SpellSprites//HolyFire");
            // Twelve 32 by 32 fire balls turned a quarter turn, with three 300 ms frames;
            // StartBreathAttack places and enables them.
            for (int l = 0; l < fireBallCount; ++l)
            {
                Projectile p = new Projectile(this.FieldScreen);
                p.SpriteSheet = new SpriteSheet(fireBallSheet, 32, 32);
                p.SpriteSheetX = 0;
                p.SpriteSheetY = 0;
                p.Rotation = -(float)Math.PI / 2.0f;

                p.AnimFrames = 3;
                p.AnimLength = 300;
                p.Attack = new Attack(250, Vector2.Zero, Element.None, DamageType.Phyicical);
                projectiles.Add(p);
            }

            Texture2D[] asteroidSheets = new Texture2D[] {
                FieldScreen.Content.Load<Texture2D>("SpellSprites//asteroid1"),
                FieldScreen.Content.Load<Texture2D>("SpellSprites//asteroid2"),
                FieldScreen.Content.Load<Texture2D>("SpellSprites//asteroid3"),
            };

            // l % 3 cycles the three textures, so asteroids 0, 3, 6 and 9 use the first; each
            // shows its whole texture as one frame, and SpawnAsteroid later replaces the attack
            // and rotation speed set here.
            for (int l = 0; l < asteroidCount; ++l)
            {
                Projectile p = new Projectile(this.FieldScreen);
                p.SpriteSheet = new SpriteSheet(asteroidSheets[l % 3], asteroidSheets[l % 3].Width, asteroidSheets[l % 3].Height);
                p.SpriteSheetX = 0;
                p.SpriteSheetY = 0;
                p.RotationSpeed = 0.1f;
                p.AnimFrames = 1;
                p.Attack = new Attack(100, Vector2.Zero, Element.None, DamageType.Phyicical);
                projectiles.Add(p);
            }
        }

        public override bool IsBoss
        {
            get { return true; }
        }

        /// <summary>
        /// overrides update to implement the boss's AI
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            //update spell
            if (healSpell.Running)
                healSpell.Update(Position, gameTime);

            if (holySpell1.Running)
                holySpell1.Update(gameTime);

            //update the damage Recovery timer
            if (damageRecoveryTimer.Running)
            {
                damageRecoveryTimer.Update(gameTime);
            }

            //update current projectiles
            UpdateProjectiles(gameTime);

            //update current state
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);
                // A dying or dead boss skips the AI, animation and sprite updates below.
                if (this.currentStateType == AvatarStateType.Dying ||
                    this.currentStateType == AvatarStateType.Dead)
                {
                    return;
                }
            }

            // Covers a dead boss with no CurrentState.
            if (currentStateType == AvatarStateType.Dead)
                return;

            //update the animation counter
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

            //update the state timer
            stateTimer.Update(gameTime);

            //if the state timer has completed go to the next state
            if (stateTimer.Complete)
            {
                // Each transition starts the new state's animation at its first frame.
                animTimer = 0.0f;
                if (supremeBeing3State == SupremeBeing3State.Moving)
                {
                    // Patrol time ran out, so the next attack or the swoop begins.
                    SelectAttack(gameTime);
                }
                else if (supremeBeing3State == SupremeBeing3State.PreBreathAttack)
                {
                    StartBreathAttack(gameTime);
                }
                else if (supremeBeing3State == SupremeBeing3State.BreathAttack)
                {
                    EndBreathAttack();
                }
                else if (supremeBeing3State == SupremeBeing3State.Casting)
                {
                    CastSpell(gameTime);
                }
                else if (supremeBeing3State == SupremeBeing3State.Pausing)
                {
                    supremeBeing3State = SupremeBeing3State.Moving;
                    // Back to patrolling for a random 3000 to 5000 ms before the next selection.
                    stateTimer.Play(3000 + 2000.0f * (float)GaltaVikGame.Random.NextDouble());
                }
                else if (supremeBeing3State == SupremeBeing3State.Swoop)
                {
                    StartPostSwoop();
                }
                else if (supremeBeing3State == SupremeBeing3State.PostSwoop)
                {
                    StartChaosShift();
                }
            }
            else if (supremeBeing3State == SupremeBeing3State.BreathAttack)
            {
                // Fire balls follow the boss only on frames where the 5000 ms breath timer has not
                // completed.
                UpdateBreathAttack(gameTime);
            }

            // These states end on arrival rather than on the timer, which is why their timers are
            // set very long.
            if (supremeBeing3State == SupremeBeing3State.Moving)
            {
                //update the movement
                UpdateMoveState(gameTime);
            }
            else if (supremeBeing3State == SupremeBeing3State.PreChaosShift)
            {
                UpdatePreChaosShiftState(gameTime);
            }
            else if (supremeBeing3State == SupremeBeing3State.ChaosShift)
            {
                UpdateChaosShiftState(gameTime);
            }
            else if (supremeBeing3State == SupremeBeing3State.PreSwoop)
            {
                UpdatePreSwoopState(gameTime);
            }
            else if (supremeBeing3State == SupremeBeing3State.Swoop)
            {
                UpdateSwoopState(gameTime);
            }

            // Runs last so the sprite matches any state change made this frame.
            UpdateSpriteSheetPosition(gameTime);
        }

        private void StartSwoop()
        {
            supremeBeing3State = SupremeBeing3State.PreSwoop;
            // Practically no timeout; UpdatePreSwoopState ends this state on arrival.
            stateTimer.Play(999999);
        }

        private void StartPostSwoop()
        {
            supremeBeing3State = SupremeBeing3State.PostSwoop;
            // Nothing moves the boss in PostSwoop, so it hangs at the swoop's end for one second
            // before StartChaosShift.
            stateTimer.Play(1000);
        }

        private void SpawnAsteroid(Projectile projectile)
        {

            // Places the asteroid 0 to 419 px right of waypoint 0 at (48, 272) and 0 to 91 px
            // above it: unary minus binds before %, so -Next() % 92 falls in -91..0. It then falls
            // 4 to 6 px per frame.
            projectile.Position = waypoints[0] * 16 + new Vector2(GaltaVikGame.Random.Next() % 420, -GaltaVikGame.Random.Next() % 92);
            projectile.Direction = new Vector2(0, 4 + GaltaVikGame.Random.Next() % 3);
            projectile.Arm();
            projectile.Enabled = true;
            projectile.Flicker = false;
            projectile.RotationSpeed = 0.010f;
            // Each spawn replaces the 100 damage set in LoadContent with 200.
            projectile.Attack = new Attack(200, Vector2.Zero, Element.None, DamageType.Phyicical);
 
        }

        private void StartChaosShift()
        {
            supremeBeing3State = SupremeBeing3State.PreChaosShift;
            stateTimer.Play(999999);
            // Restarting at waypoint 0 with a fresh countdown of 4 makes the next patrol and
            // attack cycle begin at the first waypoint.
            nextWaypoint = 0;
            chaosShiftCountdown = 4;
        }

        private void SelectAttack(GameTime gameTime)
        {
            // Post-decrement: the value 0 triggers the swoop and leaves -1 until StartChaosShift
            // resets it.
            if (chaosShiftCountdown-- <= 0)
            {
                StartSwoop();
                return;
            }

            // Breath is chosen only while heading for waypoints 0 to 4; on the walk to waypoint 5
            // the boss always casts.
            if (nextWaypoint <= 4)
            {
                if (GaltaVikGame.Random.NextDouble() < 0.5)               
                {
                    supremeBeing3State = SupremeBeing3State.Casting;     
                    stateTimer.Play(castingTimerLength);
                }
                else
                {
                    supremeBeing3State = SupremeBeing3State.PreBreathAttack;
                    // One-second wind-up that shows the casting frames before the breath.
                    stateTimer.Play(1000);
                }
            }
            else
            {
                supremeBeing3State = SupremeBeing3State.Casting;
                stateTimer.Play(castingTimerLength);
            }
            
          
        }

        private void CastSpell(GameTime gameTime)
        {

            Vector2 playerPos = FieldScreen.Player.Position;
            // Centres the spell sprite on the player horizontally and raises the target by half
            // the spell height plus the player's height, aiming above the player.
            playerPos.X -= (holySpell1.SpriteWidth - FieldScreen.Player.SpriteWidth)  / 2.0f;
            playerPos.Y -= (holySpell1.SpriteHeight / 2 + FieldScreen.Player.SpriteHeight);
            holySpell1.SetValue(300);

            // Below half HP the boss heals instead of attacking half the time; otherwise it always
            // casts the holy spell.
            if (HP < MaxHP / 2)
            {
                if (GaltaVikGame.Random.NextDouble() < 0.5)
                {
                    holySpell1.BeginSpell(9, Position, playerPos);
                }
                else
                {
                    healSpell.BeginSpell(5, this, Vector2.Zero, gameTime);
                }   
            }
            else
            {
                holySpell1.BeginSpell(9, Position, playerPos);
            }  

            // Every cast, attack or heal, ends in a one-second pause.
            supremeBeing3State = SupremeBeing3State.Pausing;
            stateTimer.Play(1000);
        }

        private void StartBreathAttack(GameTime gameTime)
        {
            // Lines the fire balls up from the sprite centre, offset by (-24, -16), half a fire
            // ball width apart: with 32 px sprites ball 1 sits at +0 and ball 12 at +176 px.
            for (int l = this.fireBallStartIndex; l < this.fireBallStartIndex + fireBallCount; ++l)
            {
                projectiles[l].Position = Position + new Vector2(spriteWidth / 2 - 24, spriteHeight / 2 - 16)
                    + new Vector2((float)((l - 1) * projectiles[1].SpriteSheet.SpriteWidth / 2), 0);
                projectiles[l].Arm();
                projectiles[l].Enabled = true;
            }

            GaltaVikGame.PlaySFX("HolyFireBreath");
            supremeBeing3State = SupremeBeing3State.BreathAttack;
            // The breath lasts 5000 ms, while UpdateBreathAttack moves the balls.
            stateTimer.Play(5000);
        }

        private void EndBreathAttack()
        {
            // Starts at 1, so the asteroids are disabled along with the fire balls, but the holy
            // spell projectile at 0 keeps running.
            for (int l = 1; l < projectiles.Count; ++l)
            {
                projectiles[l].Enabled = false;
            }
            supremeBeing3State = SupremeBeing3State.Pausing;
            stateTimer.Play(1000);
            GaltaVikGame.StopSFX("HolyFireBreath"); 
        }

        private void UpdateBreathAttack(GameTime gameTime)
        {
            // 1/11 with twelve fire balls.
            float offsetPercent = 1.0f / (this.fireBallCount - 1);
            for (int l = this.fireBallStartIndex; l < this.fireBallStartIndex + fireBallCount; ++l)
            {
                Vector2 offset = new Vector2((float)((l - 1) * projectiles[1].SpriteSheet.SpriteWidth / 2), 0);
                // The row turns by pi times |sin(2 pi p)| of timer progress p: 0 at p = 0, a half
                // turn at 0.25, back at 0.5, a half turn again at 0.75, so it sweeps over and back
                // twice in 5 s.
                offset = Vector2.Transform(offset, Matrix.CreateRotationZ((float)(Math.PI * Math.Abs(Math.Sin(2 * Math.PI * this.stateTimer.CounterPercent)))));

                // Nearer balls chase their target faster: ball 1 gets 0.1 + (10/11)(0.3), about
                // 0.37 per frame, ball 11 gets 0.1 and ball 12 about 0.073, so the far end trails
                // and the stream bends.
                float lerpFactor = 0.1f + (1.0f - offsetPercent * l) * 0.3f;
                projectiles[l].Position = Vector2.Lerp(projectiles[l].Position, Position + new Vector2(spriteWidth / 2 - 24, spriteHeight / 2 - 16) + offset, lerpFactor);
            }
        }

        private void UpdateChaosShiftState(GameTime gameTime)
        {
            // Pixels per frame, and also the arrival radius, so the final step snaps instead of
            // overshooting.
            int speed = 9;
            Vector2 directionVector = nextChaosShiftPoint - Position;
            for (int l = AsteroidStartIndex; l < AsteroidStartIndex + asteroidCount; ++l)
            {
                // Recycles any asteroid that has fallen 250 px below waypoint 0's row, past y 272
                // + 250 = 522.
                if (projectiles[l].Position.Y > waypoints[0].Y * 16 + 250)
                {
                    SpawnAsteroid(projectiles[l]);
                }
            }

            if (directionVector.Length() < speed)
            {
                 
                Position = nextChaosShiftPoint;
                
                // Post-increment: arrivals at counts 0 to 3 each start a new dash and the fifth
                // ends the shift. The first arrival happens at once, since the target starts at
                // the current position, so the boss makes four dashes.
                if (chaosShiftCount++ < 4)
                {
                    FieldScreen.ChaosShift = true;
                    // Redraws until x differs; every point sits at x of -768 or 768, so each dash
                    // crosses to the other side, and from the start point at x 96 any draw is
                    // accepted.
                    while (nextChaosShiftPoint.X == Position.X)
                        nextChaosShiftPoint = chaosShiftPoints[GaltaVikGame.Random.Next() % chaosShiftPoints.Length] * 16;
                    GaltaVikGame.PlaySFX("ChaosShift2");
                }
                else
                {
                    // Patrols from waypoint 0 for 10 s before the next attack selection.
                    supremeBeing3State = SupremeBeing3State.Moving;
                    stateTimer.Play(10000);
                    if (wingSoundInstance != null)
                    {
                        wingSoundInstance.Stop();
                        this.animTimer = 0.0f;
                        wingSoundInstance.Play();
                    }
                    FieldScreen.ChaosShift = false; 
                }
            }
            else
            {
                directionVector.Normalize();
                Position += directionVector * speed;
            }

        }

        private void UpdatePreChaosShiftState(GameTime gameTime)
        {
            Vector2 destination = chaosShiftStartPoint * 16;

            Vector2 direction = destination - Position;
            // The arrival radius of 2 px matches the 2 px step.
            if (direction.Length() < 2)
            {
                Position = destination;
                supremeBeing3State = SupremeBeing3State.ChaosShift;

                chaosShiftCount = 0;
                // Targets the current spot so the next ChaosShift update arrives at once and draws
                // the first real dash point.
                nextChaosShiftPoint = destination;
                // Practically no timeout; the dash count ends this state.
                stateTimer.Play(99999);

                // Every asteroid starts falling at once.
                for (int l = AsteroidStartIndex; l < AsteroidStartIndex + asteroidCount; ++l)
                {
                    SpawnAsteroid(projectiles[l]);
                }

                GaltaVikGame.PlaySFX("ChaosShift1");
            }
            else
            {
                direction.Normalize();
                Position += direction * 2;
            }
        }


        private void UpdatePostSwoopState(GameTime gameTime)
        {
        }

        private void UpdateSwoopState(GameTime gameTime)
        {
            // Crosses from waypoint 0 (48, 272) to waypoint 1 (256, 272) over the 2000 ms timer,
            // bowing 150 px along +Y at the midpoint, where sin(pi times 0.5) = 1, and back to the
            // row at both ends.
            Position = Vector2.Lerp(waypoints[0] * 16, waypoints[1] * 16, this.stateTimer.CounterPercent);
            position.Y += (float)(150 * Math.Sin(Math.PI * this.stateTimer.CounterPercent));
        }

        private void UpdatePreSwoopState(GameTime gameTime)
        {
            // Flies straight toward waypoint 0 at 2 px per frame before swooping.
            Vector2 destination = waypoints[0] * 16;

            Vector2 direction = destination - Position;
            if (direction.Length() < 2)
            {
                Position = destination;
                supremeBeing3State = SupremeBeing3State.Swoop;
                stateTimer.Play(2000);
                GaltaVikGame.PlaySFX("PreChaosShiftSwoop");
            }
            else
            {
                direction.Normalize();
                Position += direction * 2;
            }
        }

        private void UpdateMoveState(GameTime gameTime)
        {
            //get the destination
            Vector2 destination = waypoints[nextWaypoint] * 16;

            //check for arrival on the y axis
            if (Position.Y == destination.Y)
            {
                // Moves on one axis at a time, Y first until exactly level with the target, then
                // X; the exact comparison holds because positions are rounded and snapped to whole
                // pixels.
                float diffX = Position.X - destination.X;
                if (Math.Abs(diffX) < 1)
                {
                    position.X = destination.X;
                    // After waypoint 5 the index wraps back to 0.
                    nextWaypoint = (nextWaypoint + 1) % waypoints.Length;

                    // Restarts the flap animation and wing sound at each waypoint.
                    animTimer = 0.0f;

                    if (wingSoundInstance != null)
                    {
                        wingSoundInstance.Stop();
                        wingSoundInstance.Play();
                    }
                }
                else if (diffX < 0)
                    position.X += MoveSpeed;
                else
                    position.X -= MoveSpeed;
            }
            else
            {
                float diffY = Position.Y - destination.Y;
                if (Math.Abs(diffY) < 1)
                {
                    position.Y = destination.Y;
                }
                else if (diffY < 0)
                    position.Y += MoveSpeed;
                else
                    position.Y -= MoveSpeed;
            }

            // Rounding turns each step into a whole-pixel move; see MoveSpeed.
            position.X = (float)Math.Round(Position.X, 0);
            position.Y = (float)Math.Round(Position.Y, 0);
        }

        /// <summary>
        /// overrides SetSpriteSheets, to prevent any changes to the base sprite sheet
        /// </summary>
        /// <param name="spriteSheet"></param>
        /// <param name="collisionSheet"></param>
        /// <param name="spriteWidth"></param>
        /// <param name="spriteHeight"></param>
        /// <param name="testCollision"></param>
        protected override void SetSpriteSheets(Texture2D spriteSheet, Color[] collisionSheet, int spriteWidth, int spriteHeight, bool testCollision)
        {
            // Stores the sheet and sizes directly and does not call the base version.
            this.spriteSheet = spriteSheet;
            this.spriteCollisionSheet = collisionSheet;
            this.spriteWidth = spriteWidth;
            this.spriteHeight = spriteHeight;
        }

        /// <summary>
        /// overrides default behaviour to add the different modes of movement
        /// </summary>
        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            // Starts from the up-down sheet each frame and switches to the left-right sheet only
            // while dashing, mirrored when moving right.
            SetSpriteSheets(enemyType.UpDownSheet.Texture, enemyType.UpDownSheet.CollisionData, enemyType.UpDownSheet.SpriteWidth, enemyType.UpDownSheet.SpriteHeight, true);
            spriteEffects = SpriteEffects.None;

            if (supremeBeing3State == SupremeBeing3State.ChaosShift)
            {
                if (Position.X < nextChaosShiftPoint.X)
                    spriteEffects = SpriteEffects.FlipHorizontally;
                SetSpriteSheets(enemyType.LeftRightSheet.Texture, enemyType.LeftRightSheet.CollisionData, enemyType.LeftRightSheet.SpriteWidth, enemyType.LeftRightSheet.SpriteHeight, true);
            }

            this.spriteSheetX = 0;
            this.spriteSheetY = 0;

            this.spriteSheetX = 0;
            this.spriteSheetY = 0;

            if (supremeBeing3State == SupremeBeing3State.Casting ||
                supremeBeing3State == SupremeBeing3State.PreBreathAttack)
            {
                // Casting frame from timer progress: frame 0 for the first third, then 1, then 2,
                // all on sprite row 1.
                int offsetIndex = (int)(stateTimer.CounterPercent * castAnimSequence.Length);
                spriteSheetX = castAnimSequence[offsetIndex] * spriteWidth;
                spriteSheetY = spriteHeight;

                if (wingSoundInstance != null)
                    wingSoundInstance.Stop();

                if (stepSoundInstance != null)
                    stepSoundInstance.Stop();

            } else if (supremeBeing3State == SupremeBeing3State.BreathAttack)
            {
                // Holds the last casting frame for the whole breath.
                spriteSheetX = 2 * spriteWidth;
                spriteSheetY = spriteHeight;

                if (wingSoundInstance != null)
                    wingSoundInstance.Stop();

                if (stepSoundInstance != null)
                    stepSoundInstance.Stop();

            }
            else if (supremeBeing3State == SupremeBeing3State.ChaosShift)
            {
                // Cycles rows 0 to 2 of the left-right sheet over the 500 ms AnimLength, about 167
                // ms per row.
                int offsetIndex = (int)(chaosShiftAnimSequence.Length * animTimer / AnimLength) % chaosShiftAnimSequence.Length;
                spriteSheetY = chaosShiftAnimSequence[offsetIndex] * spriteHeight;

                if (wingSoundInstance != null)
                    wingSoundInstance.Stop();

                if (stepSoundInstance != null)
                    stepSoundInstance.Stop();
            }
            else
            {
                //determine the index of the animation offset..
                int offsetIndex = (int)(animSequence.Length * animTimer / AnimLength);

                spriteSheetX = animSequence[offsetIndex] * spriteWidth;

                // Uses row 2 with the step sound while heading for waypoint 5, and otherwise row 0
                // with wing flaps; the swoop states always fly. A sound is played only when it is
                // not already playing, so it repeats instead of restarting each frame.
                if (nextWaypoint > 4 && supremeBeing3State != SupremeBeing3State.Swoop && supremeBeing3State != SupremeBeing3State.PreSwoop)
                {
                    spriteSheetY = spriteHeight * 2;
                    if (wingSoundInstance != null)
                        wingSoundInstance.Stop();
                    if (stepSoundInstance != null && (stepSoundInstance.State != SoundState.Playing))
                        stepSoundInstance.Play();

                } else
                {
                    if (stepSoundInstance != null)
                        stepSoundInstance.Stop();

                    if (wingSoundInstance != null && (wingSoundInstance.State != SoundState.Playing))
                            wingSoundInstance.Play();
                }
            }
        }

        /// <summary>
        /// overrides OnDeath to stop the sounds, spells and projectiles
        /// </summary>
        protected override void OnDeath()
        {
            if (wingSoundInstance != null)
                wingSoundInstance.Stop();

            if (stepSoundInstance != null)
                stepSoundInstance.Stop();

            GaltaVikGame.StopSFX("HolyFireBreath");
            // Clears the dash flag in case the boss dies mid chaos shift.
            FieldScreen.ChaosShift = false;
            holySpell1.EndSpell();

            // Starts at 0, so unlike EndBreathAttack this also disables the holy spell projectile.
            for (int l = 0; l < projectiles.Count; ++l)
            {
                projectiles[l].Enabled = false;
            }

            EndAllSpells();
        }

        /// <summary>
        /// overrides the Drawing method to draw the heal spell
        /// </summary>
        /// <param name="gameTime">The current gametime</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // The heal spell is drawn only while the boss is not dead.
            if (CurrentStateType == AvatarStateType.Dead)
                return;

            if (healSpell.Running)
                healSpell.Draw(gameTime);
                       
        }
    }
}

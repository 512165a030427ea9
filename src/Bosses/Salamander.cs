/*
 * Runs a boss that patrols between four fixed points, pauses at each, and then starts an attack
 * chosen by where it heads next. Update advances the timers, projectiles and falling armor. It
 * drives a state machine through the throw, tail-shot and fire-breath sequences, walks toward the
 * current waypoint, and starts the breath when the player comes close. UpdateSpriteSheetPosition
 * maps state and timer to a sheet row and frame, and launches the first fireball partway through a
 * throw. TakeDamage swaps to a stripped sprite sheet, speeds the boss up and drops armor pieces at
 * three health thresholds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Bosses
{
    class Salamander : Enemy
    {
        /// <summary>
        /// Counts down the current pause or attack step; each transition in Update restarts it with
        /// that step's length, and its completion triggers the next transition.
        /// </summary>
        Timer stateTimer = new Timer();
        enum SalamanderState
        {
            Pausing,
            Walking,
            TailSwipe,
            PreThrowing,
            Throwing,
            OpeningMouth,
            Breathing,
            ChargeTail
        }

        /// <summary>
        /// A loose armor sprite that, once enabled, flies from where TakeDamage places it and falls
        /// under a simple gravity.
        /// </summary>
        class SalamanderArmor : DrawableEntity
        {
            Texture2D texArmor;
            string contentName;

            public Vector2 Direction { get; set; }
            public SpriteEffects SpriteEffects { get; set; }

            public SalamanderArmor(FieldScreen fieldScreen, string contentName)
                :base(fieldScreen)
            {
                this.contentName = contentName;
            }

            public override void Update(GameTime gameTime)
            {
                if (!Enabled)
                    return;

                // Adds 0.1 downward per update until the vertical speed reaches 3, so a piece
                // thrown with Y of -3 rises, turns, and reaches full falling speed after about 60
                // updates.
                if (Direction.Y < 3.0f)
                    Direction += new Vector2(0.0f, 0.1f);

                Position += Direction;

                base.Update(gameTime);
            }

            public override void Draw(GameTime gameTime)
            {
                if (!Enabled)
                    return;

                FieldScreen.SpriteBatch.Draw(texArmor, Position, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects, 0.0f);

                base.Draw(gameTime);
            }

            public override void LoadContent()
            {
                // The texture name comes from the constructor, and Draw uses this texture, so
                // LoadContent has to run before the piece is drawn.
                texArmor = FieldScreen.Content.Load<Texture2D>("EnemySprites//" + contentName);

                base.LoadContent();
            }
        }


        SalamanderState[] statePattern = { SalamanderState.PreThrowing, SalamanderState.PreThrowing, SalamanderState.TailSwipe, SalamanderState.TailSwipe };
        int previousFrame = 0;

        /// <summary>
        /// Pixels moved per update while walking; TakeDamage raises it to about 2.33, 2.67 and then
        /// 3 as health falls.
        /// </summary>
        float moveSpeed= 2;
        /// <summary>
        /// Step lengths in milliseconds passed to stateTimer.Play; breathLength also sets the
        /// animation length of the breath and tail projectiles.
        /// </summary>
        float throwLength = 1000;
        float preThrowLength = 250;
        float breathLength = 1200;
        float maxPauseLength = 750;
        float tailSwipeLength = 500;
        int nextState=0;

        /// <summary>
        /// Index into waypoints of the current walking target.
        /// </summary>
        int nextWaypoint=0;

        /// <summary>
        /// Patrol points in 16-pixel tile units; Update multiplies them by 16, so (28,60) becomes
        /// the pixel position (448,960). Points 1 and 2 lie on the right-hand side.
        /// </summary>
        Vector2[] waypoints= {  new Vector2(28,60),
                                new Vector2(46,60),
                                new Vector2(46,66),
                                new Vector2(28,66)};
        /// <summary>
        /// Facing is stored as the sprite flip: a horizontally flipped sprite means facing left,
        /// which decides where projectiles spawn.
        /// </summary>
        bool FacingLeft
        {
            get { return spriteEffects == SpriteEffects.FlipHorizontally; }
        }

        /// <summary>
        /// Never assigned at construction, so the boss begins in Pausing, the enum's first member.
        /// </summary>
        SalamanderState state;
        SpriteSheet armor1;
        SpriteSheet armor2;
        SpriteSheet armor3;

        /// <summary>
        /// Each fireball's Projectile is added to projectiles first, so fireBalls[i] and
        /// projectiles[i] are the same shot for i of 0 and 1.
        /// </summary>
        GaltaVik.Spells.SalamanderFireBall[] fireBalls = new GaltaVik.Spells.SalamanderFireBall[2];
        /// <summary>
        /// TakeDamage releases these in groups: 2 and 3 at 75% health, 0 and 1 at 50%, and 4 at
        /// 25%.
        /// </summary>
        SalamanderArmor[] armorPieces = new SalamanderArmor[5];

        public Salamander(FieldScreen fieldScreen)
            :base(fieldScreen,GaltaVikGame.EnemyTypes[36])
        {
            
        }

        public override void LoadContent()
        {
            // Because the boss starts in Pausing, this gives a one-second pause before
            // PlayNextState picks the first attack.
            stateTimer.Play(1000);

            Texture2D tex = FieldScreen.Content.Load<Texture2D>("EnemySprites//SalamanderArmorOff1");
            armor1 = new SpriteSheet(tex, 128, 128);            
            tex = FieldScreen.Content.Load<Texture2D>("EnemySprites//SalamanderArmorOff2");
            armor2 = new SpriteSheet(tex, 128, 128);
            tex = FieldScreen.Content.Load<Texture2D>("EnemySprites//SalamanderArmorOff3");
            armor3 = new SpriteSheet(tex, 128, 128);

            armorPieces[1] = new SalamanderArmor(FieldScreen, "ShoulderArmorFront");
            armorPieces[0] = new SalamanderArmor(FieldScreen, "ShoulderArmorBack");
            armorPieces[2] = new SalamanderArmor(FieldScreen, "LegArmorFront");
            armorPieces[3] = new SalamanderArmor(FieldScreen, "LegArmorBack");
            armorPieces[4] = new SalamanderArmor(FieldScreen, "SalamanderHelm");

            for (int i = 0; i < armorPieces.Length; i++)
                armorPieces[i].LoadContent();

            //fireballs
            fireBalls[0] = (GaltaVik.Spells.SalamanderFireBall)GaltaVikGame.SpellList[1202].CreateInstance();
            // The order of these Add calls fixes the indices used elsewhere: 0 and 1 are the
            // fireballs, 2 the fire breath and 3 the tail shot.
            projectiles.Add(fireBalls[0].Projectile);
            fireBalls[1] = (GaltaVik.Spells.SalamanderFireBall)GaltaVikGame.SpellList[1202].CreateInstance();
            projectiles.Add(fireBalls[1].Projectile);

            //firebreath
            tex = FieldScreen.Content.Load<Texture2D>("SpellSprites/SalamanderFireBreath");

            // The breath plays 12 frames over breathLength without looping; UpdateProjectiles
            // turns on flicker near its end.
            SpriteSheet spriteSheet = new SpriteSheet(tex, 84, 84);
            Projectile projectile = new Projectile(FieldScreen);
            projectile.SpriteSheet = spriteSheet;
            projectile.SpriteSheetX = 0;
            projectile.SpriteSheetY = 0;
            projectile.RotationEffect = SpriteEffects.None;
            projectile.AnimFrames = 12;
            projectile.AnimLength = (int)breathLength;
            projectile.Attack = new Attack(150, Vector2.Zero, Element.Fire, DamageType.Phyicical);
            projectile.LoopAnimation = false;
            projectile.Flicker = false;
            projectiles.Add(projectile);

            //taileffect
            tex = FieldScreen.Content.Load<Texture2D>("SpellSprites/SalamanderTailShot");

            // The tail shot loops 4 frames and carries poison; Update reconfigures its frames when
            // the swipe starts and again when it is launched.
            spriteSheet = new SpriteSheet(tex, 24, 24);
            projectile = new Projectile(FieldScreen);
            projectile.SpriteSheet = spriteSheet;
            projectile.SpriteSheetX = 0;
            projectile.SpriteSheetY = 0;
            projectile.RotationEffect = SpriteEffects.None;
            projectile.AnimFrames = 4;
            projectile.AnimLength = (int)breathLength;
            projectile.Attack = new Attack(100, Vector2.Zero, Element.None, DamageType.Phyicical);
            projectile.LoopAnimation = true;
            projectile.Flicker = true;
            projectile.AilmentType = AilmentType.Poison2;
            projectiles.Add(projectile);


            base.LoadContent();
        }

        public override bool IsBoss { get { return true; } }

        /// <summary>
        /// Runs when a pause ends. The next waypoint was already chosen on arrival, so a trip
        /// toward point 1 or 2 begins with a throw and any other with a tail swipe; that step's
        /// length then goes to stateTimer.
        /// </summary>
        private void PlayNextState()
        {
            if (nextWaypoint == 1 || nextWaypoint == 2)
                state = SalamanderState.PreThrowing;
            else
                state = SalamanderState.TailSwipe;

            if (state == SalamanderState.Pausing)
                stateTimer.Play(maxPauseLength);
            else if (state == SalamanderState.PreThrowing)
                stateTimer.Play(preThrowLength);
            else if (state == SalamanderState.OpeningMouth)
                stateTimer.Play(AnimLength);
            else if (state == SalamanderState.TailSwipe)
                stateTimer.Play(tailSwipeLength);

            nextState = (nextState + 1) % statePattern.Length;
        }

        /// <summary>
        /// The fireballs update themselves on top of the base projectile update, and the breath
        /// starts flickering once it passes frame 10 of its 12.
        /// </summary>
        protected override void UpdateProjectiles(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.UpdateProjectiles(gameTime);

            fireBalls[0].Update(gameTime);
            fireBalls[1].Update(gameTime);

            if (projectiles[2].Enabled && projectiles[2].CurrentFrame > 10)
                projectiles[2].Flicker = true;
        }

        public override void Update(GameTime gameTime)
        {
            // The recovery timer advances even while dying, because it runs before the early
            // returns below.
            if (damageRecoveryTimer.Running)
                damageRecoveryTimer.Update(gameTime);

            UpdateProjectiles(gameTime);

            for (int i = 0; i < armorPieces.Length; i++)
                armorPieces[i].Update(gameTime);

            // While dying or dead, only timers, projectiles and armor keep moving; AI and
            // animation stop here.
            if (CurrentState != null)
            {
                CurrentState.Update(gameTime);

                if (currentStateType == AvatarStateType.Dying ||
                    currentStateType == AvatarStateType.Dead)
                    return;
            }

            if (currentStateType == AvatarStateType.Dead)
                return;

            // Wraps the animation clock into the range 0 to AnimLength, so
            // UpdateSpriteSheetPosition can derive a frame from its fraction.
            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

            // Cleared every update; only the walking branch sets it, and a nonzero heading selects
            // the walking row.
            heading = Vector2.Zero;

            stateTimer.Update(gameTime);
            attackRateTimer.Update(gameTime);

            //handle attack state
            if (state != SalamanderState.Walking && stateTimer.Complete)
            {
                if (state == SalamanderState.PreThrowing)
                {
                    state = SalamanderState.Throwing;
                    stateTimer.Play(throwLength);
                }
                else if (state == SalamanderState.Throwing)
                {
                    // The second fireball is launched at the end of the throw; the first one is
                    // launched by UpdateSpriteSheetPosition partway through.
                    ThrowFireBall(1);
                    state = SalamanderState.Walking;
                }
                else if (state == SalamanderState.OpeningMouth)
                {
                    GaltaVikGame.PlaySFX("SalamanderBreath");

                    state = SalamanderState.Breathing;
                    stateTimer.Play(breathLength);

                    //arm the firestream
                    projectiles[2].ResetTimer();
                    projectiles[2].Arm();
                    if (FacingLeft)
                        projectiles[2].Position = new Vector2(Position.X - 60, Position.Y + 44);
                    else
                        projectiles[2].Position = new Vector2(Position.X + 104, Position.Y + 44);

                    projectiles[2].Direction = Vector2.Zero;
                    projectiles[2].Flicker = false;
                    projectiles[2].RotationEffect = spriteEffects;
                }
                else if (state == SalamanderState.Breathing)
                {
                    state = SalamanderState.Walking;
                    projectiles[2].Enabled = false;
                }
                else if (state == SalamanderState.TailSwipe)
                {
                    // The tail shot appears at foot height, 102 below Position and shifted 106
                    // right when facing right, and plays its 4 frames once with ArmInert.
                    Vector2 position = new Vector2(Position.X, Position.Y + 102);
                    if (FacingLeft)
                        projectiles[3].RotationEffect = SpriteEffects.FlipHorizontally;
                    else
                    {
                        projectiles[3].RotationEffect = SpriteEffects.None;
                        position.X += 106;
                    }

                    projectiles[3].Direction = Vector2.Zero;
                    projectiles[3].Position = position;
                    //show animation
                    projectiles[3].SpriteSheetX = 0;
                    projectiles[3].AnimFrames = 4;
                    projectiles[3].LoopAnimation = false;
                    projectiles[3].ArmInert();

                    state = SalamanderState.ChargeTail;
                    stateTimer.Play(tailSwipeLength);
                }
                else if (state == SalamanderState.ChargeTail)
                {
                    // Launches toward the player's current position at 5 pixels per update, held
                    // on sheet column 3 as a single frame.
                    Vector2 direction = FieldScreen.Player.Position - projectiles[3].Position;
                    direction.Normalize();
                    direction *= 5;

                    projectiles[3].AnimFrames = 1;
                    projectiles[3].SpriteSheetX = 3 * projectiles[3].SpriteSheet.SpriteWidth;
                    projectiles[3].Direction = direction;
                    projectiles[3].Flicker = true;
                    projectiles[3].Arm();

                    GaltaVikGame.PlaySFX("SalamanderTailShot");
                    state = SalamanderState.Walking;
                }
                else if (state == SalamanderState.Pausing)
                    PlayNextState();
                else
                    state = SalamanderState.Walking;
            }

            //handle walking state
            if (state == SalamanderState.Walking)
            {
                // Converts tile coordinates to pixels.
                Vector2 nextPosition = waypoints[nextWaypoint] * 16;
                Vector2 delta = nextPosition - Position;

                //made it to our spot
                if (delta.Length() <= moveSpeed)
                {
                    // At points 1 and 2, which have the larger X, the boss faces left; at 0 and 3
                    // it faces right, toward the middle of the patrol.
                    if (nextWaypoint == 1 || nextWaypoint == 2)
                        spriteEffects = SpriteEffects.FlipHorizontally;
                    else
                        spriteEffects = SpriteEffects.None;

                    Position = nextPosition;
                    state = SalamanderState.Pausing;
                    // The pause lasts a random time from half to one and a half times
                    // maxPauseLength, which is 375 to 1125 ms.
                    stateTimer.Play(maxPauseLength/2 + ((float)GaltaVikGame.Random.NextDouble()*maxPauseLength));

                    int prevWaypoint = nextWaypoint;
                    // Re-rolls until the target differs from the point just reached, so the boss
                    // always moves on to another of the four.
                    while (nextWaypoint == prevWaypoint)
                        nextWaypoint = GaltaVikGame.Random.Next(waypoints.Length);
                }
                else
                {
                    delta.Normalize();
                    Position += delta * moveSpeed;

                    // Facing follows horizontal motion; on purely vertical movement the previous
                    // facing is kept.
                    if (delta.X > 0)
                    {
                        spriteEffects = SpriteEffects.None;
                        heading.X = 1;
                    }
                    else if (delta.X < 0)
                    {
                        spriteEffects = SpriteEffects.FlipHorizontally;
                        heading.X = -1;
                    }                    
                    
                    if (delta.Y < 0)                    
                        heading.Y = -1;                   
                    else if (delta.Y > 0)                    
                        heading.Y = 1;                    

                }
            }            

            //check to see if we should change the attack state
            Point buffer = new Point(20, 30);
            // Widens the collision box by 20 on each side and by 30 above and below; a player
            // touching that zone triggers the fire breath.
            Rectangle bounds = WorldSpaceCollisionBox;
            bounds.X -= buffer.X;
            bounds.Width += buffer.X*2;

            bounds.Y -= buffer.Y;
            bounds.Height += buffer.Y*2;

            if (bounds.Intersects(FieldScreen.Player.WorldSpaceCollisionBox) &&
                attackRateTimer.Complete)
            {
                // Interrupts only walking or pausing. It turns toward the player and starts a
                // mouth-opening step one animation long, and attackRateTimer then blocks another
                // breath for 4000 ms.
                if (state == SalamanderState.Walking || state == SalamanderState.Pausing)
                {
                    if (FieldScreen.Player.Position.X < Position.X)
                        spriteEffects = SpriteEffects.FlipHorizontally;
                    else
                        spriteEffects = SpriteEffects.None;

                    state = SalamanderState.OpeningMouth;
                    stateTimer.Play(AnimLength);
                    animTimer = 0;
                    attackRateTimer.Play(4000);
                }
            }

            // Snaps the position to whole pixels every update.
            Position = new Vector2((float)Math.Round(Position.X, 0), (float)Math.Round(Position.Y, 0));
            UpdateSpriteSheetPosition(gameTime);
        }

        /// <summary>
        /// Launches the fireball at the given index from 24 below Position; when facing right, the
        /// start point moves one sprite width to the right. Index 0 fires partway through the throw
        /// and index 1 at its end.
        /// </summary>
        private void ThrowFireBall(int fireball)
        {
            Vector2 position = new Vector2(Position.X, Position.Y + 24);
            if (FacingLeft)
                projectiles[fireball].RotationEffect = SpriteEffects.FlipHorizontally;
            else
            {
                projectiles[fireball].RotationEffect = SpriteEffects.None;
                position.X += spriteWidth;
            }

            fireBalls[fireball].Speed = 5;
            fireBalls[fireball].BeginSpell(5, position, FieldScreen.Player.Position);
        }

        /// <summary>
        /// Rows by state: 0 idle, 1 walking, 2 throw, 3 mouth and breath, 4 tail. The default frame
        /// is animTimer's fraction of AnimLength scaled to animSequence; timed states instead scale
        /// stateTimer.CounterPercent.
        /// </summary>
        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            spriteSheetX = 0;
            spriteSheetY = 0;
            int currentFrame = (int)(animSequence.Length * animTimer / AnimLength);

            if (state == SalamanderState.TailSwipe)
            {
                // Capped at the second-to-last entry: with 4 entries the swipe spans frames 0 to
                // 2, and ChargeTail then holds frame 2.
                spriteSheetY = spriteHeight * 4;
                currentFrame = (int)Math.Min(stateTimer.CounterPercent * (animSequence.Length - 1), animSequence.Length - 2);
            }
            else if (state == SalamanderState.ChargeTail)
            {
                spriteSheetY = spriteHeight * 4;
                currentFrame = 2;
            }
            else if (heading.LengthSquared() > 0)
                spriteSheetY = spriteHeight;
            else if (state == SalamanderState.Throwing || state == SalamanderState.PreThrowing)
            {
                // Reached only while standing still, since a nonzero heading has already selected
                // the walking row.
                spriteSheetY = spriteHeight * 2;

                if (state == SalamanderState.PreThrowing)
                    currentFrame = 0;
                else
                {
                    // For example, with 4 entries and CounterPercent 0.3 the frame is int(1.2) =
                    // 1. The change from frame 0 to frame 1 launches fireball 0, and previousFrame
                    // makes it fire only once.
                    currentFrame = (int)Math.Min(stateTimer.CounterPercent * animSequence.Length, animSequence.Length - 1);
                    if (currentFrame == 1 && previousFrame == 0)
                        ThrowFireBall(0);
                }
            }
            else if ((state == SalamanderState.OpeningMouth || state == SalamanderState.Breathing))
            {
                // The breath holds frame 2, while opening the mouth is scaled like the swipe and
                // stops at the second-to-last entry.
                spriteSheetY = spriteHeight * 3;

                if (state == SalamanderState.Breathing)
                    currentFrame = 2;
                else
                    currentFrame = (int)Math.Min(stateTimer.CounterPercent *(animSequence.Length -1), animSequence.Length - 2);
            }

            // The step sound plays once each time a walk cycle enters frame 1.
            if (state == SalamanderState.Walking && currentFrame == 1 && previousFrame != 1)
                GaltaVikGame.PlaySFX("SalamanderStep");

            previousFrame = currentFrame;
            spriteSheetX = spriteWidth * animSequence[currentFrame];
        }

        /// <summary>
        /// Each threshold fires only on the hit that crosses it, because previousHP must be above
        /// it and HP at or below it. One big hit can cross several: with 1000 max HP, a drop from
        /// 800 to 450 runs both the 75% and the 50% blocks, in that order.
        /// </summary>
        public override int TakeDamage(Attack attack)
        {
            int previousHP = HP;

            int rtn = base.TakeDamage(attack);

            if (previousHP > enemyType.HP * 0.75f && HP <= enemyType.HP * 0.75f) //75%          
            {
                // Switches to a new sheet with 128-pixel frames and throws both leg plates up and
                // outward from hip height.
                SetSpriteSheets(armor1.Texture, armor1.CollisionData, 128, 128, true);
                armorPieces[2].Position = Position + new Vector2(48, 70);
                armorPieces[3].Position = Position + new Vector2(25, 70);
                armorPieces[2].Direction = new Vector2(0.25f, -3f);
                armorPieces[3].Direction = new Vector2(-0.25f, -3f);
                armorPieces[2].Enabled = true;
                armorPieces[3].Enabled = true;
                armorPieces[2].SpriteEffects = spriteEffects;
                armorPieces[3].SpriteEffects = spriteEffects;

                moveSpeed = 2.3333333f;

                GaltaVikGame.PlaySFX("SalamanderArmorBreak");
            }
            if (previousHP > enemyType.HP * 0.50f && HP <= enemyType.HP * 0.50f) // 50%
            {
                // The shoulder plates are thrown the same way, from higher on the body.
                armorPieces[0].Position = Position + new Vector2(48, 25);
                armorPieces[1].Position = Position + new Vector2(25, 25);
                armorPieces[0].Direction = new Vector2(0.25f, -3f);
                armorPieces[1].Direction = new Vector2(-0.25f, -3f);
                armorPieces[0].Enabled = true;
                armorPieces[1].Enabled = true;
                armorPieces[0].SpriteEffects = spriteEffects;
                armorPieces[1].SpriteEffects = spriteEffects;

                moveSpeed = 2.6666667f;

                SetSpriteSheets(armor2.Texture, armor2.CollisionData, 128, 128, true);
                GaltaVikGame.PlaySFX("SalamanderArmorBreak");
            }
            if (previousHP > enemyType.HP * 0.25f && HP <= enemyType.HP * 0.25f) // 25%
            {
                SetSpriteSheets(armor3.Texture, armor3.CollisionData, 128, 128, true);

                // The helm pops off the head on the side the boss faces and drifts that way.
                if (FacingLeft)
                {
                    armorPieces[4].Position = Position + new Vector2(16, 6);
                    armorPieces[4].Direction = new Vector2(-0.25f, -3f);
                }
                else
                {
                    armorPieces[4].Position = Position + new Vector2(85, 6);
                    armorPieces[4].Direction = new Vector2(0.25f, -3f);
                }
                armorPieces[4].Enabled = true;
                armorPieces[4].SpriteEffects = spriteEffects;

                GaltaVikGame.PlaySFX("SalamanderArmorBreak");
                moveSpeed = 3f;
            }
            return rtn;
        }

        /// <summary>
        /// Clears lingering attacks: the tail shot only if it has not yet launched, and the breath
        /// always. It then restores the level's music.
        /// </summary>
        protected override void OnDeath()
        {
            if (state == SalamanderState.ChargeTail)
                projectiles[3].Enabled = false;

            projectiles[2].Enabled = false;
            statusText = string.Empty;

            FieldScreen.PlayLevelMusic();
        }

        /// <summary>
        /// The armor pieces are drawn after the body, so they appear in front of it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            for (int i = 0; i < armorPieces.Length; i++)
                armorPieces[i].Draw(gameTime);
        }
    }
}

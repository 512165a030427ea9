/*
 * Runs a boss that loops through pausing, walking between fixed waypoints and attacking. The
 * demonState enum holds the current state, and a shared stateTimer decides when each state ends
 * and which comes next. Each pause reads the next attack pattern entry, which starts a wave attack
 * or sends the boss to its last waypoint. There it closes its wings, takes no damage for a while,
 * then casts a meteor spell while the field background turns red. A separate close-range lightning
 * attack fires when the player comes near and attackRateTimer has run out, and some state changes
 * wait on animation frames in UpdateSpriteSheetPosition rather than on the timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
    internal class GrandDemon : Enemy
    {
        /// <summary>
        /// Shared by every state: each start step restarts it with that state's length, and Update
        /// only checks Complete outside Walking.
        /// </summary>
        Timer stateTimer = new Timer();
        /// <summary>
        /// Pausing and PostAttack have no case in UpdateSpriteSheetPosition, so they draw row 0 of
        /// the sheet.
        /// </summary>
        enum GrandDemonState
        {
            Pausing,
            Walking,
            Attack1,
            Attack2,
            ClosingWings,
            Turteling,
            SpellCasting,
            PostAttack
        }
        public override bool IsBoss
        {
            get { return true; }
        }

        /// <summary>
        /// The spell-casting row picks frame 0 or 1 from columns of this width, so each of its
        /// frames is half the sheet wide.
        /// </summary>
        public override int SpriteWidth
        {
            get
            {
                if (this.demonState == GrandDemonState.SpellCasting)
                {
                    return spriteSheet.Width / 2;
                }
                else
                {
                    return base.SpriteWidth;
                }
            }
        }

        private bool FacingLeft
        {
            get { return this.spriteEffects == SpriteEffects.FlipHorizontally; }
        }

        /// <summary>
        /// The start methods set this to -1 so the frame 1 to 2 checks in UpdateSpriteSheetPosition
        /// fire once per fresh animation.
        /// </summary>
        int previousFrame = 0;
        /// <summary>
        /// Advanced after each pause ends and wrapped by the pattern's length of 7.
        /// </summary>
        int nextAttack = 0;
        int nextWaypoint = 0;
        /// <summary>
        /// Read in order at each pause: Attack2 fires the wave, Turteling sends the boss to the
        /// last waypoint, and Pausing just walks on.
        /// </summary>
        GrandDemonState[] attackPattern = new GrandDemonState[] {GrandDemonState.Pausing, GrandDemonState.Attack2, GrandDemonState.Pausing,
                                                                 GrandDemonState.Attack2, GrandDemonState.Pausing, GrandDemonState.Pausing,
                                                                 GrandDemonState.Turteling};
        GrandDemonState demonState = GrandDemonState.Pausing;

        float moveSpeed = 3;
        /// <summary>
        /// Pauses last between half and one and a half times this, so 250 to 750 ms.
        /// </summary>
        float maxPauseLength = 500;
        VerticalLightning2 verticalLightning;
        AttackSpellE waveSpell;
        Meteo meteo;
        /// <summary>
        /// In 16-pixel tiles: UpdateWalking turns (8, 32) into pixel position (128, 512).
        /// </summary>
        Vector2[] waypoints = new Vector2[] { new Vector2(8, 32), new Vector2(22, 32), new Vector2(20, 35), new Vector2(8, 35), new Vector2(15, 28) };
        /// <summary>
        /// TakeDamage rebuilds its size and keeps only its sign; StartTurteling flips it.
        /// </summary>
        Vector2 backgroundVelocity = new Vector2(-3, 0);
        Texture2D startBackground;
        Texture2D redHell;
        
        public GrandDemon(FieldScreen fieldScreen) : base(fieldScreen, GaltaVikGame.EnemyTypes[77])
        {
            // The spell list entries must hold these concrete types for the casts to succeed.
            verticalLightning = (VerticalLightning2)GaltaVikGame.SpellList[1203].CreateInstance();
            meteo = (Meteo)GaltaVikGame.SpellList[1208].CreateInstance();
            waveSpell = (AttackSpellE)GaltaVikGame.SpellList[13].CreateInstance();
        }

        public override void LoadContent()
        {
            // Adding the spells' projectiles to this enemy's list lets UpdateProjectiles in Update
            // handle them.
            this.projectiles.Add(verticalLightning.Projectile);
            foreach (Projectile p in waveSpell.Projectiles)
            {
                this.projectiles.Add(p);
            }

            foreach (Projectile p in meteo.Projectiles)
            {
                this.projectiles.Add(p);
            }

            // A first one-second pause before the pattern starts; lightning stays blocked for 2.5
            // seconds.
            this.stateTimer.Play(1000f);
            this.attackRateTimer.Play(2500);
            startBackground = this.FieldScreen.Background;
            redHell = this.FieldScreen.Content.Load<Texture2D>("SpaceBG1Inverted");

            base.LoadContent();
        }

        public override int TakeDamage(Attack attack)
        {
            // Closed wings make the boss immune, and nothing below runs, including the background
            // speed-up.
            if (demonState == GrandDemonState.Turteling)
            {
                return 0;
            }

            // Uses HP from before this hit. Speed grows from 3 at full health toward 6; at half HP
            // it is 3 + 3 * 0.5 = 4.5.
            float bgSpeed = 3 + (3 * (1 - ((float)HP / MaxHP)));
            if (backgroundVelocity.X < 0)
            {
                backgroundVelocity = new Vector2(-bgSpeed, 0);
            }
            else
            {
                backgroundVelocity = new Vector2(bgSpeed, 0);
            }

            int damage = base.TakeDamage(attack);

            // While the wings close, Update blends the scroll velocity itself, so the new value is
            // only stored.
            if (demonState != GrandDemonState.Turteling && demonState != GrandDemonState.ClosingWings)
            {
                this.FieldScreen.BackgroundVelocity = backgroundVelocity;
            }

            // Ends all three spells so none keeps acting after the killing blow.
            if (HP <= 0)
            {
                this.meteo.EndSpell();
                this.waveSpell.EndSpell();
                this.verticalLightning.EndSpell();
            }

            return damage;
        }

        public void UpdateWalking(GameTime gameTime)
        {
            Vector2 targetPosition = this.waypoints[this.nextWaypoint] * 16;
            Vector2 heading = (targetPosition - position);

            // Snaps onto the target when it is within one step, so the boss never overshoots.
            if (heading.Length() <= this.moveSpeed)
            {
                // Waypoints 1 and 2 leave the boss facing left on arrival, the others facing
                // right.
                if (nextWaypoint == 1 || nextWaypoint == 2)
                {
                    this.spriteEffects = SpriteEffects.FlipHorizontally;
                }
                else
                {
                    this.spriteEffects = SpriteEffects.None;
                }
                this.position = targetPosition;
                // Normal walking never picks the last waypoint, so it is only reached on the trip
                // sent by a Turteling entry.
                if (nextWaypoint == this.waypoints.Length - 1)
                {
                    StartTurteling();
                }
                else
                {
                    demonState = GrandDemonState.Pausing;
                    stateTimer.Play(maxPauseLength / 2 + (float)(GaltaVikGame.Random.NextDouble() * maxPauseLength));
                }

                // Random.Next(Length - 1) yields 0 to 3; the loop rerolls until the index differs
                // from the one just reached, and ends at once when that was the last one.
                int wpPrev = nextWaypoint;
                while (nextWaypoint == wpPrev)
                {
                    nextWaypoint = GaltaVikGame.Random.Next(waypoints.Length - 1);
                }
            }
            else
            {
                heading.Normalize();
                this.position = this.position + (heading * this.moveSpeed);
                // Vertical-only movement keeps the current facing.
                if (heading.X > 0)
                {
                    this.spriteEffects = SpriteEffects.None;
                }
                else if (heading.X < 0)
                {
                    this.spriteEffects = SpriteEffects.FlipHorizontally;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The spells advance before the death check, so they keep updating while the boss
            // dies.
            this.meteo.Update(gameTime);
            this.verticalLightning.Update(gameTime);
            this.waveSpell.Update(this.position, gameTime);
            if (damageRecoveryTimer.Running)
                damageRecoveryTimer.Update(gameTime);

            this.UpdateProjectiles(gameTime);

            if (this.CurrentState != null)
            {
                this.CurrentState.Update(gameTime);

                // A dying or dead boss skips all behaviour and restores the normal background.
                if (this.currentStateType == AvatarStateType.Dying || this.currentStateType == AvatarStateType.Dead)
                {
                    this.FieldScreen.Background = this.startBackground;
                    return;
                }
            }
            else
            {
                if (this.currentStateType == AvatarStateType.Dead)
                {
                    this.FieldScreen.Background = this.startBackground;
                    return;
                }
            }

            animTimer = (animTimer + (float)gameTime.ElapsedGameTime.TotalMilliseconds) % AnimLength;

                stateTimer.Update(gameTime);
            attackRateTimer.Update(gameTime);

            // Walking ends on arrival in UpdateWalking, not on the timer.
            if (this.demonState == GrandDemonState.Walking)
            {
                this.UpdateWalking(gameTime);
            }
            else
            {
                if (this.stateTimer.Complete)
                {
                    if (this.demonState == GrandDemonState.Pausing)
                    {
                        // Entries other than Attack2 and Turteling walk to the waypoint already
                        // chosen.
                        if (attackPattern[nextAttack] == GrandDemonState.Attack2)
                        {
                            StartAttack2();
                        }
                        else if (attackPattern[nextAttack] == GrandDemonState.Turteling)
                        {
                            nextWaypoint = waypoints.Length - 1;
                            demonState = GrandDemonState.Walking;
                        }
                        else
                        {
                            demonState = GrandDemonState.Walking;
                        }

                        nextAttack = (nextAttack + 1) % attackPattern.Length;
                    }
                    else if (this.demonState == GrandDemonState.Attack1)
                    {
                        stateTimer.Play(maxPauseLength / 2 + (float)(GaltaVikGame.Random.NextDouble() * maxPauseLength));
                        demonState = GrandDemonState.PostAttack;
                    }
                    else if (this.demonState == GrandDemonState.Attack2)
                    {
                        demonState = GrandDemonState.Walking;
                    }
                    else if (this.demonState == GrandDemonState.PostAttack)
                    {
                        demonState = GrandDemonState.Walking;
                    }
                    else if (this.demonState == GrandDemonState.Turteling)
                    {
                        this.StartMeteo();
                    }
                    else if (this.demonState == GrandDemonState.SpellCasting)
                    {
                        this.demonState = GrandDemonState.Walking;
                        // Undoes the 32-pixel shift made in StartMeteo.
                        this.position.X += 32;
                    }
                }
            }

            if (this.demonState == GrandDemonState.SpellCasting)
            {
                this.FieldScreen.Background = redHell;
            }
            else
            {
                this.FieldScreen.Background = this.startBackground;
            }

            // StartTurteling has already flipped backgroundVelocity; halfway through the timer
            // Lerp(v, -v, 0.5) is zero, so the scrolling slows, stops and reverses.
            if (demonState == GrandDemonState.Turteling || demonState == GrandDemonState.ClosingWings)
            {
                this.FieldScreen.BackgroundVelocity = Vector2.Lerp(backgroundVelocity, -backgroundVelocity, stateTimer.CounterPercent);
            }
            
            // Grows the box by 20 px on each side and 30 px above and below; a 32 by 48 box at
            // (100, 100) becomes 72 by 108 at (80, 70).
            Point range = new Point(20, 30);
            Rectangle area = WorldSpaceCollisionBox;
            area.X -= range.X;
            area.Width += range.X * 2;
            area.Y -= range.Y;
            area.Height += range.Y * 2;
            if (area.Intersects(FieldScreen.Player.WorldSpaceCollisionBox))
            {
                // Lightning only interrupts walking or pausing, and only after attackRateTimer,
                // which this attack and Attack2 restart, has run out.
                if ((demonState == GrandDemonState.Walking || demonState == GrandDemonState.Pausing) && attackRateTimer.Complete)
                {
                    if (FieldScreen.Player.Position.X < position.X)
                    {
                        spriteEffects = SpriteEffects.FlipHorizontally;
                    }
                    else
                    {
                        spriteEffects = SpriteEffects.None;
                    }

                    demonState = GrandDemonState.Attack1;
                    stateTimer.Play(AnimLength);
                    animTimer = 0;
                    attackRateTimer.Play(2500);

                    // The bolt aims 64 px ahead in the new facing and lasts three quarters of the
                    // attack animation.
                    Vector2 targetPosition = this.position;
                    if (this.spriteEffects == SpriteEffects.FlipHorizontally)
                    {
                        targetPosition.X -= 64;
                    }
                    else
                    {
                        targetPosition.X += 64;
                    }
                    verticalLightning.SetDuration(this.AnimLength * 0.75f);
                    verticalLightning.BeginSpell(5, this.position, targetPosition);
                }
            }

            // Keeps the boss on whole pixels after fractional steps along a diagonal heading.
            position.X = (float)Math.Round(position.X, 0);
            position.Y = (float)Math.Round(position.Y, 0);

            this.UpdateSpriteSheetPosition(gameTime);
        }

        /// <summary>
        /// UpdateSpriteSheetPosition switches to Turteling on the closing animation's third frame.
        /// </summary>
        private void StartTurteling()
        {
            this.previousFrame = -1;
            this.animTimer = 0;
            this.demonState = GrandDemonState.ClosingWings;
            this.backgroundVelocity = -this.backgroundVelocity;
            stateTimer.Play(AnimLength);
        }

        /// <summary>
        /// Only sets the heading; the wave itself starts in UpdateSpriteSheetPosition at frame 2.
        /// </summary>
        private void StartAttack2()
        {
            this.demonState = GrandDemonState.Attack2;
            stateTimer.Play(AnimLength);
            animTimer = 0;
            previousFrame = -1;
            this.attackRateTimer.Play(2500);

            if (this.spriteEffects == SpriteEffects.FlipHorizontally)
            {
                this.heading.X = -1;
            }
            else
            {
                this.heading.X = 1;
            }
        }

        /// <summary>
        /// The boss shifts left 32 px for the cast, undone when SpellCasting ends in Update.
        /// </summary>
        private void StartMeteo()
        {
            this.demonState = GrandDemonState.SpellCasting;
            animTimer = 0;
            this.previousFrame = -1;
            stateTimer.Play(meteo.Duration);
            this.meteo.BeginSpell(25, this.position, this.FieldScreen.Player.Position);
            this.position.X -= 32;
        }

        protected override void OnDeath()
        {
            this.FieldScreen.PlayLevelMusic();
        }

        public override void UpdateSpriteSheetPosition(GameTime gameTime)
        {
            spriteSheetX = 0;
            spriteSheetY = 0;
            // With 4 sequence entries and AnimLength 800, animTimer 450 gives frame 2.
            int frame = (int)((animTimer * animSequence.Length) / AnimLength);
            if (this.demonState == GrandDemonState.Walking)
            {
                spriteSheetY = spriteHeight;
            }
            else if (this.demonState == GrandDemonState.Attack1)
            {
                spriteSheetY = spriteHeight * 2;
            }
            else if (this.demonState == GrandDemonState.Attack2)
            {
                spriteSheetY = spriteHeight * 3;
                // Fires the wave once, as the animation passes from frame 1 to 2, facing the
                // player's side.
                if (previousFrame == 1 && frame == 2)
                {
                    if (this.FieldScreen.Player.Position.X < this.position.X)
                    {
                        this.Direction = AvatarDirection.Left;
                    }
                    else
                    {
                        this.Direction = AvatarDirection.Right;
                    }
                    this.waveSpell.BeginSpell(10, this, Vector2.Zero, gameTime);
                }
            }
            else if (this.demonState == GrandDemonState.ClosingWings || this.demonState == GrandDemonState.Turteling)
            {
                spriteSheetY = spriteHeight * 4;
                if (demonState == GrandDemonState.ClosingWings)
                {
                    // The wings finish closing on the third frame, starting 3 seconds of immunity.
                    if (previousFrame == 1 && frame == 2)
                    {
                        stateTimer.Play(3000);
                        demonState = GrandDemonState.Turteling;
                    }
                }
                else
                {
                    // Held on the closed-wings frame while shielded.
                    frame = 2;
                }
            }
            else if (this.demonState == GrandDemonState.SpellCasting)
            {
                spriteSheetY = spriteHeight * 5;
                // The first quarter of the cast shows frame 0, the rest frame 1.
                if (this.stateTimer.CounterPercent < 0.25)
                {
                    frame = 0;
                }
                else
                {
                    frame = 1;
                }
            }

            spriteSheetX = SpriteWidth * animSequence[frame];
            previousFrame = frame;
        }
    }
}

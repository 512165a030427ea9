/*
 * Drives one hand of the Frost Giant boss as a timer-driven state machine. Each update recomputes
 * the hand's position from the giant's position plus an offset, and that offset is blended from
 * start to target over the current state timer. When a timer completes, the hand picks its next
 * pose from the giant's state and the player's position: rest, rise, clap, throw a boulder, smash
 * the ground or return. The hand exposes ReadyToSmash and ReadyToCast, and it waits on the giant's
 * BothHandsReadyToSmash before smashing. Update dereferences FrostGiant without a check, so
 * FrostGiant and RightHand must be set before Update runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Bosses
{
    class FrostGiantHand : Enemy
    {
        protected enum HandState
        {
            Resting,
            Rising,
            Smacking,
            Returning,
            Throwing,
            Smashing,
            Casting
        }

        /// <summary>
        /// Values are pixel X offsets of 64-pixel-wide frames in the hand sprite sheet; DrawHand
        /// reads the frame at spriteSheetX, so Default at 64 is the second frame.
        /// </summary>
        protected enum SpriteState
        {
            Flat = 0,
            Throwing = 192,
            Clap = 128,
            Default = 64
        }

        /// <summary>
        /// Times the current hand state; its progress drives the start-to-target blend and its
        /// completion triggers the next transition.
        /// </summary>
        protected Timer stateTimer = new Timer();
        public FrostGiant FrostGiant { get; set; }
        /// <summary>
        /// Selects the side: the right hand sits 96 pixels right of the giant, negates its X
        /// offsets and is drawn flipped.
        /// </summary>
        public bool RightHand { get; set; }
        protected bool readyToSmash;
        protected bool readyToCast;
        private HandState handState;
        /// <summary>
        /// Offsets from the hand's rest spot. Positive X points toward the giant for either hand,
        /// because the right hand negates X, and positive Y points down the screen.
        /// </summary>
        private Vector2 start;
        private Vector2 target;

        #region Accessors
        public bool ReadyToCast
        {
            get { return readyToCast; }
        }

        /// <summary>
        /// Always reports invincible whatever is assigned; the setter still passes the value to the
        /// base.
        /// </summary>
        public override bool Invincible
        {
            get { return true; }
            set { base.Invincible = value; }
        }

        public bool ReadyToSmash
        {
            get { return readyToSmash; }
        }
        #endregion

        public FrostGiantHand(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[27])
        {        
        }

        /// <summary>
        /// Hands take no damage; every attack yields 0.
        /// </summary>
        public override int TakeDamage(Attack attack)
        {
            return 0;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Slices the boulder texture into four equal frames across its width, matching
            // AnimFrames.
            Texture2D boulderTexture = FieldScreen.Content.Load<Texture2D>(@"SpellSprites//IceGiantBoulder");
            SpriteSheet boulderSpriteSheet = new SpriteSheet(boulderTexture, boulderTexture.Width / 4, boulderTexture.Height);

            // The rest of the class drives projectiles[0] as this boulder. It is held at the hand
            // while a throw winds up and launched when the throw timer ends.
            Projectile boulderProjectile = new Projectile(FieldScreen);
            boulderProjectile.Flicker = false;
            boulderProjectile.SpriteSheet = boulderSpriteSheet;
            boulderProjectile.SpriteSheetX = 0;
            boulderProjectile.SpriteSheetY = 0;
            boulderProjectile.RotationEffect = SpriteEffects.None;
            boulderProjectile.AnimFrames = 4;
            boulderProjectile.AnimLength = 300;
            boulderProjectile.Attack = new Attack(50, Vector2.Zero, Element.None, DamageType.Phyicical);
            projectiles.Add(boulderProjectile);

            spriteSheetX = (int)SpriteState.Default;
        }

        public override void Initialize()
        {
            base.Initialize();

            // The first rest lasts 3000 to 4999 ms, since Random.Next() is non-negative and the
            // remainder is 0 to 1999, so the two hands usually start at different times.
            stateTimer.Play(3000 + (GaltaVikGame.Random.Next() % 2000));
        }

        public override void Update(GameTime gameTime)
        {
            UpdateProjectiles(gameTime);

            // While the giant prepares a ground smash, a resting hand starts rising at once and a
            // rising hand is redirected to 32 pixels straight above rest, replacing its normal
            // rise target.
            if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.PreparingGroundSmash)
            {
                if (handState == HandState.Rising || handState == HandState.Resting)
                {
                    target.X = 0f;
                    target.Y = -32f;
                }

                if (handState == HandState.Resting)
                {
                    handState = HandState.Rising;
                    stateTimer.Play(1000f);
                }
            }
            else if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.Casting)
            {
                // Giant casting forces the flat frame on every update, whatever state the hand is
                // in.
                spriteSheetX = (int)SpriteState.Flat;
            }

            // A dead hand returns before its position is updated, so it stays where it was last
            // placed.
            if (currentStateType == AvatarStateType.Dead)
            {
                return;
            }

            // Rest spot: 16 pixels below the giant's position and 96 pixels to its side.
            position = FrostGiant.Position;
            position.Y += 16;
            if (RightHand)
            {
                position.X += 96;
            }
            else
            {
                position.X -= 96;
            }

            stateTimer.Update(gameTime);

            // Linear blend from start to target by timer progress. For example, rising from (0,0)
            // to (-16,-16) with a CounterPercent of 0.5 gives (-8,-8), which becomes (8,-8) for
            // the right hand after the X negation.
            float ycomp = MathHelper.Lerp(start.Y, target.Y, stateTimer.CounterPercent);
            if (handState == HandState.Resting || handState == HandState.Casting)
            {
                // Resting and Casting ignore the vertical blend and bob by at most 4 pixels on a
                // sine of the timer counter.
                ycomp = 4f * (float)Math.Sin(stateTimer.Counter / 200f);
            }
            position.Y += ycomp;

            float xcomp = MathHelper.Lerp(start.X, target.X, stateTimer.CounterPercent);
            if (RightHand) { xcomp *= -1f; }
            position.X += xcomp;

            // A dying hand keeps following the giant but changes state no further. A boulder still
            // held (Direction zero) is disabled rather than left hanging.
            if (currentStateType == AvatarStateType.Dying)
            {
                if (projectiles[0].Direction == Vector2.Zero)
                {
                    projectiles[0].Enabled = false;
                }
                return;
            }

            // Copying target into start first makes the next state blend from where the hand
            // ended, and a state that sets no new target simply holds its pose.
            if (stateTimer.Complete)
            {
                start.Y = target.Y;
                start.X = target.X;

                // Giant casting interrupts any state except Returning: the hand heads back to rest
                // over 500 ms, and the Returning branch then lays it flat with ReadyToCast raised.
                if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.Casting && handState != HandState.Returning)
                {
                    handState = HandState.Returning;
                    stateTimer.Play(500f);
                    target.Y = 0f;
                    target.X = 0f;
                }
                else if (handState == HandState.Resting)
                {
                    // Normal attack wind-up: rise 16 pixels up and 16 pixels outward over 1500 ms.
                    handState = HandState.Rising;
                    stateTimer.Play(1500f);
                    spriteSheetX = (int)SpriteState.Default;

                    target.Y = -16f;
                    target.X = -16f;
                    readyToCast = false;
                    return;
                }
                else if (handState == HandState.Rising)
                {
                    // During smash preparation the hand raises ReadyToSmash and moves only once
                    // the giant reports both hands ready. Until then it returns without starting a
                    // timer, and because start now equals target, it holds its raised pose.
                    if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.PreparingGroundSmash)
                    {
                        readyToSmash = true;
                        if (FrostGiant.BothHandsReadyToSmash)
                        {
                            stateTimer.Play(400f);
                            handState = HandState.Smashing;
                            spriteSheetX = (int)SpriteState.Default;

                            // Smash: drop to 32 pixels below rest and 16 inward in 400 ms.
                            target.Y = 32f;
                            target.X = 16f;
                        }
                        return;
                    }


                    // Shifts the reference point 64 pixels toward the giant before the horizontal
                    // distance check.
                    Vector2 myCenter = position;
                    if (RightHand)
                    {
                        myCenter.X -= 64f;
                    }
                    else
                    {
                        myCenter.X += 64f;
                    }
                    
                    // A player more than 32 pixels away horizontally gets a boulder; otherwise the
                    // hand claps 48 pixels inward in 200 ms. For example, a reference X of 500
                    // with the player at 540 gives 40, so the hand throws.
                    if (Math.Abs(myCenter.X - FieldScreen.Player.Position.X) > 32f)
                    {
                        GaltaVikGame.PlaySFX("Ice1");

                        stateTimer.Play(300f);
                        handState = HandState.Throwing;
                        spriteSheetX = (int)SpriteState.Throwing;

                        target.Y = 16f;
                        target.X = 16f;

                        // Arms and shows the boulder at the hand with zero Direction; it stays
                        // held until this 300 ms throw timer ends.
                        projectiles[0].Arm();
                        projectiles[0].Enabled = true;
                        projectiles[0].Flicker = true;
                        projectiles[0].Direction = Vector2.Zero;
                        if (RightHand)
                        {
                            projectiles[0].Position = position + new Vector2(-12f, 12f);
                        }
                        else
                        {
                            projectiles[0].Position = position + new Vector2(12f, 12f);
                        }
                    }
                    else
                    {
                        stateTimer.Play(200f);

                        handState = HandState.Smacking;
                        spriteSheetX = (int)SpriteState.Clap;

                        target.Y = 16f;
                        target.X = 48f;
                    }
                    return;
                }
                else if (handState == HandState.Smacking || handState == HandState.Throwing || handState == HandState.Smashing)
                {
                    // SmashGround is called once as the smash timer ends; the state chosen below
                    // then replaces the Returning set here.
                    if (handState == HandState.Smashing)
                    {
                        FrostGiant.SmashGround();

                        handState = HandState.Returning;
                        stateTimer.Play(500f);
                        target.Y = 0f;
                        target.X = 0f;
                        readyToSmash = false;
                    }

                    // Launches the boulder diagonally downward and inward (right for the left
                    // hand, left for the right hand) with Direction (4.5, 3) after the 1.5 scale.
                    // It is then moved by one Direction so it leaves the hand at once.
                    if (handState == HandState.Throwing)
                    {
                        if (RightHand)
                        {
                            projectiles[0].Direction = new Vector2(-3f, 2f);
                        }
                        else
                        {
                            projectiles[0].Direction = new Vector2(3f, 2f);
                        }
                        projectiles[0].Direction *= 1.5f;
                        projectiles[0].Flicker = false;
                        projectiles[0].Position += projectiles[0].Direction;
                    }

                    // If the giant has started preparing a ground smash meanwhile, the hand rises
                    // for 2000 ms to 32 pixels above rest instead of returning.
                    if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.PreparingGroundSmash)
                    {
                        handState = HandState.Rising;
                        stateTimer.Play(2000f);
                        target.Y = -32f;
                        target.X = 0f;
                        readyToSmash = false;
                    }
                    else
                    {
                        handState = HandState.Returning;
                        stateTimer.Play(500f);
                        target.Y = 0f;
                        target.X = 0f;
                        readyToSmash = false;
                    }

                    return;
                }
                else if (handState == HandState.Returning)
                {
                    // Return finished. Under giant casting the hand lies flat on a 9999 ms timer
                    // and raises ReadyToCast; otherwise it rests 3000 to 5999 ms before the next
                    // wind-up.
                    if (FrostGiant.FrostGiantState == FrostGiant.FrostGiantStateType.Casting)
                    {
                        // stop
                        spriteSheetX = (int)SpriteState.Flat;
                        stateTimer.Play(9999f);
                        target.Y = 0f;
                        target.X = 0f;
                        readyToCast = true;
                    }
                    else
                    {
                        spriteSheetX = (int)SpriteState.Default;
                        stateTimer.Play(3000f + (GaltaVikGame.Random.Next() % 3000));
                    }

                    handState = HandState.Resting;
                    target.Y = 0f;
                    target.X = 0f;
                    return;
                }
            }
            else
            {
                // While the throw timer runs, the held boulder is pinned 12 pixels down and 12
                // pixels inward of the hand's position on each update.
                if (handState == HandState.Throwing)
                {
                    if (RightHand)
                    {
                        projectiles[0].Position = position + new Vector2(-12f, 12f);
                    }
                    else
                    {
                        projectiles[0].Position = position + new Vector2(12f, 12f);
                    }
                }
            }
        }

        /// <summary>
        /// Drops the hand straight into Resting for restLength ms and disables a boulder that is
        /// mid-throw. start is left as is, so the X offset blends from it back to 0.
        /// </summary>
        public void ResetState(float restLength)
        {
            if (handState == HandState.Throwing)
            {
                projectiles[0].Enabled = false;
            }
            spriteSheetX = (int)SpriteState.Default;
            stateTimer.Play(restLength);
            handState = HandState.Resting;
            target.Y = 0f;
            target.X = 0f;
        }

        /// <summary>
        /// The right hand uses the destination-rectangle overload so it can be flipped
        /// horizontally; both sides draw the 64 by 64 frame at spriteSheetX.
        /// </summary>
        public void DrawHand()
        {
            if (RightHand)
                FieldScreen.SpriteBatch.Draw(spriteSheet, new Rectangle((int)position.X, (int)position.Y, 64, 64), new Rectangle(spriteSheetX, 0, 64, 64), Color.White, 0f, Vector2.Zero, SpriteEffects.FlipHorizontally, 0f);
            else
                FieldScreen.SpriteBatch.Draw(spriteSheet, position, new Rectangle(spriteSheetX, 0, 64, 64), Color.White);
        }

        /// <summary>
        /// Left empty, so the hand is drawn only through DrawHand.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
        }
    }
}

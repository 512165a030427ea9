/*
 * Drives one hand of a two-handed boss, placing it each frame beside its owner SupremeBeing2 and
 * animating it through a timed state machine that follows the owner's state. When the owner
 * prepares a ground smash, casts, or starts this hand's side of a sword attack, a resting hand
 * begins rising. Each time stateTimer completes, the hand moves to the next phase, and its offset
 * glides from start to target by the timer's CounterPercent. readyToSmash and readyToCast report
 * progress to the owner, and the hand calls back SmashGround and SwordSlashComplete. The hand
 * can't be damaged, and since Draw is empty it appears only when DrawHand is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
using GaltaVik.Spells;

namespace GaltaVik.Bosses
{
    class SupremeBeing2Hand : Enemy
    {
        public SupremeBeing2 SupremeBeing2 { get; set; }

        /// <summary>
        /// Each value is the X pixel offset of a 64-pixel-wide frame in the hand sheet, used as the
        /// source rectangle X in DrawHand, so 0, 64 and 128 pick the first, second and third
        /// frames.
        /// </summary>
        protected enum SpriteState { Default = 0, SwordSlash = 64, Open = 128 };

        protected enum HandState { Resting, Rising, Smacking, Returning, Smashing, SwordSlash, SwordSlashPause};

        public bool RightHand { get; set; }

        /// <summary>
        /// Set once the hand has finished rising while the owner prepares a ground smash; cleared
        /// when the smash phase ends.
        /// </summary>
        protected bool readyToSmash = false;
        protected bool readyToCast = false;

        public bool ReadyToCast
        {
            get { return readyToCast; }
        }

        /// <summary>
        /// Timing for every phase; both offsets are interpolated by its CounterPercent, and its
        /// completion advances handState.
        /// </summary>
        protected Timer stateTimer = new Timer();
        private HandState handState = HandState.Resting;

        /// <summary>
        /// Offsets relative to basePosition; the X offset is negated for the right hand so the same
        /// numbers mirror outward on both sides.
        /// </summary>
        private Vector2 start;
        private Vector2 target;

        /// <summary>
        /// Anchor point before the animated offset; DrawHand draws the arm from here to the hand.
        /// </summary>
        private Vector2 basePosition;

        private Texture2D armSegment;

        /// <summary>
        /// The getter returns true whatever was assigned; the setter still forwards the value to
        /// the base.
        /// </summary>
        public override bool Invincible
        {
            get
            {
                return true;
            }
            set
            {
                base.Invincible = value;
            }
        }


        public bool ReadyToSmash
        {
            get { return readyToSmash; }
        }

        public SupremeBeing2Hand(FieldScreen fieldScreen)
            : base(fieldScreen, GaltaVikGame.EnemyTypes[(int)BasicEnemy.SupremeBeingForm2Left])
        {
            desiredDrawOrder = 1;
        }

        /// <summary>
        /// The hand never takes damage.
        /// </summary>
        public override int TakeDamage(Attack attack)
        {
            return 0;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            armSegment = FieldScreen.Content.Load<Texture2D>("EnemySprites//SupremeBeingForm2_ArmSegement");

            Texture2D swordSheetTexture = FieldScreen.Content.Load<Texture2D>("SpellSprites//SupremeBeingForm2_Sword");
            // The sword sheet is cut into four equal-width, full-height frames, matching
            // AnimFrames = 4.
            SpriteSheet swordSheet = new SpriteSheet(swordSheetTexture, swordSheetTexture.Width / 4, swordSheetTexture.Height);

            Projectile swordSlash = new Projectile(FieldScreen);
            swordSlash.Flicker = false;
            swordSlash.SpriteSheet = swordSheet;
            swordSlash.SpriteSheetX = 0;
            swordSlash.SpriteSheetY = 0;
            swordSlash.RotationEffect = SpriteEffects.None;
            swordSlash.AnimFrames = 4;
            swordSlash.AnimLength = 300;
            swordSlash.Attack = new Attack(400, Vector2.Zero, Element.None, DamageType.Phyicical);

            // RightHand must already be set before LoadContent, because the sword's facing is
            // fixed here.
            if (!RightHand)
            {
                swordSlash.RotationEffect = SpriteEffects.FlipHorizontally;
            }

            // Update always refers to this sword as projectiles[0].
            projectiles.Add(swordSlash);

            spriteSheetX = (int) SpriteState.Default;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Random.Next() is non-negative, so the first rest lasts 3000 to 4999.
            stateTimer.Play(3000 + GaltaVikGame.Random.Next() % 2000);
        }

        public override void Update(GameTime gameTime)
        {
            if(currentStateType == AvatarStateType.Dead || currentStateType == AvatarStateType.Dying)
            {
                projectiles[0].Enabled = false;
            }

            // Target is also refreshed while already Rising, so a hand on its way up is
            // redirected; only a Resting hand starts a new 1500 rise.
            if(SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.PreparingGroundSmash)
            {
                if (handState == HandState.Rising || handState == HandState.Resting)
                {
                    target.X = -8;
                    target.Y = -32;
                }
                if (handState == HandState.Resting)
                {
                    handState = HandState.Rising;
                    stateTimer.Play(1500f);
                }
            }

            if (SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.Casting)
            {
                if (handState == HandState.Rising || handState == HandState.Resting)
                {
                    target.X = 0;
                    target.Y = -24;
                }
                // The sword frame shows while the hand rises to cast; the Open frame replaces it
                // when the rise completes.
                if (handState == HandState.Resting)
                {
                    handState = HandState.Rising;
                    stateTimer.Play(1500f);

                    spriteSheetX = (int)SpriteState.SwordSlash;
                }
            }
            else if (RightHand && SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.RightSwordAttack ||
                !RightHand && SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.LeftSwordAttack)
            {
                // Offset (-64,16) moves each hand outward, e.g. right hand: 112 + 64 = 176 right
                // of the owner; left hand: -80 - 64 = -144.
                if (handState == HandState.Rising || handState == HandState.Resting)
                {
                    target.X = -64;
                    target.Y = 16;
                }
                if (handState == HandState.Resting)
                {
                    // The sword is readied inert and flickering during the rise; Arm is called
                    // only when the rise completes.
                    projectiles[0].ArmInert();
                    projectiles[0].Flicker = true;

                    spriteSheetX = (int)SpriteState.SwordSlash;

                    handState = HandState.Rising;
                    stateTimer.Play(1500f);
                }
            }

            // A dead hand stops here, after the sword has already been disabled above.
            if (currentStateType == AvatarStateType.Dead) return;

            // Anchor is the owner's position moved 84 down and 112 right (right hand) or 80 left
            // (left hand).
            position = SupremeBeing2.Position;
            position.Y += 84;

            if(RightHand)
            {
                position.X += 112;
            }
            else
            {
                position.X += -80;
            }

            basePosition = position;

            stateTimer.Update(gameTime);
            // Example: start.Y 0, target.Y -32, timer at 50% gives -16.
            float yOffset = MathHelper.Lerp(start.Y, target.Y, stateTimer.CounterPercent);

            if (handState == HandState.Resting)
            {
                // While resting, Y ignores the lerp and bobs up to 4 pixels by a sine of the timer
                // counter; X still lerps, and it stays put once start equals target.
                yOffset = 4 * (float)Math.Sin(stateTimer.Counter / 200);
            }

            position.Y += yOffset;

            float xOffset = MathHelper.Lerp(start.X, target.X, stateTimer.CounterPercent);
            if (RightHand) xOffset *= -1;

            position.X += xOffset;

            // The sword is placed 244 left of a right hand or 12 left of a left hand.
            if (RightHand)
            {
                projectiles[0].Position = position + new Vector2(-244, 0);
            }
            else
            {
                projectiles[0].Position = position + new Vector2(-12, 0);
            }

            // A dying hand keeps following the owner but no longer changes phase.
            if (currentStateType == AvatarStateType.Dying) return;

            if (stateTimer.Complete)
            {
                // The finished target becomes the new start, so the next lerp continues from where
                // the hand stopped.
                start.Y = target.Y;
                start.X = target.X;
                // Casting takes precedence over the current phase; each 500 completion while the
                // owner still casts repeats this, keeping readyToCast true.
                if (SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.Casting)
                {
                    readyToCast = true;
                    handState = HandState.Resting;
                    stateTimer.Play(500);

                    spriteSheetX = (int)SpriteState.Open;
                }
                else if (handState == HandState.Resting)
                {
                    handState = HandState.Resting;
                    stateTimer.Play(1500);
                    readyToCast = false;
                }
                else if (handState == HandState.Rising)
                {
                    if (SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.PreparingGroundSmash)
                    {
                        readyToSmash = true;
                        // Until both hands report ready, the hand stays Rising with no new timer,
                        // holding at its raised point.
                        if (SupremeBeing2.BothHandsReadyToSmash)
                        {
                            stateTimer.Play(400);
                            handState = HandState.Smashing;
                            target.Y = (32);
                            target.X = (16);
                        }
                    }
                    else if (RightHand && SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.RightSwordAttack ||
                        !RightHand && SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.LeftSwordAttack)
                    {
                        // Fast 300 slash down and outward to (32,48) with the sword now armed and
                        // solid.
                        stateTimer.Play(300);
                        projectiles[0].Flicker = false;
                        projectiles[0].Arm();
                        handState = HandState.SwordSlash;
                        target.Y = (48);
                        target.X = (32);
                        GaltaVikGame.PlaySFX("GodSword");
                    }
                }
                else if (handState == HandState.SwordSlash)
                {
                    stateTimer.Play(500);
                    handState = HandState.SwordSlashPause;
                    target.Y = 8;
                    target.X = 8;
                }
                else if (handState == HandState.SwordSlashPause)
                {
                    // End of the slash: the sword is disabled, the owner is told, and the hand
                    // returns to its anchor over 500.
                    projectiles[0].Enabled = false;
                    SupremeBeing2.SwordSlashComplete();
                    handState = HandState.Returning;
                    stateTimer.Play(500);
                    target.Y = (0);
                    target.X = (0);
                    readyToCast = false;
                    spriteSheetX = (int)SpriteState.Default;
                }
                else if (handState == HandState.Smacking || handState == HandState.Smashing)
                {
                    if (handState == HandState.Smashing)
                    {
                        // The block below then sets the phase after the smash: another rise over
                        // 2000 if the owner is still preparing a smash, otherwise a 500 return.
                        SupremeBeing2.SmashGround(); //smashes the ground

                        handState = HandState.Returning;
                        stateTimer.Play(500);
                        target.Y = (0);
                        target.X = (0);
                        readyToSmash = false;
                    }

                    if (SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.PreparingGroundSmash)
                    {
                        handState = HandState.Rising;
                        stateTimer.Play(2000);
                        target.Y = -32;
                        target.X = 0;
                        readyToSmash = false;
                    }
                    else
                    {
                        handState = HandState.Returning;
                        stateTimer.Play(500);
                        target.Y = (0);
                        target.X = (0);
                        readyToSmash = false;
                    }
                }
                else if (handState == HandState.Returning)
                {
                    if (SupremeBeing2.SupremeBeing2State == SupremeBeing2.SupremeBeing2StateType.Casting)
                    {
                        // Returning while the owner casts: a long 9999 rest, reporting ready to
                        // cast.
                        stateTimer.Play(9999);
                        target.Y = (0);
                        target.X = (0);
                        readyToCast = true;
                    }
                    else
                    {
                        // Normal rest after returning lasts 3000 to 5999.
                        stateTimer.Play(3000 + GaltaVikGame.Random.Next() % 3000);
                    }
                    handState = HandState.Resting;
                    target.Y = (0);
                    target.X = (0);
                }
            }
        }

        /// <summary>
        /// Forces the hand to rest for restLength; start is left as is, so X glides from the
        /// current offset back to 0 over that time.
        /// </summary>
        public void ResetState(float restLength)
        {
            spriteSheetX = (int)SpriteState.Default;
            stateTimer.Play(restLength);
            handState = HandState.Resting;
            target.Y = (0);
            target.X = (0);
        }

        public void DrawHand()
        {
            SpriteEffects effect = SpriteEffects.None;
            if (!RightHand) effect = SpriteEffects.FlipHorizontally;

            // Vector from the anchor to the drawn hand; its length picks how many arm segments
            // fill the gap.
            Vector2 basePositionDifference = Position - basePosition;
            float distance = basePositionDifference.Length();
            basePositionDifference.Normalize();

            // Example: distance 40 gives 3 segments of (int)(40/3) = 13, drawn at 0, 13 and 26
            // along the direction; 8 or less draws no arm.
            int numberOfSegments = 4;
            if (distance <= 8) numberOfSegments = 0;
            else if (distance <= 32) numberOfSegments = 2;
            else if (distance <= 48) numberOfSegments = 3;

            if (numberOfSegments > 0)
            {
                int lengthPerSegment =(int)(distance/numberOfSegments);
                for(int i = 0; i < numberOfSegments; i++)
                {
                    // Both components are scaled by the same amount, so this steps along the
                    // normalized direction.
                    Vector2 currentPosition = basePosition + new Vector2(i * lengthPerSegment, i * lengthPerSegment) * basePositionDifference;

                    FieldScreen.SpriteBatch.Draw(armSegment, new Rectangle((int)currentPosition.X, (int)currentPosition.Y, 64, 64), new Rectangle(0, 0, 64, 64), Color.White, 0, Vector2.Zero, effect, 0);
                }
            }
            // The hand frame comes from spriteSheetX and is mirrored for the left hand, like the
            // arm segments.
            FieldScreen.SpriteBatch.Draw(spriteSheet, new Rectangle((int)Position.X, (int)Position.Y, 64, 64), new Rectangle(spriteSheetX, 0, 64, 64), Color.White, 0, Vector2.Zero, effect, 0);
        }
        
        public override void Draw(GameTime gameTime)
        {
            
        }

    }
}

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Spells
{
    /// <summary>
    /// Salamander's unique fire ball - causes much more damage and is a bit different - it is 
    /// cast to a target location and MUST arrive at the target location before activating
    /// </summary>
    class SalamanderFireBall : Spell
    {
        protected Vector2 targetPosition;

        public bool ArmInert
        {
            get { return  armInert; }
            set { armInert = value; }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        protected Projectile projectile;
        public Projectile Projectile
        {
            get { return projectile; }
        }

        private Timer timer = new Timer(); // counts how long the fire ball will last for once it has
                                            // reached it's target

        protected float arrivePercent = .66f;
        private bool arriving = true;
        private bool armProjectile = true;
        private bool armInert = true;
        /// <summary>
        /// The default speed is 4 px per update and can be changed through Speed.
        /// </summary>
        private float speed = 4;

        public SalamanderFireBall(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
            projectile = new Projectile(fieldScreen);
        }

        private int intelligence;
        

        public override void BeginSpell(int intelligence, Vector2 casterPosition, Vector2 targetPosition)
        {
            arriving = true;

            // calculate the slope of the projectile to determine vector used to cause it to move towards it's target
            Vector2 direction = targetPosition - casterPosition;
            direction.Normalize();
            direction *= speed;

            this.intelligence = intelligence;

            this.position = casterPosition;
            projectile.SpriteSheetX = 0;
            projectile.AnimFrames = 4;
            // When ArmInert is true, the flying fireball deals no damage until the explosion
            // passes frame 2. When it is false, it hurts on contact while flying.
            if (armInert)
                projectile.ArmInert();
            else
                projectile.Arm();
            projectile.LoopAnimation = true;
            projectile.ResetTimer();
            projectile.Flicker = false;
            projectile.Direction = direction;
            projectile.Position = casterPosition;
            // Damage = Value + Value * multiplier, truncated. Example: Value 20 with a multiplier
            // of 0.5 gives 30.
            projectile.Attack = new Attack((int)(this.Value + Value * Stats.CalcSpellIntMultiplier(intelligence)), 
                Vector2.Zero, Element.Fire, DamageType.Phyicical);
            
            // Set again on every cast because Update disables the spell when the explosion timer
            // completes.
            this.Enabled = true;
            this.armProjectile = true;
            this.targetPosition = targetPosition;

            base.BeginSpell(intelligence, casterPosition, targetPosition);
        }

        public override void Update(GameTime gameTime)
        {
            float distance;
            distance = (targetPosition - projectile.Position).Length();

            // Has the fire ball reached it's destination?
            if (arriving) 
            {
                // if at destination - stop movement, explode, and begin timer
                if (distance <= projectile.Direction.Length())
                {
                    arriving = false;
                    projectile.Arm();
                    projectile.AnimLength = 500;
                    timer.Play(projectile.AnimLength);
                    projectile.Position = this.targetPosition;
                    projectile.LoopAnimation = false; // play the explosion once
                    // Flight uses four frames (set in BeginSpell), so the explosion frames start
                    // at column 4.
                    projectile.SpriteSheetX = projectile.SpriteSheet.SpriteWidth * 4; // move to the next animation 
                    projectile.AnimFrames = 3; // go through all three frames
                    projectile.ResetTimer(); // reset the projectile's animation
                    // The impact sound plays only if the fireball was actually moving.
                    if (projectile.Direction.LengthSquared() > 0)
                        GaltaVikGame.PlaySFX("SalamanderRockImpact");
                    projectile.Direction = Vector2.Zero; // stop embers from moving
                }
            }
            else // Continue exploding / animating 
            {
                timer.Update(gameTime);
                if (projectile.CurrentFrame > 2) // the orange explosion - has hurt once, and now hurt again causing lots of damage
                {
                    // armProjectile makes sure Inert is cleared only once per cast; BeginSpell
                    // sets it again.
                    if (armProjectile )
                    {
                        armProjectile = false; // Ok, now we've hurt once
                        projectile.Inert = false; // now you hurt twice
                    }
                }
                // After the counter is over, this fire cloud is done doing damage
                // disable it, and so will it's spell
                if (timer.Complete)
                { 
                    // Unlike projectile-only shutdowns, this also disables the spell itself, which
                    // is why BeginSpell re-enables it.
                    projectile.Enabled = false;
                    this.Enabled = false;
                }
            }

            base.Update(gameTime);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            projectile.SpriteSheet = new SpriteSheet(spriteTexture, spriteWidth, spriteHeight);
            projectile.RotationEffect = SpriteEffects.None;
            projectile.Direction = new Vector2(0, 0);
            
            projectile.SpriteSheetX = spriteSheetIndex.X;
            projectile.SpriteSheetY = spriteSheetIndex.Y;
            // Five frames apply only until the first cast; BeginSpell sets four for flight and
            // Update sets three for the explosion.
            projectile.AnimFrames = 5;
            
            projectile.AnimLength = 500;
            projectile.Initialize();
            projectile.LoadContent();
        }

        public override Spell CreateInstance()
        {
            SalamanderFireBall fireball = new SalamanderFireBall(FieldScreen);
            Copy(this, fireball);
            fireball.Initialize();
            fireball.LoadContent();
            return fireball;
        }
    }
}

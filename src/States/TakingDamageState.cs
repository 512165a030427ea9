/*
 * Hit reaction lasting RecoveryTime: plays a blood spray above the avatar, tints it, lifts the
 * status text, optionally cycles flash colors, and pushes the avatar along PushDirection with
 * collision handling. At the end the avatar returns to Default and its pre-damage state is
 * restored. PushDirection should be set before BeginState, which copies it as the starting
 * direction.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.States
{ 
    class TakingDamageState : AvatarState
    {
        private float recoveryTime = 250f;
        public float RecoveryTime
        {
            get { return recoveryTime; }
            set { recoveryTime = value; }
        }

        protected float damageTimer;
        private bool moveAvatar = true;

        private SpriteAnimation bloodSpray;

        public Vector2 PushDirection { get; set; }

        private Vector2 startingDamageDirection;

        /// <summary>
        /// Three half-transparent colors cycled one per flicker frame.
        /// </summary>
        private Color[] flashColors = new Color[3] { new Color(1f, 0f, 0f, .51f), new Color(1f, 0f, 1f, .51f), new Color(0f, 0f, 1f, .51f) };
        private int currentFlashColor;
        public bool moveWhileTakingDamage = true;

        public bool MoveWhileTakingDamage
        {
            get { return moveWhileTakingDamage; }
            set { moveWhileTakingDamage = value; }
        }

        public TakingDamageState(Avatar avatar)
            : base(avatar)
        {
        }

        public override void LoadContent()
        {
            bloodSpray = new SpriteAnimation(avatar.FieldScreen, "Spray1", 32, 32, 250, 3);
            bloodSpray.StartFrame = 0;
            bloodSpray.EndFrame = 2;
            
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            bloodSpray.Draw(gameTime);
            base.Draw(gameTime);
        }

        public override void BeginState()
        {
            damageTimer = 0;
            avatar.StatusTextYOffset = 0;

            startingDamageDirection = PushDirection;

            // Spray is centered horizontally on the sprite and placed half a sprite height above
            // its position.
            bloodSpray.Position = new Vector2(avatar.Position.X + (avatar.SpriteWidth - bloodSpray.SpriteWidth) / 2, avatar.Position.Y - avatar.SpriteHeight * .5f);
            bloodSpray.Enabled = true;
            // The spray animation spans the whole recovery time.
            bloodSpray.AnimLength = RecoveryTime;
            bloodSpray.Play();

            avatar.ColorizeAmt = 0.5f;
        }

        public override void Update(GameTime gameTime)
        {
            damageTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Example: with 250, the state ends on the first frame where the total passes 250.
            if (damageTimer > RecoveryTime)
            {
                damageTimer = 0;
                EndState();
                return;
            }

            bloodSpray.Update(gameTime);
            bloodSpray.Position = new Vector2(avatar.Position.X + (avatar.SpriteWidth - bloodSpray.SpriteWidth) / 2, avatar.Position.Y - avatar.SpriteHeight * .5f);
            // Status text rises linearly from 0 to -8; at 125 of 250 it sits at -4.
            avatar.StatusTextYOffset = (int)(-8 * damageTimer / RecoveryTime);

            if (avatar.FlashWhileTakingDamage && avatar.FieldScreen.GaltaVikGame.FlickerOn)
            {
                avatar.Color = flashColors[currentFlashColor];
                currentFlashColor = (currentFlashColor + 1) % flashColors.Length;
            }

            if (moveWhileTakingDamage)
            {
                if (avatar.EnvironmentCollisionDisabled)
                {
                    avatar.Position += PushDirection;
                }
                else
                {
                    // When correction leaves the avatar in place, the push is blocked: swap X and
                    // Y to slide along the wall, and reverse that too if it is still blocked, e.g.
                    // (3,0) becomes (0,3) then (0,-3).
                    if (avatar.CorrectCollision(avatar.Position, PushDirection) == avatar.Position)
                    {
                        PushDirection = new Vector2(PushDirection.Y, PushDirection.X);
                        if (avatar.CorrectCollision(avatar.Position, PushDirection) == avatar.Position)
                        {
                            PushDirection *= -1;
                        }
                    }

                    //keeps the damage state dynamic and fluid, prevents the opposite direction from becoming an option
                    if (PushDirection == -startingDamageDirection) PushDirection = startingDamageDirection;

                    avatar.Position = avatar.CorrectCollision(avatar.Position, PushDirection);
                }
            }
        }

        public override void EndState()
        {
            // Default is set before color, opacity and the spray are restored.
            avatar.ChangeState(AvatarStateType.Default);
            avatar.Color = Color.White;
            avatar.RestorePreDamageState();
            avatar.Opacity = 1f;
            bloodSpray.Enabled = false;
        }
    }
}

/*
 * Avatar state that blocks movement for a set time while drawing a pulsing stun texture centred on
 * the avatar, then returns the avatar to its default state. LoadContent must run before
 * BeginState, because BeginState uses the texture size to work out the offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class StunnedState : AvatarState
    {
        public override bool AllowMovement
        {
            get
            {
                return false;
            }
        }

        private Timer stateTimer = new Timer();
        private float stateLength = 5000f;
        private Texture2D stunnedTexture;
        private Vector2 spriteOffset;
        private float opacity;

        public StunnedState(Avatar avatar)
            : base(avatar)
        {

        }

        public override void LoadContent()
        {
            base.LoadContent();
            stunnedTexture = avatar.FieldScreen.Content.Load<Texture2D>(@"SpellSprites//stunnedEffect");
        }

        public override void BeginState()
        {
            stateTimer.Play(stateLength);

            if (avatar is Player)
                ((Player)avatar).ClearState();

            spriteOffset = new Vector2((avatar.SpriteWidth - stunnedTexture.Width) / 2, (avatar.SpriteHeight - stunnedTexture.Height) / 2);
        }

        public override void EndState()
        {
            avatar.ChangeState(AvatarStateType.Default);
        }

        public override void Draw(GameTime gameTime)
        {
            // Every channel, alpha included, is set to the opacity, so the texture fades in and
            // out as a whole.
            Color color = new Color(new Vector4(opacity));
            avatar.FieldScreen.SpriteBatch.Draw(stunnedTexture, avatar.Position + spriteOffset, color);
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            stateTimer.Update(gameTime);

            // Opacity rises from 0 to 1 over each 1000 counter units and then drops back to 0. For
            // example, a Counter of 2500 gives 0.5.
            opacity = (stateTimer.Counter % 1000f) / 1000f;

            if (stateTimer.Complete)
                EndState();

            base.Update(gameTime);
        }
    }
}

/*
 * Base for status ailments that show a pulsing icon above the avatar. The icon named by IconName
 * is loaded from the StatusIcons content folder, its opacity follows a sine wave each update, and
 * Draw places it over the sprite.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.States
{
    class AilmentState : AvatarState
    {
        public virtual string IconName
        {
            get 
            {
                return string.Empty;
            }
        }

        float iconOpacity = 0f;

        Texture2D icon;

        public AilmentState(Avatar avatar)
            : base(avatar)
        {
        }

        public override void LoadContent()
        {
            icon = avatar.FieldScreen.Content.Load<Texture2D>("StatusIcons//" + IconName);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Absolute sine with a one-second period: opacity is 0 at whole seconds and 1 at half
            // seconds; at 1250 ms it is about 0.71.
            iconOpacity = (float)Math.Abs(Math.Sin(Math.PI * gameTime.TotalGameTime.TotalMilliseconds / 1000d));

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle iconRect = new Rectangle(0, 0, icon.Width, icon.Height);

            // Centered horizontally over the sprite and raised one icon height above the avatar's
            // position.
            Vector2 iconPos = avatar.Position + new Vector2((avatar.SpriteWidth - icon.Width) / 2, -icon.Height);

            if (avatar is Player)
                iconPos.Y += ((Player)avatar).JumpOffset;

            // Draws into a batch the caller has already begun; LoadContent must have run first so
            // icon is set.
            avatar.FieldScreen.SpriteBatch.Draw(icon, iconPos, iconRect, Color.White * iconOpacity);
        }
    }
}

/*
 * A menu screen that shows a single help picture, named by the content name passed to the
 * constructor, with text labels drawn over it at fixed pixel positions. It removes itself from the
 * screen stack when the back button or a back key is pressed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Menu
{
    class InstructionsScreen : MenuScreen
    {
        Texture2D instructions;
        /// <summary>
        /// This asset name is passed to content.Load in LoadContent, which lets one class show any
        /// texture asset.
        /// </summary>
        string contentName;

        public InstructionsScreen(Game game, GraphicsDevice graphicsDevice,
            ContentManager content, SpriteBatch spriteBatch, string contentName)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            this.contentName = contentName;
        }

        public override void LoadContent()
        {
            instructions = content.Load<Texture2D>(contentName);
            base.LoadContent();
            // This is set after base.LoadContent, so DialogFont replaces any font the base loading
            // put in informationFont.
            informationFont = Content.Load<SpriteFont>("DialogFont");
            informationFont.Spacing = 1f;
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw help screen
            spriteBatch.Begin();
            // The picture is drawn at the origin at its own size, so the label coordinates below
            // only line up with a picture laid out for that size.
            spriteBatch.Draw(instructions, Vector2.Zero, Color.White);
            
            spriteBatch.DrawString(informationFont, "Press \"B\" To Return",
              new Vector2(150, 24), Color.Yellow);
            spriteBatch.DrawString(informationFont, "Prev. Spell",
              new Vector2(65, 45), Color.White);
            spriteBatch.DrawString(informationFont, "Next Spell",
              new Vector2(285, 45), Color.White);                            
            spriteBatch.DrawString(informationFont, "Equip",
              new Vector2(205, 40), Color.White);          
            spriteBatch.DrawString(informationFont, "Move",
              new Vector2(60, 110), Color.White);
            spriteBatch.DrawString(informationFont, "Use Menu",
              new Vector2(85, 178), Color.White);
            spriteBatch.DrawString(informationFont, "Cast Spell",
              new Vector2(210, 174), Color.White);
            // Attack/Confirm appears twice, once at each of two positions on the picture.
            spriteBatch.DrawString(informationFont, "Attack/Confirm",
              new Vector2(275, 194), Color.White);
            spriteBatch.DrawString(informationFont, "Attack/Confirm",
              new Vector2(280, 30), Color.White);
            spriteBatch.DrawString(informationFont, "Cancel",
              new Vector2(310, 146), Color.White);
            spriteBatch.DrawString(informationFont, "Use Item",
              new Vector2(310, 85), Color.White);
            spriteBatch.DrawString(informationFont, "Toggle Map",
              new Vector2(150, 194), Color.White);            
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // Back is accepted from either the configured gamepad button or the configured keys.
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.BackButton) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                // base.Update still runs below, after the pop, in the same call.
                GaltaVikGame.PopScreen(this);
            }

            base.Update(gameTime);
        }

    }
}

/*
 * Single-page tips screen about attacking, weapons and save points that closes when Confirm is
 * pressed. Each prompt names the controller button when a controller is available and otherwise
 * the first key bound to that action. The prompts are read from the settings on every draw, so a
 * rebinding shows on the next frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using static GaltaVik.GaltaVikGame;

namespace GaltaVik.Menu
{
    class TipScreen1 : MenuScreen
    {
        private Texture2D tipSheet;

        public TipScreen1(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
        }

        public override void OnPush()
        {
            base.OnPush();
        }

        public override void LoadContent()
        {
            tipSheet = content.Load<Texture2D>("Menu//TipSheet1");
            base.LoadContent();

            // Loaded after base.LoadContent, so it replaces any menu font the base assigned.
            // ContentManager caches assets, so setting Spacing here changes the shared font
            // object.
            menuFont = Content.Load<SpriteFont>("DialogFont");
            menuFont.Spacing = 1f;
        }

        public override void Draw(GameTime gameTime)
        {
            // Immediate sorting draws each sprite as it is issued, and point-clamp sampling draws
            // the sheet and text without filtering.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            spriteBatch.Draw(tipSheet, Vector2.Zero, Color.White);
            // Lines sit 12 pixels apart, starting at X 48 when GBA2 is set and at X 56 otherwise.
            spriteBatch.DrawString(menuFont, "Welcome to BririVio,", new Vector2((GBA2 ? 0 : 8) + 48, 32), Color.White);
            spriteBatch.DrawString(menuFont, "Here are a few tips to keep you alive:", new Vector2((GBA2 ? 0 : 8) + 48, 44), Color.White);
            if(InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(menuFont, "Press the \"A\" button to Attack.", new Vector2((GBA2 ? 0 : 8) + 48, 64), Color.Yellow);
            }
            else
            {
                // The keyboard wording takes two lines (Y 64 and 76) where the controller wording
                // takes one, so the next block starts at Y 90 to leave room for either.
                spriteBatch.DrawString(menuFont, "Press the \"" + GaltaVikGame.Settings.AttackKeys[0] + "\" Key", new Vector2((GBA2 ? 0 : 8) + 48, 64), Color.Yellow);
                spriteBatch.DrawString(menuFont, "or Left Mouse Btn. To Attack", new Vector2((GBA2 ? 0 : 8) + 48, 76), Color.Yellow);
            }
            spriteBatch.DrawString(menuFont, "Right now all you have is a puny shank,", new Vector2((GBA2 ? 0 : 8) + 48, 90), Color.White);
            spriteBatch.DrawString(menuFont, "but find Galvis's Dark Axe and you'll be ", new Vector2((GBA2 ? 0 : 8) + 48, 102), Color.White);
            spriteBatch.DrawString(menuFont, "unstopable!", new Vector2((GBA2 ? 0 : 8) + 48, 114), Color.White);

            spriteBatch.DrawString(menuFont, "This is a \"SAVE POINT\". When you step", new Vector2((GBA2 ? 0 : 8) + 48, 140), Color.White);
            spriteBatch.DrawString(menuFont, "on one of these:", new Vector2((GBA2 ? 0 : 8) + 48, 152), Color.White);
            if (InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(menuFont, "Press the \"BACK\" button to open", new Vector2((GBA2 ? 0 : 8) + 48, 170), Color.Yellow);
            }
            else
            {
                // Only the line naming the input differs; the line ending the sentence at Y 182 is
                // shared by both input types.
                spriteBatch.DrawString(menuFont, "Press the \"" + GaltaVikGame.Settings.UseMenuKeys[0] + "\" Key to open", new Vector2((GBA2 ? 0 : 8) + 48, 170), Color.Yellow);
            }
            spriteBatch.DrawString(menuFont, "the main menu.", new Vector2((GBA2 ? 0 : 8) + 48, 182), Color.Yellow);

            if (InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(menuFont, "Press \"A\" To Continue", new Vector2((GBA2 ? 0 : 8) + 132, 202), Color.Yellow);
            }
            else
            {
                spriteBatch.DrawString(menuFont, "Press the \"" + GaltaVikGame.Settings.ConfirmKeys[0] + "\" Key To Continue", new Vector2((GBA2 ? 0 : 8) + 132, 202), Color.Yellow);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            // Any Confirm button or key press pops the screen, as there is only one page.
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                GaltaVikGame.PopScreen(this);
            }
            base.Update(gameTime);
        }
    }
}

/*
 * Two-page instruction screen for the charge attack. OnPush resets to page 0. Draw shows either
 * the charge text or the switch text, plus a continue prompt that names the controller button or
 * the first configured key. In Update, each Confirm press advances a page, and the screen pops
 * itself after the second page.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using static GaltaVik.GaltaVikGame;

namespace GaltaVik.Menu
{
    class ChargeInstructionsScreen : MenuScreen
    {
        private int screenIndex;
        private Texture2D instructions;
        private Texture2D instructions2;
        private string contentName;

        public ChargeInstructionsScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch, string contentName)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            this.contentName = contentName;
        }

        public override void OnPush()
        {
            screenIndex = 0;
            base.OnPush();
        }

        public override void LoadContent()
        {
            instructions = content.Load<Texture2D>("Menu//ChargeInstructions");
            instructions2 = content.Load<Texture2D>("Menu//ChargeInstructions2");
            base.LoadContent();

            // Loaded after base.LoadContent, so this font replaces whatever the base assigned.
            // ContentManager caches loaded assets, so the spacing change applies to this font
            // wherever the same content manager returns it.
            menuFont = Content.Load<SpriteFont>("DialogFont");
            menuFont.Spacing = 1f;
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            if (screenIndex == 0)
            {
                spriteBatch.Draw(instructions, Vector2.Zero, Color.White);
                if(InputManager.ControllerAvailable)
                {
                    // Text columns start at X 48 when GBA2 is set and at X 56 otherwise.
                    spriteBatch.DrawString(menuFont, "Hold down the \"A\" button to charge your weapon,\nrelease it to unleash your attack!", new Vector2((GBA2 ? 0 : 8) + 48, 28), Color.Yellow);
                }
                else
                {
                    // Only the first configured attack key is named, even if more are bound; the
                    // settings are read on each draw.
                    spriteBatch.DrawString(menuFont, "Hold down the \"" + GaltaVikGame.Settings.AttackKeys[0] + "\" key or Left Mouse Btn.\nto charge. release it to unleash your attack!", new Vector2((GBA2 ? 0 : 8) + 48, 28), Color.Yellow);
                }

                spriteBatch.DrawString(menuFont, "The longer you hold your charge, the more powerful\nthe attack. There are 3 charge levels:", new Vector2((GBA2 ? 0 : 8) + 48, 122), Color.Yellow);
            }
            else
            {
                spriteBatch.Draw(instructions2, Vector2.Zero, Color.White);
                spriteBatch.DrawString(menuFont, "Not only is the charge attack critical to your\nsurvival, but you can also use it to open switches\nthat are far away or unreachable.", new Vector2((GBA2 ? 0 : 8) + 48, 48), Color.Yellow);
            }

            if(InputManager.ControllerAvailable)
            {
                spriteBatch.DrawString(menuFont, "Press \"A\" To Continue", new Vector2((GBA2 ? 0 : 8) + 132, 202), Color.Yellow);
            }
            else
            {
                spriteBatch.DrawString(menuFont, "Press the \"" + GaltaVikGame.Settings.ConfirmKeys[0] + "\" key To Continue", new Vector2((GBA2 ? 0 : 8) + 122, 202), Color.Yellow);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // Index 0 is the charge page and any other value the switch page. The second press
                // takes the index to 2 and pops the screen, and OnPush sets it back to 0 for the
                // next showing.
                screenIndex++;

                if (screenIndex > 1)
                {
                    GaltaVikGame.PopScreen(this);
                }
            }
            base.Update(gameTime);
        }
    }
}

/*
 * A dialog screen that shows a message one page at a time and removes itself when confirm is
 * pressed after the last page. Setting Message splits it into words, and TextLines.Fill packs them
 * into the five-line buffer, returning the index of the first word not yet shown. Each confirm
 * press fills the next page until no words remain. Draw renders the window and the lines, plus a
 * flipped arrow while more words remain.
 */
using System;
using GaltaVik;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Menu
{
    partial class MessageBoxScreen : GameScreen
    {
        protected GaltaVikGame GaltaVikGame
        {
            get { return (GaltaVikGame)game; }
        }

        protected Texture2D dialogWindow;

        protected int maxLineLength = 50;
        protected float fontScale = 1.0f;
        protected string message;
        /// <summary>
        /// One page: five lines, drawn 8 px apart.
        /// </summary>
        protected string[] lines = new string[5];

        /// <summary>
        /// Words of the current message; nextWord is the cursor into it, advanced a page at a time.
        /// </summary>
        string[] words;
        int nextWord;

        protected Texture2D moreArrow;
        protected SpriteFont smallFont;

        public String Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                this.words = message.Split(' ');
                nextWord = 0;
                // UpdateLines does nothing before LoadContent sets the font. If Message is set
                // earlier, the lines stay empty until the first confirm press fills page one.
                UpdateLines();
            }
        }


        public MessageBoxScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            dialogWindow = Content.Load<Texture2D>("Menu//messageWindow");
            moreArrow = Content.Load<Texture2D>("Menu//MoreArrow");
            smallFont = Content.Load<SpriteFont>("MenuFont");
            // Spacing also feeds MeasureString, so it affects the 150-px fit test in UpdateLines.
            smallFont.Spacing = 1;
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                    || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // While words remain, confirm turns the page; once all words are shown, it closes
                // the screen.
                if (nextWord < words.Length)
                {
                    UpdateLines();
                }
                else
                {
                    this.GaltaVikGame.PopScreen(this);
                }
            }
            base.Update(gameTime);
        }

        protected void UpdateLines()
        {
            if (smallFont != null)
                nextWord = TextLines.Fill(words, nextWord, lines, line => smallFont.MeasureString(line).X <= 150);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.Begin();
            SpriteBatch.Draw(dialogWindow, Vector2.Zero, Color.White);
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines start at (120, 58) and step down 8 px, so the fifth line sits at y 90.
                Vector2 centered = new Vector2(120, 58 + i * 8);
                SpriteBatch.DrawString(smallFont, lines[i], centered, Color.White);
            }
            if (nextWord < words.Length)
            {
                SpriteBatch.Draw(moreArrow, new Rectangle(265, 50, moreArrow.Width, moreArrow.Height), null, Color.White, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);
            }
            SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

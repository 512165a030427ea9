/*
 * Shows a message wrapped into pages of four lines, with a vertical list of options and a cursor
 * for picking one. Setting Message splits the text into words and fills the first page through
 * UpdateLines, which needs the font from LoadContent, so LoadContent must run first. Callers fill
 * Options, set Message, call Show, then call Update and Draw while Open is true. Update moves the
 * cursor with wraparound, and confirm either shows the next page or closes the prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Menu
{
    /// <summary>
    /// Used to display a question to the player and have the player select
    /// one of several available options, Yes or No, for example
    /// </summary>
    public partial class MenuPrompt
    {
        protected Game game;

        public Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }
        protected GraphicsDevice graphicsDevice;

        public Microsoft.Xna.Framework.Content.ContentManager Content
        {
            get { return content; }
        }
        protected ContentManager content;

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }
        protected SpriteBatch spriteBatch;

        private String[] words;
        // Max line length of the message window
        private int maxLineLength = 50;
        /// <summary>
        /// Index in words of the first word not yet placed in lines; while it is below
        /// words.Length, more text remains.
        /// </summary>
        private int nextWord;

        protected float fontScale = 1.0f;
        /// <summary>
        /// Draw renders all four entries 12 pixels apart, so one page holds at most four lines.
        /// </summary>
        protected String[] lines = new String[4];
        public List<String> Options = new List<String>();
        
        private int selectedOption = 0;
        /// <summary>
        /// Indexes Options directly, so Options needs at least one entry before this is read.
        /// </summary>
        public String SelectedOption
        {
            get { return Options[selectedOption]; }
        }

        private Texture2D cursor;
        private Texture2D dialogWindow;
        private Texture2D promptWindow;

        protected Texture2D moreArrow;
        protected SpriteFont smallFont;
        
        private String message;
        /// <summary>
        /// This is the main message that the prompt is asking the user
        /// </summary>
        public String Message
        {
            
            get { return message; }
            // Each assignment restarts paging at the first word; before LoadContent the font is
            // null, so lines are not refilled.
            set {
                message = value;
                words = message.Split(' ');
                nextWord = 0;
                UpdateLines();
            }
        }

        private bool open;
        public bool Open
        {
            get { return open; }
        }

        public GaltaVikGame GaltaVikGame
        {
            get { return (GaltaVikGame)game;  }
        }


        public MenuPrompt(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
        {
            this.game = game;
            this.graphicsDevice = graphicsDevice;
            this.content = content;
            this.spriteBatch = spriteBatch;
        }

        public void Show()
        {
            // Only the cursor and the open flag reset here; paging keeps whatever position the
            // last Message assignment left.
            selectedOption = 0;
            open = true;
        }

        public void LoadContent()
        {
             dialogWindow = content.Load<Texture2D>("HUD//promptMessageWindow");
             promptWindow = content.Load<Texture2D>("HUD//promptWindow");
            moreArrow = content.Load<Texture2D>("Menu//MoreArrow");
            smallFont = content.Load<SpriteFont>("DialogFont");
            // The extra pixel between characters also widens MeasureString results, and
            // UpdateLines wraps by those results.
            smallFont.Spacing = 1;
            cursor = content.Load<Texture2D>("Menu//smallCursor");
        }

       

        /// <summary>
        /// Up and Down wrap around: with two options, Down from index 1 goes to 0 and Up from 0
        /// goes to 1. Confirm shows the next page while words remain, and only closes the prompt
        /// once all text has been shown.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                selectedOption++;
                if (selectedOption >= Options.Count)
                    selectedOption = 0;
                GaltaVik.GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                selectedOption--;
                if (selectedOption < 0)
                    selectedOption = Options.Count - 1 ;
                GaltaVik.GaltaVikGame.PlaySFX("CursorMoved");
            }

            // Check for button press
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
                || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // If there is still dialog remaining, show it!
                if (nextWord < words.Length)
                    UpdateLines();
                else
                    // we are out of whatever's to show, everything... close the window...
                    open = false;

                           
            }
        }

        protected void UpdateLines()
        {
            // Fill places words from nextWord into lines, keeping each line within 300 pixels of
            // width, and returns the index of the first word left over.
            if (smallFont != null)
                nextWord = TextLines.Fill(words, nextWord, lines, line => smallFont.MeasureString(line).X <= 300);
        }

        public void Draw(GameTime gameTime)
        {
            // The 50-pixel vertical translation applies to everything drawn below, so all
            // coordinates are relative to it.
            Vector2 placement = new Vector2(0f, 50f);

            // Begin drawing in relation to (0,0) of the Window
            SpriteBatch.Begin(SpriteSortMode.Immediate,
                BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone,
                null,
                Matrix.CreateTranslation(placement.X,
                placement.Y, 0f));


            SpriteBatch.Draw(dialogWindow, new Vector2(0, 0), Color.White);
            SpriteBatch.Draw(promptWindow, new Vector2(0, 0), Color.White);

            for (int iLine = 0; iLine < lines.Length; iLine++)
            {
                Vector2 lineLocation = new Vector2(50, 24 + iLine * 12);
                
                SpriteBatch.DrawString(smallFont, lines[iLine], lineLocation, Color.Black);
                // The white copy is drawn one pixel up and left of the black copy, so the black
                // shows as a drop shadow down and right.
                --lineLocation.X;
                --lineLocation.Y;
                SpriteBatch.DrawString(smallFont, lines[iLine], lineLocation, Color.White);
            }

            // The flipped arrow marks that confirm will show another page rather than close.
            if (nextWord < words.Length)
                SpriteBatch.Draw(moreArrow, new Rectangle(355, 71, moreArrow.Width, moreArrow.Height),
                    null, Color.White, 0, Vector2.Zero, SpriteEffects.FlipVertically, 0);

            for (int iOption = 0; iOption < Options.Count; iOption++)
            {
                // Options sit 14 pixels apart with the same one-pixel shadow; the cursor sits 11
                // pixels to the left, 4 pixels lower than its option's text.
                SpriteBatch.DrawString(smallFont, Options[iOption], new Vector2(196, 66 + 14 * iOption), Color.Black);
                SpriteBatch.DrawString(smallFont, Options[iOption], new Vector2(195, 65 + 14 * iOption), Color.White);
                if (selectedOption == iOption)
                    SpriteBatch.Draw(cursor, new Vector2(184, 69 + 14 * iOption), Color.White);
            }

            SpriteBatch.End();
        }
    }
}

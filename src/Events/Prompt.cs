/*
 * Shows a paged message with a list of selectable options and, once the player confirms on the
 * last page, runs the event tied to the chosen option. LoadXML reads the message and builds one
 * child Event per option node. Setting Message splits the text into words and fills the first page
 * through UpdateLines. Update moves the selection with wrapping and, on confirm, either advances
 * to the next page or ends the prompt and queues the chosen option's event if it has sub-events.
 * Draw renders both windows, the current page, a more arrow while words remain, and the options
 * with a cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace GaltaVik.Events
{
    /// <summary>
    /// Prompts the player with a message and a list of options.
    /// </summary>
    public partial class Prompt : Event
    {
        #region Declarations

        private string message;

        /// <summary>
        /// The message split on spaces; nextWord is the index of the first word not yet shown, so
        /// nextWord &lt; words.Length means more pages remain.
        /// </summary>
        private string[] words;
        private int nextWord;

        protected float fontScale = 1f;
        private int maxLineLength = 50;
        /// <summary>
        /// The current page: four lines of at most maxLineLength (50) characters, rewritten by each
        /// UpdateLines call.
        /// </summary>
        protected string[] lines = new string[4];

        /// <summary>
        /// options and events are parallel lists: events[i] runs when options[i] is chosen, so
        /// selectedOption indexes both.
        /// </summary>
        protected List<string> options = new List<string>();
        protected List<Event> events = new List<Event>();

        private int selectedOption;

        private Texture2D cursor;
        private Texture2D dialogWindow;
        private Texture2D promptWindow;
        protected Texture2D moreArrow;
        protected SpriteFont smallFont;

        #endregion

        public Prompt(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void LoadXML(XElement node)
        {
            this.Message = node.Attribute("Message").Value;

            // Options are read from the children of the first child element; each option node
            // supplies its Text attribute and is also loaded as a full Event, then initialized and
            // given its content straight away.
            foreach (XElement optionNode in node.Elements().First().Elements())
            {
                this.options.Add(optionNode.Attribute("Text").Value);
                Event e = new Event(this.fieldScreen);
                e.LoadXML(optionNode);
                e.Initialize();
                e.LoadContent();
                this.events.Add(e);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void LoadContent()
        {
            this.dialogWindow = this.fieldScreen.Content.Load<Texture2D>(@"HUD//promptMessageWindow");
            this.promptWindow = this.fieldScreen.Content.Load<Texture2D>(@"HUD//promptWindow");
            this.moreArrow = this.fieldScreen.Content.Load<Texture2D>(@"Menu//MoreArrow");
            this.smallFont = this.fieldScreen.Content.Load<SpriteFont>("DialogFont");
            this.smallFont.Spacing = 1f;
            this.cursor = this.fieldScreen.Content.Load<Texture2D>(@"Menu//smallCursor");

            base.LoadContent();
        }

        public string Message
        {
            get { return this.message; }
            set
            {
                this.message = value;
                // Setting the message resets paging to the first word and immediately fills the
                // first page.
                this.words = message.Split(' ');
                this.nextWord = 0;
                this.UpdateLines();
            }
        }

        public override void BeginEvent()
        {
            this.selectedOption = 0;
            base.BeginEvent();
        }

        public override void Update(GameTime gameTime)
        {
            if (InputManager.InputDirectionPressed(InputDirection.Down))
            {
                this.selectedOption++;
                // Selection wraps around: with three options, Down from index 2 goes to 0 and Up
                // from 0 goes to 2.
                if (this.selectedOption >= this.options.Count)
                {
                    this.selectedOption = 0;
                }

                GaltaVikGame.PlaySFX("CursorMoved");
            }
            else if (InputManager.InputDirectionPressed(InputDirection.Up))
            {
                this.selectedOption--;
                if (this.selectedOption < 0)
                {
                    this.selectedOption = this.options.Count - 1;
                }
                GaltaVikGame.PlaySFX("CursorMoved");
            }

            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) || InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // Confirm first pages through the message; only on the last page does it end the
                // prompt and act on the selection.
                if (this.nextWord < this.words.Length)
                {
                    this.UpdateLines();
                }
                else
                {
                    this.EndEvent();
                    // The chosen event is queued and begun only if it has sub-events, so an option
                    // with none just closes the prompt.
                    if (this.events[this.selectedOption].SubEvents.Count > 0)
                    {
                        this.fieldScreen.AddEventToQueue(this.events[this.selectedOption]);
                        this.events[this.selectedOption].BeginEvent();
                    }
                }
            }

            base.Update(gameTime);
        }

        protected void UpdateLines()
        {
            // TextLines.Fill packs words starting at nextWord into the lines array, accepting a
            // line only while its length stays within maxLineLength, and returns the index of the
            // next word to show.
            this.nextWord = TextLines.Fill(this.words, this.nextWord, this.lines, line => line.Length <= this.maxLineLength);
        }

        public override void Draw(GameTime gameTime)
        {
            this.fieldScreen.SpriteBatch.Begin();
            this.fieldScreen.SpriteBatch.Draw(this.dialogWindow, Vector2.Zero, Color.White);
            this.fieldScreen.SpriteBatch.Draw(this.promptWindow, Vector2.Zero, Color.White);

            for (int i = 0; i < this.lines.Length; i++)
            {
                // Lines sit 12 pixels apart starting at y 24; each is drawn in black, then again
                // in white one pixel up and to the left, which gives a drop shadow.
                Vector2 pos = new Vector2(50, 24 + (i * 12));
                this.fieldScreen.SpriteBatch.DrawString(this.smallFont, this.lines[i], pos, Color.Black);
                pos.X--;
                pos.Y--;
                this.fieldScreen.SpriteBatch.DrawString(this.smallFont, this.lines[i], pos, Color.White);
            }

            // The flipped arrow shows that pressing confirm will bring up another page rather than
            // end the prompt.
            if (this.nextWord < this.words.Length)
            {
                this.fieldScreen.SpriteBatch.Draw(this.moreArrow, new Rectangle(355, 71, this.moreArrow.Width, this.moreArrow.Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.FlipVertically, 0f);
            }

            // Options are listed 14 pixels apart from y 65 with the same one-pixel black shadow,
            // and the cursor is drawn 11 pixels to the left of the selected option and 4 pixels
            // lower.
            for (int i = 0; i < this.options.Count; i++)
            {
                this.fieldScreen.SpriteBatch.DrawString(this.smallFont, this.options[i], new Vector2(196, 66 + (i * 14)), Color.Black);
                this.fieldScreen.SpriteBatch.DrawString(this.smallFont, this.options[i], new Vector2(195, 65 + (i * 14)), Color.White);

                if (this.selectedOption == i)
                {
                    this.fieldScreen.SpriteBatch.Draw(this.cursor, new Vector2(184, 65 + 4 + (i * 14)), Color.White);
                }
            }

            this.fieldScreen.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}

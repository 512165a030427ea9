/*
 * Shows the backstory as five paragraphs, word-wrapped once at load, across three pages:
 * paragraphs 0–1, 2–3 and 4. Within a page each paragraph fades in after the one before. Update
 * advances fadeTimer and fadeInPart, and Draw turns them into per-paragraph opacity. Confirm
 * finishes the current fades at once or, when they are done, turns the page, popping the screen
 * after the last page. Start or the back keys pop it at any time. Two wrapped textures scroll
 * behind and over the text, and pages 0 and 2 each show an illustration.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;

namespace GaltaVik
{
    internal class LegendScreen : GameScreen
    {
        #region Declarations
        public GaltaVikGame GaltaVikGame { get { return (GaltaVikGame)game; } }

        /// <summary>
        /// Paragraph indices here are hard-wired into the page logic in Update and Draw.
        /// </summary>
        private string[] parts = new string[]
        {
            "In a time and place before recorded history, man and God " +
            "co-existed. The most enlightened of men were allowed to " +
            "traverse the Astral Plane to enter God's holy realm and seek " +
            "out his advice.  In time, the denizens of the underworld grew resentful of the presence of mortals in the Astral Plane.",
            
            "Defiantly, the Grand Demon Tasrael forged an evil weapon of " +
            "ultimate destructive power. With this \"Chaos Axe\" he rose up " +
            "to challenge God himself. The ensuing battle between the two " +
            "threatened to shred the very fabric of existence.",
            
            "Though he prevailed, God was brought to the brink of death. " +
            "Unable to destroy the Chaos Axe, he hid it from Tasrael by " +
            "casting the axe into the realm of humans. In order to prevent " +
            "the demon from ever recovering his evil weapon, God forever " +
            "shut off the Astral Plane to the world of men.",
            
            "Four seals were created and placed in the human realm. They " +
            "could never be opened from the Astral Plane, nor would any " +
            "being ever be able to pass between the two realities as long " +
            "as even a single seal remained in place.",

            "However, these are only legends...tales half-forgotten by most. " +
            "The Seals themselves have never been seen by any person alive, " +
            "and most people pay no mind to the tale. After all, the world " +
            "has known thousands of years of uninterrupted peace. That is, " +
            "until \"He\" appeared...",
            
        };
        /// <summary>
        /// startPart to endPart is the range of paragraphs drawn. fadeInPart is the one fading in;
        /// lower indices draw opaque and higher ones hidden.
        /// </summary>
        private int startPart = 0;
        private int fadeInPart = 0;

        protected SpriteFont smallFont;

        private int endPart = 1;

        private float fadeDuration = 1500f;
        private Timer fadeTimer = new Timer();


        /// <summary>
        /// Recomputed every Update from pressStartTimer as a pulse between 0 and 1.
        /// </summary>
        private float pressStartOpacity = 0f;
        Timer pressStartTimer = new Timer();


        private Texture2D chaosAxe;
        /// <summary>
        /// Replaced in OnPush by a start position off the left edge.
        /// </summary>
        private Vector2 chaosAxePosition = new Vector2(20,20);
        private float chaosAxeOpacity = 0f;

        private Texture2D temple;
        private Vector2 templePosition = new Vector2(0, 0);
        private float templeOpacity = 0f;
        List<List<string>> partLines = new List<List<string>>();

        private Texture2D background;
        private Vector2 backGroundOffset = new Vector2(0, 0);

        private Texture2D foreground;
        private Vector2 foreGroundOffset = new Vector2(0, 0);

        SpriteFont tinyFont;
        #endregion
        #region Initialization and Content

        public LegendScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content,
            SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {

        }

        public override void LoadContent()
        {
            smallFont = Content.Load<SpriteFont>("DialogFont");
            smallFont.Spacing = 1;
            chaosAxe = Content.Load<Texture2D>("Intro//Legend//ChaosAxeIntro");
            temple = Content.Load<Texture2D>("Intro//Legend//TempleIntro");

            background = Content.Load<Texture2D>("Amethyst");
            foreground = Content.Load<Texture2D>("CloudLayer");
            tinyFont = Content.Load<SpriteFont>("040b03");
            tinyFont.Spacing = 1;

            // Wraps each paragraph at 50 characters. A word starts a new line when the line's
            // length, trailing space included, plus the word's length exceeds 50. A 45-character
            // line and a 6-letter word give 51, so the word moves down.
            for (int i = 0; i < parts.Length; i++)
            {
                List<string> lines = new List<string>();

                string[] words = parts[i].Split(' ');

                string line = string.Empty;

                // A first word over 50 characters adds an empty line before it. Double spaces in
                // the text give an empty word and so an extra space.
                for (int j = 0; j < words.Length; j++)
                {
                    if (line.Length + words[j].Length > 50)
                    {
                        lines.Add(line);
                        line = words[j] + ' ';
                    }
                    else
                    {
                        line = line + words[j] + ' ';
                    }
                }

                // Adds the last partial line; every line keeps a trailing space.
                lines.Add(line);

                partLines.Add(lines);
            }

            base.LoadContent();
        }
        #endregion

        /// <summary>
        /// Reads chaosAxe.Width, so LoadContent must have run before the screen is pushed. The axe
        /// and temple opacities are not reset here.
        /// </summary>
        public override void OnPush()
        {
            // Reset the display
            fadeInPart = 0;
            startPart = 0;
            endPart = 1;
            fadeTimer.Play(fadeDuration);
            // Starts the axe wholly left of the screen at y 55, and Update slides it right from
            // there.
            chaosAxePosition = new Vector2(0 - chaosAxe.Width, 55);
        }

        #region Update and Draw
        /// <summary>
        /// The source rectangle is twice the texture's size and LinearWrap repeats the texture into
        /// it. The floored offset shifts which part is sampled, which scrolls the layer.
        /// </summary>
        private void DrawBackground()
        {
            int xOffset = (int)(Math.Floor(backGroundOffset.X));
            int yOffset = (int)(Math.Floor(backGroundOffset.Y));

            Rectangle sourceRectangle = new Rectangle(
                xOffset,
                yOffset,
                background.Width * 2,
                background.Height * 2
                );

            SpriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.Opaque,
                    SamplerState.LinearWrap,
                    DepthStencilState.None,
                    RasterizerState.CullNone,
                    null,
                    Matrix.Identity
                    );
            spriteBatch.Draw(
                background,
                Vector2.Zero,
                sourceRectangle,
                Color.White * 0.3f,
                0, Vector2.Zero, 1, SpriteEffects.None, 0);
            SpriteBatch.End();
        }

        /// <summary>
        /// Same tiling as DrawBackground, but added over the scene at 0.4 strength.
        /// </summary>
        private void DrawForeground()
        {
            int xOffset = (int)(Math.Floor(foreGroundOffset.X));
            int yOffset = (int)(Math.Floor(foreGroundOffset.Y));

            Rectangle sourceRectangle = new Rectangle(
                xOffset,
                yOffset,
                foreground.Width * 2,
                foreground.Height * 2
                );
            SpriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.Additive,
                    SamplerState.LinearWrap,
                    DepthStencilState.None,
                    RasterizerState.CullNone,
                    null,
                    Matrix.Identity
                    );
            spriteBatch.Draw(
                foreground,
                Vector2.Zero,
                sourceRectangle,
                Color.White * 0.4f,
                0, Vector2.Zero, 1, SpriteEffects.None, 0);
            SpriteBatch.End();
        }
        public override void Draw(GameTime gameTime)
        {
            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            DrawBackground();
            // Illustration and text go in their own batch, between the two scrolling layers.
            spriteBatch.Begin();

            // Text starts at (60, 24). Each line moves down 12 px and each paragraph adds a 24 px
            // gap, so a 4-line paragraph 0 puts paragraph 1 at y 96.
            Vector2 offset = new Vector2(60, 24);
            Vector2 tileOffset = new Vector2(6, 12);

            if (startPart == 0)
            {
                spriteBatch.Draw(chaosAxe, chaosAxePosition, Color.White * chaosAxeOpacity);
            }
            else if (startPart == 2)
            {
                spriteBatch.Draw(temple, Vector2.Zero, Color.White * templeOpacity);
            }

            for (int part = startPart; part <= endPart; part++)
            {
                for (int j = 0; j < partLines[part].Count; j++)
                {
                    float opacity = 1.0f;

                    // The paragraph being faded uses the timer fraction. Later ones stay hidden,
                    // and earlier ones, or all of them once the timer has stopped on the last,
                    // draw at full opacity.
                    if (fadeTimer.Running && part == fadeInPart)
                        opacity = fadeTimer.CounterPercent;
                    else if (part > fadeInPart)
                        opacity = 0f;

                    spriteBatch.DrawString(smallFont, partLines[part][j], offset, Color.Gainsboro * opacity);

                    offset.Y += tileOffset.Y;
                }

                offset.X = 60;
                offset.Y += 2 * tileOffset.Y;
            }

            if (InputManager.ControllerAvailable)
                spriteBatch.DrawString(tinyFont, "Press \"START\" To Skip", new Vector2(280, 6), Color.White);
            else
                spriteBatch.DrawString(tinyFont, "Press \"ESC\" To Skip", new Vector2(280, 6), Color.White);

            // Click indicater
            if (InputManager.ControllerAvailable)
                spriteBatch.DrawString(tinyFont, "Press \"A\" To Continue", new Vector2(160, 200), Color.Yellow);
            else
               spriteBatch.DrawString(tinyFont, "Press \"ENTER\" To Continue", new Vector2(160, 200), Color.Yellow);
            spriteBatch.End();
            DrawForeground();
        }

        public override void Update(GameTime gameTime)
        {

            // Skipping pops the screen, but the rest of this Update still runs.
            if (InputManager.ButtonJustPressed(Buttons.Start) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.BackKeys))
            {
                GaltaVikGame.PopScreen(this);
            }

            // Fade in
            if (fadeTimer.Running)
            {
                fadeTimer.Update(gameTime);

                // Chains fades within a page. On page 0, paragraph 0 fades over 1500 ms, then
                // paragraph 1 over the next 1500 ms. After the last paragraph the timer is left
                // complete, which the confirm check reads as "page finished".
                if (fadeTimer.Complete)
                    if (fadeInPart < endPart)
                    {
                        fadeInPart++;
                        fadeTimer.Play(fadeDuration);
                    }

            }

            // Intro part logic
            if (startPart == 0)
            {
                // Steps per Update, not per elapsed time: the axe moves 0.33 px right and gains
                // 0.001 opacity each call until its x reaches 50.
                if (chaosAxePosition.X < 50)
                {
                    chaosAxePosition += new Vector2(0.33f, 0);
                    chaosAxeOpacity += 0.001f;
                }
            }
            else if (startPart == 2)
            {
                // Grows by 0.001 per Update for as long as page 2 is shown.
                templeOpacity += 0.001f;
            }

            // Add event for advancing
            if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton) ||
                InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
            {
                // With fades done, confirm moves page 0 to paragraphs 2–3 and page 2 to paragraph
                // 4, and pops the screen from the last page. The new page's first paragraph then
                // starts fading.
                if (fadeTimer.Complete)
                {
                    if (startPart == 0)
                    {
                        fadeInPart = 2;
                        startPart = 2;
                        endPart = 3;
                    }
                    else if (startPart == 2)
                    {
                        fadeInPart = 4;
                        startPart = 4;
                        endPart = 4;
                    }
                    else
                    {
                        if (startPart > 0)
                        {
                            GaltaVikGame.PopScreen(this);
                        }
                    }
                    fadeTimer.Play(fadeDuration);
                }
                else
                {
                    // Mid-fade, pushing fadeInPart past endPart makes Draw show every paragraph on
                    // the page at full opacity.
                    fadeInPart = endPart + 1;
                    fadeTimer.Stop();
                }
            }

            pressStartTimer.Update(gameTime);

            if (!pressStartTimer.Running)
                pressStartTimer.Play(3000f);
            // |sin(π·p)| rises from 0 to 1 and back over each 3000 ms cycle, peaking at 1500 ms.
            pressStartOpacity = (float)Math.Abs(Math.Sin(Math.PI * pressStartTimer.CounterPercent));

            // Both layers drift 0.33 px per Update, in opposite horizontal directions, so they
            // slide against each other.
            backGroundOffset += new Vector2(0.33f, 0.33f);
            foreGroundOffset += new Vector2(-0.33f, 0.33f);
            base.Update(gameTime);
        }


        #endregion
    }
}

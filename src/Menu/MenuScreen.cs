/*
 * A base screen for menus. It loads the shared menu icons, cursor textures and a single menu font,
 * and it gives derived screens a helper that draws a label with a right-aligned value. Opening and
 * closing sounds play on push and pop, before the base handling.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GaltaVik.Menu
{
    public class MenuScreen : GameScreen
    {
        #region Content
        protected Texture2D itemBox;
        protected Texture2D itemIcons;
        protected Texture2D spellIcons;
        protected Texture2D cursor;
        protected Texture2D smallCursor;
        protected Texture2D moreArrow;
        protected SpriteFont font;
        /// <summary>
        /// All six are set to the same font object in LoadContent, so changing one's Spacing
        /// changes them all.
        /// </summary>
        protected SpriteFont statFont, smallFont, defaultFont, menuFont, informationFont, dialogFont;
        #endregion

        #region State
        protected Vector2 cursorPosition;
        protected int cursorSelection;
        protected int cursorOptions = 6;
        protected float fontScale = 1f;
        #endregion

        public GaltaVikGame GaltaVikGame { get { return (GaltaVikGame)this.game; } }

        public MenuScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch) { }

        public override void LoadContent()
        {
            spellIcons = Content.Load<Texture2D>(@"Menu//SpellIcons");
            itemIcons = Content.Load<Texture2D>(@"Menu//ItemIcons");
            itemBox = Content.Load<Texture2D>(@"Menu//ItemBox");
            cursor = Content.Load<Texture2D>(@"Menu//Cursor");
            smallCursor = Content.Load<Texture2D>(@"Menu//smallCursor");
            moreArrow = Content.Load<Texture2D>(@"Menu//MoreArrow");
            font = Content.Load<SpriteFont>(@"MenuFont");
            font.Spacing = 1f;
            statFont = smallFont = defaultFont = menuFont = informationFont = dialogFont = font;
            // The cursor is placed at (280, 100) each time content loads.
            cursorPosition = new Vector2(280, 100);
            base.LoadContent();
        }

        /// <summary>
        /// Returns the X at which text must start to end at x; for example, text 30 pixels wide
        /// with x = 200 starts at 170.
        /// </summary>
        protected float AlignTextRight(string text, SpriteFont font, int x)
        {
            return x - font.MeasureString(text).X;
        }

        /// <summary>
        /// The label is left-aligned at labelX and the value ends at valueX, both on row y at
        /// fontScale.
        /// </summary>
        protected void DrawLabeledValue(String label, String value, int labelX, int valueX, int y)
        {
            spriteBatch.DrawString(font, label, new Vector2(labelX, y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, value, new Vector2(AlignTextRight(value, font, valueX), y), Color.White, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
        }

        public override void OnPush()
        {
            GaltaVikGame.PlaySFX("MenuWindowOpened");
            base.OnPush();
        }

        public override void OnPop()
        {
            GaltaVikGame.PlaySFX("MenuWindowClosed");
            base.OnPop();
        }
    }
}

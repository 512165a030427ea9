/*
 * An intro screen that shows story text over prison artwork. The constructor fills the inherited
 * lines array with 21 lines split over two pages. LoadContent loads three background textures, and
 * Draw picks one of them from currentPage before drawing the text over it. Reset and Update only
 * forward to the IntroScreen base, so this screen adds no paging or timing logic of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.GamerServices;

namespace GaltaVik.Intro
{
    // TWO PAGES
    class IntroScreen6 : IntroScreen
    {
         /// <summary>
         /// These are the backgrounds for the three page cases chosen in Draw.
         /// </summary>
         Texture2D prison1;
        Texture2D prison2;
        Texture2D prison3;

        Timer scrollTimer = new Timer();

        public IntroScreen6(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            // Index 8 is an empty string, so page 2 opens with an empty entry.
            lines = new string[21];

         // PAGE 1
            lines[0]  = "Shortly after his imprisonment, Galvis discovered";
            lines[1] =  "a kindred spirit -- An old thief who hated the";
            lines[2] =  "world as much as he did.";
            lines[3] =  "\"Galvis, I know that you want destroy the world,";
            lines[4] =  "but you can't do it through brute force alone!";
            lines[5] =  "you need a better plan.\"";
            lines[6] =  "\"I'm listening - but make it quick, old man! I tire of";
            lines[7] =  "your senseless banter!\"";

            // PAGE 2
            lines[8] =  "";
            lines[9] =  "\"Years ago, I was looting a Pyramid in the Southern";
            lines[10] = "Desert. I snuck past a sleeping Medusa and entered";
            lines[11] = "a room...in it was one of \"The Seals\"\"";
            lines[12] = "\"YOU actually saw one of the Seals?  Then the legend";
            lines[13] = "must be true!  If I can open the seals and unleash";
            lines[14] = "the power of the Chaos Axe...\"";
            lines[15] = "\"Yes!  With that axe not even God himself could";
            lines[16] = "stop you!  Your path of destruction would reach from";
            lines[17] = "here across the entire Astral Plane...\"";
            lines[18] = "\"Then I will have vengeance against all who wronged me!";
            lines[19] = "King Jerric... Tarkan... even God! They ALL will die,";
            lines[20] = "and I will crush this miserable world!\"";
        }

        public override void LoadContent()
        {
             prison1 = content.Load<Texture2D>("Intro//Screen6//prison1");
            prison2 = content.Load<Texture2D>("Intro//Screen6//prison2");
            prison3 = content.Load<Texture2D>("Intro//Screen6//prison3");

            base.LoadContent();
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            // Clearing after Begin still happens before the sprites appear, because a default
            // SpriteBatch only sends its draws to the device at End.
            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            // Page 0 shows prison1, odd pages show prison3, and other even pages show prison2. For
            // example, pages 1, 2 and 3 show prison3, prison2 and prison3.
            if (currentPage == 0)
            {
                spriteBatch.Draw(prison1, Vector2.Zero, null, AdjustedColor, 0f,
                Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else if ((currentPage % 2) == 1) // PAGE 1
            {
                spriteBatch.Draw(prison3, Vector2.Zero, null, AdjustedColor, 0f,
                Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
            else // PAGE 2
            {
                spriteBatch.Draw(prison2, Vector2.Zero, null, AdjustedColor, 0f,
                Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
          
            // The text is drawn in the same batch after the background, so it sits on top.
            DrawText();
            spriteBatch.End();
        }

        /// <summary>
        /// This only forwards to the base and adds no per-frame logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}

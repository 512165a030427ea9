/*
 * Intro slide that draws a village backdrop, a foreground that alternates between two images and
 * slides left, and three caption lines through the base DrawText. Reset starts both timers. Update
 * loops the 500 ms animation timer and lets the 5000 ms scroll timer run once, and Draw reads
 * their progress to choose the image and its offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Intro
{
    class IntroScreen2 : IntroScreen
    {
        private Texture2D overlookingVillage;
        private Texture2D overlookingVillageFG1;
        private Texture2D overlookingVillageFG2;

        private Timer animTimer = new Timer();
        private Timer scrollTimer = new Timer();

        public IntroScreen2(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
            : base(game, graphicsDevice, content, spriteBatch)
        {
            lines = new string[3];
            lines[0] = "The Dark Knight ravaged the land and terrorized";
            lines[1] = "the populace like nothing else in recorded history.";
            lines[2] = "Any village that he visited faced certain annihilation.";
        }

        public override void LoadContent()
        {
            overlookingVillage = content.Load<Texture2D>("Intro//Screen2/OverlookingVillage");
            overlookingVillageFG1 = content.Load<Texture2D>("Intro//Screen2/OverlookingVillageFG1");
            overlookingVillageFG2 = content.Load<Texture2D>("Intro//Screen2/OverlookingVillageFG2");

            base.LoadContent();
        }

        public override void Reset()
        {
            animTimer.Play(500);
            scrollTimer.Play(5000);
            base.Reset();
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            graphicsDevice.Clear(GaltaVikGame.BlackColor);

            spriteBatch.Draw(overlookingVillage, Vector2.Zero, null, AdjustedColor, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

            Texture2D frontGround = overlookingVillageFG1;
            // The foreground switches at the halfway point, so each image shows for 250 ms of
            // every 500 ms cycle.
            if (animTimer.CounterPercent > 0.5)
            {
                frontGround = overlookingVillageFG2;
            }
            // X is -18 plus half the image width times the remaining scroll fraction. A
            // 480-pixel-wide image starts at 222 and reaches -18 after 5 seconds.
            spriteBatch.Draw(frontGround, new Vector2(-18 + (frontGround.Width * 0.5f) * (1 - scrollTimer.CounterPercent), 0), null, AdjustedColor, 0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

            DrawText();

            spriteBatch.End();
        }
        public override void Update(GameTime gameTime)
        {
            animTimer.Update(gameTime);
            if (animTimer.Complete)
            {
                animTimer.Play(500);
            }

            // The scroll timer is never restarted here, so after it completes the foreground stays
            // at its final position.
            if (scrollTimer.Running)
            {
                scrollTimer.Update(gameTime);
            }
            base.Update(gameTime);
        }
    }
}

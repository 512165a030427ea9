/*
 * Asynchronous event that drops fifteen boulder sprites down the screen until ninety have reached
 * the bottom of the camera bounds. BeginEvent places each boulder at a random x across the camera
 * width, up to 500 pixels above the camera position, with its own random speed factor. Update
 * moves the boulders and sends any that pass the bottom back to the top until the count is
 * reached. The event ends once no boulder is still falling, and Draw paints every boulder with the
 * first texture.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik.Events
{
    class FallingBoulders : Event
    {
        /// <summary>
        /// Total number of boulder landings after which slots stop being sent back to the top.
        /// </summary>
        const int maxBoulders = 90;

        Texture2D boulder1;
        Texture2D boulder2;

        Vector2 speed = new Vector2(0, 4);
        /// <summary>
        /// The array's length of fifteen sets how many boulders fall at once; BeginEvent replaces
        /// every entry with a random position.
        /// </summary>
        Vector2[] boulderPositions = new Vector2[]{
                    new Vector2(0, 48),
                    new Vector2(14, 49),
                    new Vector2(30, 49),
                    new Vector2(47, 48),
                    new Vector2(7, 39),
                    new Vector2(21, 41),
                    new Vector2(36, 40),
                    new Vector2(44,37),
                    new Vector2(32,32) - new Vector2(0,1),
                    new Vector2(6,31),
                    new Vector2(19,31),
                    new Vector2(27,23),
                    new Vector2(16,24) - new Vector2(0,2),
                    new Vector2(36,23),
                    new Vector2(24,15) - new Vector2(0, 2),
                    };

        /// <summary>
        /// Per-boulder multiplier on speed, set in BeginEvent to 1 plus a random fraction.
        /// </summary>
        float[] boulderSpeeds = new float[15];

        /// <summary>
        /// Incremented each time a boulder is found at or below the camera bottom; it is checked
        /// against maxBoulders to decide on respawning.
        /// </summary>
        int bouldersFell;



        public override bool Asynchronous
        {
            get
            {
                return true;
            }
        }

        public FallingBoulders(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        public override void BeginEvent()
        {

            for (int i = 0; i < boulderPositions.Length; i++)
            {

                boulderPositions[i] = fieldScreen.Camera + new Vector2(
                    GaltaVikGame.Random.Next(fieldScreen.CameraBounds.Width),
                    -GaltaVikGame.Random.Next(500));

                boulderSpeeds[i] = 1 + (float)GaltaVikGame.Random.NextDouble();

            }

            base.BeginEvent();
        }

        public override void LoadContent()
        {

            boulder1 = fieldScreen.Content.Load<Texture2D>("boulder1");
            boulder2 = fieldScreen.Content.Load<Texture2D>("boulder2");
             
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {

            bool stillFalling = false;

            for (int i = 0; i < boulderPositions.Length; i++)
            {

                // For example, a factor of 1.5 moves a boulder 6 units down per update, since
                // speed is (0, 4).
                boulderPositions[i] += speed*boulderSpeeds[i];

                if (boulderPositions[i].Y < fieldScreen.CameraBounds.Bottom)
                {
                    stillFalling = true;
                }
                else
                {

                    bouldersFell++;

                    // Respawned boulders start at most 48 above the camera rather than 500, so
                    // later waves arrive sooner than the first.
                    if (bouldersFell < maxBoulders)
                    {
                        stillFalling = true;
                        boulderPositions[i] = fieldScreen.Camera + new Vector2(
                            GaltaVikGame.Random.Next(fieldScreen.CameraBounds.Width),
                            -GaltaVikGame.Random.Next(48));

                    }

                }

            }

            // This is reached only when every boulder is at or below the bottom and the landing
            // count has reached maxBoulders.
            if (!stillFalling)
            {
                EndEvent();
            }


            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {

            // The sprite batch is opened and closed around the boulders so that their drawing
            // stands apart from other batches.
            fieldScreen.BeginSpriteBatch(null, BlendState.AlphaBlend);


            for (int i = 0; i < boulderPositions.Length; i++)
            {

                fieldScreen.SpriteBatch.Draw(boulder1, boulderPositions[i], Color.White);

            }

            fieldScreen.SpriteBatch.End();


            base.Draw(gameTime);
        }
    }
}

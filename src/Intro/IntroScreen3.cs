/*
 * Draws a burning village scene under three lines of narration. Update scrolls a tiling strip of
 * background fire, mirrors the foreground flames whenever their timer completes, and loops a 500
 * ms timer that picks the child's frame. Draw also eases the camera from x -100 to 0 by half a
 * pixel per frame. Reset starts the frame timer and moves the camera back off to the left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Intro
{
	class IntroScreen3 : IntroScreen
	{
		// graphics
		Texture2D villageBG;
		Texture2D villageBGFire;
		Texture2D villageFG;
		Texture2D villageFire;
		Texture2D galvis1;
		Texture2D galvis2;
		/// <summary>
		/// Horizontal offset of the background fire strip; it moves from 0 toward minus the texture
		/// width, then wraps.
		/// </summary>
		Vector2 flamesBGOffset;
		// for animating the fire in front of the building
		SpriteEffects flameFGEffect;

		// wierd camera where the right of the village starts on screen
		Vector2 camera = Vector2.Zero;

		/// <summary>
		/// Loops every 500 ms; in the second half of each cycle, the second child frame is drawn.
		/// </summary>
		Timer animTimer = new Timer();
        Timer flameAnimation = new Timer();

		public IntroScreen3(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
			: base(game, graphicsDevice, content, spriteBatch)
		{
			lines = new String[3];
			lines[0] = "Most men never heard the mournful wails of the women.";
			lines[1] = "For they had already been slaughtered like pigs, their";
			lines[2] = "entrails littering the ground like a pit of bloody vipers.";
		}

		public override void LoadContent()
		{
			// graphic content
			this.villageBG = this.content.Load<Texture2D>(@"Intro//Screen3/VillageBG");
			this.villageBGFire = this.content.Load<Texture2D>(@"Intro//Screen3/villageBGFire");
			this.villageFG = this.content.Load<Texture2D>(@"Intro//Screen3/villageFG");
			this.villageFire = this.content.Load<Texture2D>(@"Intro//Screen3/villageFire");
			this.galvis1 = this.content.Load<Texture2D>(@"Intro//Screen3/galvis1");
			this.galvis2 = this.content.Load<Texture2D>(@"Intro//Screen3/galvis2");

			base.LoadContent();
		}

		/// <summary>
		/// Reset animations (after a button press restart)
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			this.animTimer.Play(500);
			// The camera starts 100 pixels left, and Draw adds 0.5 per frame, so it settles at 0
			// after 200 frames.
			this.camera = new Vector2(-100, 0);
		}

		/// <summary>
		/// Draw the intro screen
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Draw(GameTime gameTime)
		{
			this.spriteBatch.Begin();

			this.graphicsDevice.Clear(GaltaVikGame.BlackColor);

			// progressively slide the village closer into the viewing area
			if (this.camera.X < 0)
				this.camera.X += 0.5f;
			
            Rectangle flamesBGSource;

			// repeated background fire
			flamesBGSource = new Rectangle(0, 0, villageBGFire.Width, villageBGFire.Height);
			// Two copies are drawn side by side, the second one texture width further right, so
			// the strip still fills the view as the offset moves left.
			this.spriteBatch.Draw(villageBGFire, this.flamesBGOffset, flamesBGSource, AdjustedColor);
			this.spriteBatch.Draw(villageBGFire, new Vector2(this.flamesBGOffset.X + villageBGFire.Width, 0), AdjustedColor);
			// draw village and foreground
			this.spriteBatch.Draw(villageBG, camera, AdjustedColor);
			// flameFGEffect mirrors the same flame texture back and forth to fake animation.
			this.spriteBatch.Draw(villageFire, this.camera, null, AdjustedColor, 0, Vector2.Zero, 1, flameFGEffect, 0);
			this.spriteBatch.Draw(this.villageFG, this.camera, AdjustedColor);
			// animate the kid a bit
			Texture2D galvisTexture = galvis1;
			// Past the halfway point of the cycle, for example 300 ms into 500, the second frame
			// is shown.
			if (animTimer.CounterPercent > 0.5)
				galvisTexture = galvis2;
			this.spriteBatch.Draw(galvisTexture, this.camera, null, AdjustedColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

			this.DrawText();
			this.spriteBatch.End();
		}

		/// <summary>
		/// Update logic
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
			this.flamesBGOffset.X -= 0.33f;
			// Wrapping by exactly one width keeps the two copies seamless; with a 320-pixel
			// texture, the offset goes from just past -320 back to just past 0.
			if (this.flamesBGOffset.X <= -this.villageBGFire.Width)
				this.flamesBGOffset.X += this.villageBGFire.Width;

            // animate the fire
            this.flameAnimation.Update(gameTime);
            if (this.flameAnimation.Complete)
            {
                if (this.flameFGEffect == SpriteEffects.None)
                    this.flameFGEffect = SpriteEffects.FlipHorizontally;
                else
                    this.flameFGEffect = SpriteEffects.None;
                // Restarts the timer so the next mirror flip happens 200 ms later.
                this.flameAnimation.Play(200);
            }

			this.animTimer.Update(gameTime);
			if (this.animTimer.Complete)
				this.animTimer.Play(500);

			base.Update(gameTime);
		}
	}
}

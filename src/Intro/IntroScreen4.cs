/*
 * Fourth intro screen, with six lines of narration. A flame background scrolls and loops, the
 * foreground flames flip on a short timer, and an army image slowly grows. Over a ten-second state
 * timer an outline and then a full-color version fade in over the image. LoadContent loads the
 * textures and starts the flame timer, and Reset restarts the state timer and the scale. Update
 * advances the motion and the timers, and Draw layers everything in one sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GaltaVik.Intro
{
	class IntroScreen4 : IntroScreen
	{
		#region Variables

		/// <summary>
		/// Sets how often the foreground flames flip. The separate stateTimer drives the fade
		/// thresholds in Draw.
		/// </summary>
		Timer flameAnimation = new Timer();
		Timer stateTimer = new Timer();

		Texture2D silhouette;
		Texture2D outline;
		Texture2D fullColor;

		Texture2D flamesBG;
		Texture2D flamesFG;
		Texture2D foregroundMask;

		/// <summary>
		/// Horizontal scroll offset of the background, which stays between minus one texture width
		/// and zero.
		/// </summary>
		Vector2 flamesBGOffset = new Vector2();

		/// <summary>
		/// Toggled between None and FlipHorizontally to make the foreground flames flicker.
		/// </summary>
		SpriteEffects flameFGEffect = SpriteEffects.None;

		/// <summary>
		/// Shared scale of the silhouette, outline and full-color layers, which grows from 1 to
		/// about 1.25.
		/// </summary>
		float armyScale = 1f;

		#endregion

		public IntroScreen4(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
			: base(game, graphicsDevice, content, spriteBatch)
		{
			// DrawText draws these narration lines at the end of Draw.
			lines = new string[6];
			lines[0] = "Through sheer force and intimidation, he raised an army ";
			lines[1] = "powerful enough to challenge that of imperial Camelia.";
			lines[2] = "Fueled by many successes, his lust for power exploded.";
			lines[3] = "10 years ago Galvis marched on Camelia castle itself,";
			lines[4] = "determined to annihilate King Jerric and his imperial";
			lines[5] = "army...to coronate himself supreme ruler of the planet.";
		}

		#region LoadContent

		public override void LoadContent()
		{
			silhouette = content.Load<Texture2D>(@"Intro//Screen4/silhouettes");
			fullColor = content.Load<Texture2D>(@"Intro//Screen4/fullcolor");
			outline = content.Load<Texture2D>(@"Intro//Screen4/outline");
			flamesBG = content.Load<Texture2D>(@"Intro//Screen4/flamesBG");
			flamesFG = content.Load<Texture2D>(@"Intro//Screen4/flamesFG");
			foregroundMask = content.Load<Texture2D>(@"Intro//Screen4/foregroundMask");

			// The first flip comes after 100 ms, and Update restarts the timer at 150 ms for each
			// later flip.
			flameAnimation.Play(100f);

			base.LoadContent();
		}

		#endregion

		#region Reset

		public override void Reset()
		{
			armyScale = 1f;
			// Ten seconds, and Draw's fade thresholds are fractions of this span.
			stateTimer.Play(1000f * 10f);
			base.Reset();
		}

		#endregion

		#region Update

		public override void Update(GameTime gameTime)
		{
			//Update background location
			flamesBGOffset.X -= .33f;
			// Adding one full width after the offset passes it keeps the two tiled copies in Draw
			// seamless. At 0.33 px per frame, an 800-wide texture wraps about every 2424 frames.
			if (flamesBGOffset.X <= -flamesBG.Width)
			{
				flamesBGOffset.X += flamesBG.Width;
			}

			if (stateTimer.Running)
				stateTimer.Update(gameTime);

			flameAnimation.Update(gameTime);

			if (flameAnimation.Complete)
			{
				if (flameFGEffect == SpriteEffects.None)
				{
					flameFGEffect = SpriteEffects.FlipHorizontally;
				}
				else
				{
					flameFGEffect = SpriteEffects.None;
				}

				flameAnimation.Play(150f);
			}

			// The growth is counted per frame, not per elapsed time, so going from 1 to 1.25 takes
			// about 1000 updates.
			if (armyScale < 1.25)
			{
				armyScale += .00025f;
			}

			base.Update(gameTime);
		}

		#endregion

		#region Draw

		/// <summary>
		/// Layers are drawn back to front: background flames, silhouette, outline, foreground
		/// flames, full color, mask, then text. The army layers use half their size as both
		/// position and origin, so they scale about their center.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			//Spritebatch Begin
			spriteBatch.Begin();

			//Clear Graphics Device
			graphicsDevice.Clear(GaltaVikGame.BlackColor);

			//Draw Background Flames
			Rectangle srcBackgroundRectangle = new Rectangle(0, 0, flamesBG.Width, flamesBG.Height);
			spriteBatch.Draw(flamesBG, flamesBGOffset, srcBackgroundRectangle, AdjustedColor);
			// This second copy, one width to the right, fills the gap the first copy leaves as it
			// scrolls left.
			spriteBatch.Draw(flamesBG, new Vector2(flamesBGOffset.X + flamesBG.Width, 0f), AdjustedColor);

			//Draw silhouettes
			spriteBatch.Draw(silhouette, new Vector2(silhouette.Width / 2, silhouette.Height / 2), null, AdjustedColor, 0f, new Vector2(silhouette.Width/2, silhouette.Height / 2), armyScale, SpriteEffects.None, 0f);
			// The outline fades in between 20% and 50% of the state timer. At 35% its opacity is
			// (0.35 - 0.2) / 0.3 = 0.5, and above 50% it is fully opaque.
			if (this.stateTimer.CounterPercent > .2)
			{
				float outlineTransparency = 0;
				if (this.stateTimer.CounterPercent > .5)
				{
					outlineTransparency = 1f;
				}
				else
				{
					outlineTransparency = (float)(stateTimer.CounterPercent - .2) / .3f;
				}

				spriteBatch.Draw(outline, new Vector2(outline.Width / 2, outline.Height / 2), null, AdjustedColor* outlineTransparency, 0f, new Vector2(outline.Width / 2, outline.Height / 2), armyScale, SpriteEffects.None, 0f);
			}
			
			//Draw Foreground Flames
			spriteBatch.Draw(flamesFG, Vector2.Zero, null, AdjustedColor, 0f, Vector2.Zero, 1f, flameFGEffect, 0f);
			// The full-color image fades in over the last 30% of the timer and is drawn over the
			// foreground flames. At 85% its opacity is (0.85 - 0.7) / 0.3 = 0.5.
			if (this.stateTimer.CounterPercent > .7)
			{
				float fullColorTransparency = (float)(this.stateTimer.CounterPercent - .7) / .3f;

				spriteBatch.Draw(fullColor, new Vector2(fullColor.Width / 2, fullColor.Height / 2), null, AdjustedColor * fullColorTransparency, 0f, new Vector2(fullColor.Width / 2, fullColor.Height / 2), armyScale, SpriteEffects.None, 0f);
			}
				// The mask goes above the army and flames but under the narration text.
				spriteBatch.Draw(foregroundMask, Vector2.Zero, AdjustedColor);

			//Draw Text Lines
			DrawText();

			//Spritebatch End
			spriteBatch.End();

		}

		#endregion
	}
}

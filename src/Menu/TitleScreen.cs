/*
 * Runs the title menu. LoadContent loads the textures and title song, and OnPush makes the screen
 * fully opaque and starts the song. Update reads confirm and up/down input and drives two timers.
 * Draw renders the four rows, showing the active image and the cursor for the current selection.
 * Confirming New Game starts a one-second fade; when the fade completes, a new game starts and the
 * screen pops itself. In trial mode the last row offers a purchase instead of quitting, and its
 * brightness pulses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace GaltaVik.Menu
{
	/// <summary>
	/// Title Screen class - represents the game's title screen
	/// </summary>
	class TitleScreen : MenuScreen
	{
		/// <summary>
		/// Values run 0 to 3 in this order, which is both the top-to-bottom drawing order and the
		/// range that the up/down wrap in Update works within.
		/// </summary>
		enum TitleMenuItem
		{
			NewGame,
			Continue,
			Controls,
			Quit_Purchase,
		}

		Texture2D title;
		Texture2D purchaseText, newGameText, continueText, controlsText, quitText;
		Texture2D purchaseTextActive, newGameTextActive, continueTextActive, controlsTextActive, quitTextActive;

		Texture2D chaosCursor;

		/// <summary>
		/// Multiplies every draw colour; it stays 0 until OnPush sets it to 1, and falls toward 0
		/// during the fade-out.
		/// </summary>
		float opacity;

		SoundEffectInstance titleSong;

		Timer fadeOutTimer = new Timer();

		Timer purchaseTimer = new Timer();
		/// <summary>
		/// Extra alpha applied only to the purchase row, kept between 0.1 and 1 by Update.
		/// </summary>
		float purchaseOpacity = 0.0f;

		TitleMenuItem selectedMenuItem;
	   
		public TitleScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, 
			SpriteBatch spriteBatch) : 
			base(game, graphicsDevice, content, spriteBatch)
		{
		}

		/// <summary>
		/// Loads textures and song instances.
		/// </summary>
		public override void LoadContent()
		{
			title = content.Load<Texture2D>("Menu//title");
			chaosCursor = content.Load<Texture2D>("Menu//ChaosIcon");

			purchaseText = content.Load<Texture2D>("Menu//titlePurchase");
			purchaseTextActive = content.Load<Texture2D>("Menu//titlePurchaseActive");
			continueText = content.Load<Texture2D>("Menu//titleContinue");
			continueTextActive = content.Load<Texture2D>("Menu//titleContinueActive");
			newGameText = content.Load<Texture2D>("Menu//titleNewGame");
			newGameTextActive = content.Load<Texture2D>("Menu//titleNewGameActive");
			controlsText = content.Load<Texture2D>("Menu//titleOptions");
			controlsTextActive = content.Load<Texture2D>("Menu//titleOptionsActive");
			quitText = content.Load<Texture2D>("Menu//titleQuit");
			quitTextActive = content.Load<Texture2D>("Menu//titleQuitActive");

			titleSong = content.Load<SoundEffect>("GameOverWithIntro").CreateInstance();

			base.LoadContent();
		}

		/// <summary>
		/// Draws the title screen.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            graphicsDevice.Clear(Color.Black);

			spriteBatch.Draw(title, Vector2.Zero, Color.White * opacity);

			// The cursor starts beside the New Game row and each later selection adds an offset,
			// so Controls gives Y = 92 + 52 = 144.
			cursorPosition = new Vector2(120, 92);

			Texture2D thisText = newGameText;
			if(selectedMenuItem == TitleMenuItem.NewGame)
				thisText = newGameTextActive;
			else
				thisText = newGameText;
			
			spriteBatch.Draw(thisText, new Vector2(155, 100), Color.White * opacity);

			if (selectedMenuItem == TitleMenuItem.Continue)
			{
				thisText = continueTextActive;
				cursorPosition.Y += 28;
			}
			else
				thisText = continueText;

			spriteBatch.Draw(thisText, new Vector2(155, 100 + 24), Color.White * opacity);

			if (selectedMenuItem == TitleMenuItem.Controls)
			{
				cursorPosition.Y += 52;
				thisText = controlsTextActive;
			}
			else
				thisText = controlsText;

			spriteBatch.Draw(thisText, new Vector2(155, 128 + 24), Color.White * opacity);

			// The fourth row fills the Quit_Purchase slot: it shows a purchase image in trial mode
			// and a quit image otherwise.
			if (GaltaVikGame.TrialMode)
			{
				if (selectedMenuItem == TitleMenuItem.Quit_Purchase)
				{
					cursorPosition.Y += 76;
					thisText = purchaseTextActive;
				}
				else
					thisText = purchaseText;

				spriteBatch.Draw(thisText, new Vector2(155, 152 + 20), Color.White * opacity * purchaseOpacity);
			}
			else
			{
				if (selectedMenuItem == TitleMenuItem.Quit_Purchase)
				{
					cursorPosition.Y += 76;
					thisText = quitTextActive;
				}
				else
					thisText = quitText;

				spriteBatch.Draw(thisText, new Vector2(155, 152 + 20), Color.White * opacity);
			}

			spriteBatch.Draw(chaosCursor, cursorPosition, Color.White * opacity);

			spriteBatch.End();

			base.Draw(gameTime);
		}

		/// <summary>
		/// Updates graphical fade-out and selecting menu items.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			#region Update Purchase Timer
			// The timer restarts with a 5000 ms run whenever it stops, so the pulse repeats. The
			// term |sin(pi*p)| rises from 0 to 1 at halfway and falls back, giving 0.1 at the
			// start and end and 1.0 at p = 0.5.
			purchaseTimer.Update(gameTime);
			if (!purchaseTimer.Running)
				purchaseTimer.Play(5000);
			purchaseOpacity = 0.1f + 0.9f * (float)Math.Abs(Math.Sin(Math.PI * purchaseTimer.CounterPercent));
			#endregion
			// While the fade runs, menu input is not read, so the selection stays on New Game; a
			// CounterPercent of 0.25 gives opacity 0.75.
			if (fadeOutTimer.Running)
			{
				fadeOutTimer.Update(gameTime);
				opacity = 1 - fadeOutTimer.CounterPercent;

				if (fadeOutTimer.Complete)
				{
					opacity = 0;
					if (selectedMenuItem == TitleMenuItem.NewGame)
						GaltaVikGame.NewGame();

					GaltaVikGame.PopScreen(this);
				}
			}
			else
			{
				// Confirm is handled before the direction checks, so a confirm and a move in the
				// same frame act on the previously selected item.
				if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
					|| InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
				{
					if (selectedMenuItem == TitleMenuItem.Continue)
						GaltaVikGame.ShowLoadGameScreen();
					else if (selectedMenuItem == TitleMenuItem.NewGame)
						fadeOutTimer.Play(1000);
					else if (selectedMenuItem == TitleMenuItem.Controls)
						GaltaVikGame.ShowSettingsScreen();
					else if (selectedMenuItem == TitleMenuItem.Quit_Purchase)
					{
						if (GaltaVikGame.TrialMode)
						{
							GaltaVikGame.PurchaseGame();
						}
						else
							GaltaVikGame.Exit();
					}
				}

				int totalItems = 4;
				if (InputManager.InputDirectionPressed(InputDirection.Down))
				{
					// Down wraps forwards: from Quit_Purchase (3), (3 + 1) % 4 = 0 returns to New
					// Game.
					selectedMenuItem = (TitleMenuItem)((int)(selectedMenuItem + 1) % totalItems);
					GaltaVikGame.PlaySFX("CursorMoved");
				}
				else if (InputManager.InputDirectionPressed(InputDirection.Up))
				{
					// Adding totalItems keeps the operand non-negative, so Up from New Game gives
					// (4 + (0 - 1)) % 4 = 3, Quit_Purchase.
					selectedMenuItem = (TitleMenuItem)((totalItems + (int)(selectedMenuItem - 1)) % totalItems);
					GaltaVikGame.PlaySFX("CursorMoved");
				}
			}
			base.Update(gameTime);
		}

		public override void OnPop()
		{
			// Leaves the cursor on Continue for the next time the screen is shown.
			selectedMenuItem = TitleMenuItem.Continue;
		}

		/// <summary>
		/// Sets opacity to 1 and starts the title music.
		/// </summary>
		public override void OnPush()
		{
			opacity = 1.0f;
			GaltaVikGame.PlayBGMusic(titleSong);
		}

	}
}

using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
	/// <summary>
	/// This Event shows a dialog window with the specified string.  It will wrap the
	/// text and allow the user to view the entire message.  This event will end once the
	/// dialog window is closed by the player.
	/// </summary>
    public partial class ShowDialog : Event
    {
		/// <summary>
		/// Show dialog state - whether the dialog window is opened, closed, or in between.
		/// </summary>
		enum ShowDialogState
		{
			Closed, Opening, Open, Closing
		}

		/// <summary>
		/// The show dialog state is initially closed, but is opening, open, and closing at
		/// specific points during the event.
		/// </summary>
		ShowDialogState currentState;

		/// <summary>
		/// Message to display in the dialog window.
		/// </summary>
		string message;

		/// <summary>
		/// The individual words of this message.
		/// </summary>
		string[] words;

		/// <summary>
		/// Where to start writing next
		/// </summary>
		int nextWord = 0;

		/// <summary>
		/// Maximum length of a line
		/// </summary>
		int maxLineLength = 50;

		/// <summary>
		/// Milliseconds the dialog has been open. This gates closing after the last page.
		/// </summary>
		float readDelay = 0;

		/// <summary>
		/// The dialog window's attributes.
		/// </summary>
		Texture2D dialogWindow;
		protected Texture2D moreArrow;

		/// <summary>
		/// The length of the dialog windows opening/closing animation in milliseconds.
		/// </summary>
		float openingLength = 150.0f;

		/// <summary>
		/// The dialog window's font and font properties.
		/// </summary>
		protected SpriteFont smallFont;
		protected float fontScale = 1.0f;

		/// <summary>
		/// The lines for printing out the message.
		/// </summary>
		protected string[] lines = new string[4];

		protected Timer animTimer = new Timer();

		/// <summary>
		/// Gets or sets the dialog window message
		/// </summary>
		public string Message
		{
			get
			{
				return message;
			}
			set
			{
				message = value;
				// Splits on single spaces, so repeated spaces give empty words. Setting the
				// message restarts paging.
				words = message.Split(' ');
				nextWord = 0;
				UpdateLines();
			}
		}

		/// <summary>
		/// Constructs ShowDialog using the given FieldScreen and message.
		/// </summary>
		public ShowDialog(FieldScreen fieldScreen, string message) : base(fieldScreen)
		{
			// smallFont is still null here, so UpdateLines does nothing. The first page is filled
			// by BeginEvent once LoadContent has run.
			Message = message;
		}

		public ShowDialog(FieldScreen fieldScreen) : base(fieldScreen)
		{
		}

		public override void LoadXML(XElement node)
		{
			Message = node.Attribute("Message").Value;
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Loads graphics for the dialog window.
		/// </summary>
		public override void LoadContent()
		{
			dialogWindow = fieldScreen.Content.Load<Texture2D>("HUD//dialogWindow");
			moreArrow = fieldScreen.Content.Load<Texture2D>("Menu//MoreArrow");

			smallFont = fieldScreen.Content.Load<SpriteFont>("DialogFont");
			smallFont.Spacing = 1.0f;

			base.LoadContent();
		}

		/// <summary>
		/// Begins the Show Dialog event by setting state to opening and starting the
		/// opening animation.
		/// </summary>
		public override void BeginEvent()
		{
			currentState = ShowDialogState.Opening;
			animTimer.Play(openingLength);
			// Resets paging so each run starts from the first page.
			readDelay = 0;
			nextWord = 0;
			UpdateLines();

			base.BeginEvent();
		}

		/// <summary>
		/// Updates the dialog graphic as it moves and allows the player to
		/// page through the message and close it.
		/// </summary>
		public override void Update(GameTime gameTime)
		{

			if (animTimer.Running)
			{
				animTimer.Update(gameTime);

				if (animTimer.Complete)
				{
					if (currentState == ShowDialogState.Opening)
						currentState = ShowDialogState.Open;
					else if (currentState == ShowDialogState.Closing)
						EndEvent();
				}
			}

			if (currentState == ShowDialogState.Open)
			{
				readDelay += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

				if (InputManager.ButtonJustPressed(GaltaVikGame.Settings.ConfirmButton)
					|| InputManager.KeyJustPressed(GaltaVikGame.Settings.ConfirmKeys))
				{
					// Confirm turns the page while words remain. After the last page it closes
					// only once the dialog has been open for more than 1000 ms.
					if (nextWord < words.Length)
						UpdateLines();
					else
					{
						if (readDelay > 1000)
						{
							currentState = ShowDialogState.Closing;
							animTimer.Play(openingLength);
						}
						else
							readDelay += 500;
					}
				}
			}

			base.Update(gameTime);
		}

		protected void UpdateLines()
		{
			if (smallFont != null)
				nextWord = TextLines.Fill(words, nextWord, lines, line => smallFont.MeasureString(line).X <= 300);
		}

		/// <summary>
		/// Draws dialog window and lines as applicable.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			fieldScreen.SpriteBatch.Begin();
			if (currentState == ShowDialogState.Opening ||
				currentState == ShowDialogState.Closing)
			{
				// The window height grows while opening and shrinks while closing, centred within
				// the full height. For a 100 px window at 30% opening, it is 30 px tall with its
				// top at 35.
				int height = (int)(dialogWindow.Height * animTimer.CounterPercent);

				if (currentState == ShowDialogState.Closing)
					height = dialogWindow.Height - height;

				int top = (dialogWindow.Height - height) / 2;

				Rectangle windowRect = new Rectangle(0, top, dialogWindow.Width, height);

				fieldScreen.SpriteBatch.Draw(
					dialogWindow,
					windowRect,
					new Rectangle(0, 0, dialogWindow.Width, dialogWindow.Height),
					Color.White);
			}
			else if (currentState == ShowDialogState.Open)
			{
				fieldScreen.SpriteBatch.Draw(dialogWindow, Vector2.Zero, Color.White);

				for (int i = 0; i < lines.Length; i++)
				{
					// Lines are spaced 12 px apart. A black copy is drawn first and a white copy 1
					// px up-left, which gives a drop shadow.
					Vector2 pos = new Vector2(50, 24 + i * 12);
					fieldScreen.SpriteBatch.DrawString(smallFont, lines[i], pos, Color.Black);
					pos.X -= 1; pos.Y -= 1;
					fieldScreen.SpriteBatch.DrawString(smallFont, lines[i], pos, Color.White);
				}

				// The more-arrow shows only while words remain unshown.
				if (nextWord < words.Length)
				{
					fieldScreen.SpriteBatch.Draw(moreArrow, new Rectangle(355, 71, moreArrow.Width, moreArrow.Height),
						null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.FlipVertically, 0);
				}

			}

			fieldScreen.SpriteBatch.End();

			base.Draw(gameTime);
		}
	}
}

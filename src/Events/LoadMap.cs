using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace GaltaVik.Events
{
	/// <summary>
	/// This class allows loading a specified map at a specified start point, with
	/// a specified fade in/out speed.  Fade speed may be set to 0 to disable
	/// fading in or out.
	/// </summary>
    public class LoadMap : Event
    {
		protected string mapName;
		int startPointID;

		bool fadeOut = true;
		Timer fadeTimer = new Timer();
		float fadeInSpeed = 500;
		float fadeOutSpeed = 500;

		/// <summary>
		/// Constructs a LoadMap using the given FieldScreen.
		/// </summary>
		public LoadMap(FieldScreen fieldScreen)
			: base(fieldScreen)
		{
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Begins the LoadMap event with the given parameters.
		/// </summary>
		public void BeginEvent(string mapName, int startPointID)
		{
			this.mapName = mapName;
			this.startPointID = startPointID;
			// Unlike the parameterless overload, this always starts a fade-out and does not check
			// fadeOutSpeed.
			fadeOut = true;
			fadeTimer.Play(fadeOutSpeed);
			fieldScreen.Opacity = 1.0f;

			base.BeginEvent();

		}

		/// <summary>
		/// Begins the LoadMap event with the loaded parameters.
		/// </summary>
		public override void BeginEvent()
		{
			// A start request is ignored while the event is already running.
			if (running) return;

			if (fadeOutSpeed > 0)
			{
				fadeOut = true;
				fadeTimer.Play(fadeOutSpeed);

				fieldScreen.Opacity = 1.0f;
			}
			else
			{
				// With no fade-out the map loads at once. The event then fades in from opacity 0,
				// or ends if fade-in is also zero.
				fieldScreen.LoadMap(mapName, startPointID);
				if (fadeInSpeed > 0)
				{
					fadeOut = false;
					fadeTimer.Play(fadeInSpeed);
					fieldScreen.Opacity = 0.0f;
				}
				else
					EndEvent();
			}

			base.BeginEvent();
		}

		public override void LoadXML(XElement node)
		{
			mapName = node.Attribute("MapName").Value;
			// MapName and StartPointID are required. The fade speeds are optional and default to
			// 500 ms.
			startPointID = Int32.Parse(node.Attribute("StartPointID").Value);

			if (node.Attribute("FadeInSpeed") != null)
				fadeInSpeed = GaltaVikGame.ParseFloat(node.Attribute("FadeInSpeed").Value);
			if (node.Attribute("FadeOutSpeed") != null)
				fadeOutSpeed = GaltaVikGame.ParseFloat(node.Attribute("FadeOutSpeed").Value);
		}


		/// <summary>
		/// Updates fade timer to create fade-out, load the desired map, create fade-in,
		/// then end event.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// When both speeds are zero, the event ends on its first update.
			if (fadeInSpeed == 0 && fadeOutSpeed == 0)
			{
				EndEvent();
				return;
			}

			if (fadeOut)
			{
				fadeTimer.Update(gameTime);
				// Opacity falls as the timer runs, so at 40% progress it is 0.6.
				fieldScreen.Opacity = 1.0f - fadeTimer.CounterPercent;

				if (fadeTimer.Complete)
				{
					// The map is swapped only once the screen has fully faded out.
					fieldScreen.LoadMap(mapName, startPointID);
					fadeOut = false;
					fadeTimer.Play(fadeInSpeed);
					// A zero fade-in restores full opacity immediately instead of fading in.
					if (fadeInSpeed == 0)
					{
						fieldScreen.Opacity = 1.0f;
						EndEvent();
					}
				}
			}
			else
			{
				fadeTimer.Update(gameTime);
				fieldScreen.Opacity = fadeTimer.CounterPercent;

				if (fadeTimer.Complete)
				{
					EndEvent();
				}
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}
	}
}

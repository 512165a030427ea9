/*
 * Creates one instance of each common field event for a FieldScreen and passes Initialize and
 * LoadContent on to them. Of the nine events, EndKeyItemRecieved and GiveItem are built in the
 * constructor but are not passed through either of the two setup calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GaltaVik.Events;

namespace GaltaVik
{
	public class FieldScreenEvents
	{

		#region Properties

		public LoadMap LoadMap
		{
			get;
			private set;
		}

		public ShowDialog ShowDialog
		{
			get;
			private set;
		}

		public OpenShop OpenShop
		{
			get;
			private set;
		}

		public SwitchTriggered SwitchTriggered
		{
			get;
			private set;
		}

		public EndKeyItemRecieved EndKeyItemRecieved
		{
			get;
			private set;
		}

		public GiveItem GiveItem
		{
			get;
			private set;
		}

		public MoveCameraToPlayer MoveCameraToPlayer
		{
			get;
			private set;
		}

		public PlayerDeath PlayerDeath
		{
			get;
			private set;
		}

		public Warp Warp
		{
			get;
			private set;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// OpenShop starts with shop -1 rather than its field default of 1, and ShowDialog starts
		/// with empty text.
		/// </summary>
		public FieldScreenEvents(FieldScreen fieldScreen)
		{
			LoadMap = new LoadMap(fieldScreen);
			ShowDialog = new ShowDialog(fieldScreen, string.Empty);
			OpenShop = new OpenShop(fieldScreen, -1);
			SwitchTriggered = new SwitchTriggered(fieldScreen);
			EndKeyItemRecieved = new EndKeyItemRecieved(fieldScreen);
			GiveItem = new GiveItem(fieldScreen);
			MoveCameraToPlayer = new MoveCameraToPlayer(fieldScreen);
			PlayerDeath = new PlayerDeath(fieldScreen);
			Warp = new Warp(fieldScreen);
		}

		#endregion

		#region Initialize / Load Content

		/// <summary>
		/// Calls Initialize on seven of the nine events, in the same order LoadContent uses.
		/// </summary>
		public void Initialize()
		{
			LoadMap.Initialize();
			ShowDialog.Initialize();
			OpenShop.Initialize();
			SwitchTriggered.Initialize();
			MoveCameraToPlayer.Initialize();
			PlayerDeath.Initialize();
			Warp.Initialize();
		}

		/// <summary>
		/// Calls LoadContent on the same seven events that Initialize covers.
		/// </summary>
		public void LoadContent()
		{
			LoadMap.LoadContent();
			ShowDialog.LoadContent();
			OpenShop.LoadContent();
			SwitchTriggered.LoadContent();
			MoveCameraToPlayer.LoadContent();
			PlayerDeath.LoadContent();
			Warp.LoadContent();
		}

		#endregion

	}
}

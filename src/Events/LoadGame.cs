using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik.Events
{
    public class LoadGame : Event
    {
        protected string mapName;
        protected Player player;

        Texture2D black;

        // transparency
        float opacity;

        // fading the screen in
        Timer fadeTimer = new Timer();

        #region Constructors
        public LoadGame(FieldScreen fieldScreen)
            : base(fieldScreen)
        {
        }

        /// <summary>
        /// Called after all fieldscreen components have been initialized
        /// </summary>
        public override void Initialize()
        {
            // A 1x1 black texture, created here because the graphics device is available once the
            // field screen is initialized.
            black = new Texture2D(fieldScreen.GraphicsDevice, 1, 1);
            black.SetData<Color>(new Color[] { Color.Black });

            base.Initialize();
        }
        #endregion

        /// <summary>
        /// Begin this event
        /// </summary>
        /// <param name="mapName">Map to load</param>
        /// <param name="player">player to load</param>
        public void BeginEvent(string mapName, Player player)
        {
            this.mapName = mapName;
            this.player = player;

            // restore to black so we can fade in
            fieldScreen.Opacity = 0f;

            // The player is assigned before the map loads, and its saved position is applied
            // after.
            fieldScreen.Player = player;
            fieldScreen.LoadMap(mapName, -1);
            fieldScreen.SetPlayerPosition(player.Position);
            fieldScreen.ResumeMusic();

            // kill enemies that should not appear
            fieldScreen.KillInViewEnemies();

            // fade in from black
            fadeTimer.Play(2000);

            base.BeginEvent();
        }

        /// <summary>
        /// Update
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // fade the screen in
            fadeTimer.Update(gameTime);
            // The screen opacity follows the timer's progress every frame, and the event ends only
            // once the timer completes.
            opacity = fadeTimer.CounterPercent;
            fieldScreen.Opacity = opacity;
            if (fadeTimer.Complete)
            {
                EndEvent();
            }
     
            base.Update(gameTime);
        }
    }
}

/*
 * Base class for one screen of the game. It keeps the game, graphics device, content manager and
 * sprite batch passed to its constructor and exposes the last three read-only. Every lifecycle and
 * music hook is an empty virtual, so a subclass overrides only what it needs. IntroScreen, for
 * example, overrides LoadContent and Update and still calls the base versions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GaltaVik
{
	public class GameScreen
	{
	    protected Game game;

	    protected GraphicsDevice graphicsDevice;
		public GraphicsDevice GraphicsDevice
		{
			get { return graphicsDevice; }
		}

		protected ContentManager content;
		public ContentManager Content
		{
			get { return content; }
		}

	    protected SpriteBatch spriteBatch;
	    public SpriteBatch SpriteBatch
	    {
	        get { return spriteBatch; }
	    }

	    /// <summary>
	    /// The sprite batch is stored as given. Subclasses such as IntroScreen1 call Begin and End
	    /// on it themselves inside Draw.
	    /// </summary>
	    public GameScreen(Game game, GraphicsDevice graphicsDevice, ContentManager content, SpriteBatch spriteBatch)
	    {
	        this.game = game;
	        this.graphicsDevice = graphicsDevice;
	        this.content = content;

            this.spriteBatch = spriteBatch;
	    }

	    public virtual void Initialize()
	    {
	    }

	    public virtual void LoadContent()
	    {
	    }

	    public virtual void Update(GameTime gameTime)
	    {
	    }

	    public virtual void Draw(GameTime gameTime)
	    {
	    }

	    public virtual void OnPush()
        {
        }

	    public virtual void OnPop()
	    {
	    }

	    public virtual void PauseMusic()
	    {
	    }

        public virtual void ResumeMusic()
        {
        }
	}
}

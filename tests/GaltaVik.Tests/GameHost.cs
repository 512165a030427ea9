using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GaltaVik.Tests
{
    /// <summary>
    /// Runs one GaltaVikGame (a real window, under Xvfb) on its own thread, as Program.Main does,
    /// and lets tests act on it between frames and press keys as a player would.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        public GaltaVikGame Game { get; private set; }
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "galtavik-tests-" + Guid.NewGuid().ToString("N"));

        public GameHost()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            TaskCompletionSource<bool> started = new TaskCompletionSource<bool>();
            thread = new Thread(() =>
            {
                try
                {
                    Game = new GaltaVikGame();
                    Game.RunOneFrame();
                    started.SetResult(true);
                }
                catch (Exception e)
                {
                    started.SetException(e);
                    return;
                }
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
                Game.Dispose();
            });
            thread.Start();
            started.Task.Wait();
        }

        /// <summary>Runs code on the game's thread.</summary>
        public T Run<T>(Func<GaltaVikGame, T> func)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            work.Add(() =>
            {
                try { result.SetResult(func(Game)); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Run(Action<GaltaVikGame> action)
        {
            Run<bool>(game => { action(game); return true; });
        }

        /// <summary>Lets the game run for a number of frames (about 60 a second).</summary>
        public void Frames(int count)
        {
            Run(game => { for (int i = 0; i < count; i++) game.Tick(); });
        }

        /// <summary>Holds a key down for some frames, then lets it go, as a player's key press.</summary>
        public void Hold(int frames, Keys key)
        {
            Run(game =>
            {
                setKeys.Invoke(null, new object[] { new List<Keys> { key } });
                for (int i = 0; i < frames; i++) game.Tick();
                setKeys.Invoke(null, new object[] { new List<Keys>() });
                game.Tick();
                game.Tick();
            });
        }

        /// <summary>Presses keys one after another.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
                Hold(1, key);
        }

        public void Dispose()
        {
            work.CompleteAdding();
            thread.Join();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }
}

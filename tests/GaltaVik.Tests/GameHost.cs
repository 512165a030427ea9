using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace GaltaVik.Tests
{
    /// <summary>
    /// Runs one GaltaVikGame (a real window, under Xvfb) on its own thread, as Program.Main does,
    /// and lets tests act on it between frames and press keys as a player would. Frames are the game's
    /// own Update, 1/60 s each and without drawing, so game time does not depend on the machine.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        /// <summary>
        /// Keyboard's non-public SetKeys is how the tests fake held keys; if it is not found this
        /// is null and SetKeys throws on first use.
        /// </summary>
        static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        /// <summary>
        /// Update and Draw are protected on Game, so they are called by reflection with a fixed
        /// step instead of through the game loop's timing.
        /// </summary>
        static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo draw = typeof(Game).GetMethod("Draw", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// 166667 ticks is 1/60 s rounded up: 10,000,000 ticks per second / 60 = 166,666.67.
        /// </summary>
        static readonly TimeSpan step = TimeSpan.FromTicks(166667);
        /// <summary>
        /// Static, so game time only moves forward across every host and test in the process, and
        /// never starts at zero.
        /// </summary>
        static TimeSpan clock = TimeSpan.FromHours(1);
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public GaltaVikGame Game { get; private set; }
        public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "galtavik-tests-" + Guid.NewGuid().ToString("N"));

        public GameHost()
        {
            // Set before the game is created, so anything the game places under this config home
            // lands in DataFolder, which Dispose deletes.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            TaskCompletionSource<bool> started = new TaskCompletionSource<bool>();
            thread = new Thread(() =>
            {
                try
                {
                    Game = new GaltaVikGame();
                    // One frame lets the game initialize before its settings are changed to a
                    // windowed size.
                    Game.RunOneFrame();
                    GaltaVikGame.Settings.FullSizeWindow = false;
                    Game.ApplySettings();
                    // The constructor returns only after this; a setup failure reaches the caller
                    // through started.Task.Wait as an AggregateException.
                    started.SetResult(true);
                }
                catch (Exception e)
                {
                    started.SetException(e);
                    return;
                }
                // Every action on the game runs here, one at a time, on the thread that created
                // it. The loop ends only after Dispose calls CompleteAdding, and then the game is
                // disposed on this same thread.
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
            // Blocks until the action has run and rethrows its exception unwrapped. Calling Run
            // from inside an action would wait on work queued behind itself and never return,
            // which is why Hold calls the static Step directly.
            return result.Task.GetAwaiter().GetResult();
        }

        public void Run(Action<GaltaVikGame> action)
        {
            Run<bool>(game => { action(game); return true; });
        }

        /// <summary>Sets the keys held down on the keyboard (on the game's thread).</summary>
        public static void SetKeys(params Keys[] keys)
        {
            // Replaces the whole set of held keys; with no arguments, every key is released.
            setKeys.Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Runs frames of the game (on its thread), drawing only the last; stops early once done holds, and tells whether it holds.</summary>
        public static bool Step(GaltaVikGame game, int frames, Func<GaltaVikGame, bool> done = null)
        {
            // done is checked before each frame, so if it already holds, no Update runs, but one
            // frame is still drawn.
            for (int i = 0; i < frames && !(done != null && done(game)); i++)
            {
                clock += step;
                FrameworkDispatcher.Update();               // as Game.Tick does: frees the sounds that have ended
                update.Invoke(game, new object[] { new GameTime(clock, step) });
            }
            draw.Invoke(game, new object[] { new GameTime(clock, step) });
            return done != null && done(game);
        }

        /// <summary>Lets the game run for some frames, or until done holds; tells whether it holds.</summary>
        public bool Frames(int count, Func<GaltaVikGame, bool> done = null)
        {
            return Run(game => Step(game, count, done));
        }

        /// <summary>Holds keys down for some frames, then lets them go, as a player's key press.</summary>
        public void Hold(int frames, params Keys[] keys)
        {
            Run(game =>
            {
                SetKeys(keys);
                // The keys are seen as down for exactly these frames.
                Step(game, frames);
                SetKeys();
                // Two frames with nothing held let the game see the release before the next press.
                // Press(Enter, Down) therefore takes 6 frames.
                Step(game, 2);
            });
        }

        /// <summary>Presses keys one after another.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
                Hold(1, key);
        }

        [DllImport("libGL.so.1")]
        static extern void glFinish();

        /// <summary>The picture of the last frame drawn (400x225).</summary>
        public Color[] Draw()
        {
            return Run(game =>
            {
                // 400 x 225 = 90,000 pixels.
                Color[] data = new Color[game.RenderWidth * game.RenderHeight];
                glFinish();                                 // Mesa's threaded llvmpipe may not have drawn it all yet
                Get<RenderTarget2D>(game, "renderTarget").GetData(data);
                return data;
            });
        }

        /// <summary>Queues an event script as map objects and NPCs do, then lets it start.</summary>
        public void RunEvent(string steps)
        {
            Run(game =>
            {
                // ID 9000 lives in the table only for the QueueEvent call and is removed right
                // after.
                GaltaVikGame.Events[9000] = XElement.Parse("<Event ID=\"9000\"><Events>" + steps + "</Events></Event>");
                game.QueueEvent(9000);
                GaltaVikGame.Events.Remove(9000);
            });
            // Two frames so the queued event can start before the caller checks anything.
            Frames(2);
        }

        /// <summary>No event queued or running, and the field on top.</summary>
        public static bool Idle(GaltaVikGame g)
        {
            return Get<List<GaltaVik.Events.Event>>(g.FieldScreen, "eventQueue").Count == 0 && GaltaVikGame.TopScreen == g.FieldScreen;
        }

        /// <summary>A field of an object (or a static field of a type), private ones and its base classes' included.</summary>
        public static T Get<T>(object target, string name)
        {
            // A Type target means a static field. Base types are walked one at a time because
            // GetField does not return a base class's private fields.
            for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target is Type ? null : target);
            }
            throw new MissingFieldException(name);
        }

        public void Dispose()
        {
            // Queued work still runs before the loop ends. Join waits for Game.Dispose, so the
            // folder is no longer in use when it is deleted.
            work.CompleteAdding();
            thread.Join();
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// All classes in this collection share one GameHost, and xUnit runs them one at a time. Each
    /// test must therefore reset the game itself, as Field.Play and ReturnToTitleScreen do.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }
}

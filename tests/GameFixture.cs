using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using madstick2;
using Xunit;

// MonoGame runs one game at a time, on the thread that made it: every test runs on one thread.
[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace Tests
{
    /// <summary>
    /// Starts one Game1 for the whole run (its Initialize and LoadContent) and reaches its private
    /// state and steps by reflection.
    /// </summary>
    public class GameFixture : IDisposable
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly Game1 Game = new Game1();

        public GameFixture()
        {
            this.Game.RunOneFrame();
        }

        public void Dispose()
        {
            this.Game.Dispose();
        }

        public T Get<T>(string name)
        {
            return (T)typeof(Game1).GetField(name, Private).GetValue(this.Game);
        }

        public void Set(string name, object value)
        {
            FieldInfo field = typeof(Game1).GetField(name, Private);
            if (field.FieldType.IsEnum && value is string)
            {
                value = Enum.Parse(field.FieldType, (string)value);
            }
            field.SetValue(this.Game, value);
        }

        /// <summary>The name of a private enum field's value, or of an element of an enum array.</summary>
        public string Name(string name, int index = -1)
        {
            object value = typeof(Game1).GetField(name, Private).GetValue(this.Game);
            return (index < 0 ? value : ((Array)value).GetValue(index)).ToString();
        }

        public void Call(string method, params object[] args)
        {
            typeof(Game1).GetMethod(method, Private).Invoke(this.Game, args);
        }

        /// <summary>Calls one of Game1's per-frame steps, as one frame of the given length.</summary>
        public void Step(string method, double seconds = 1.0 / 60.0)
        {
            this.Call(method, new GameTime(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(seconds)));
        }

        /// <summary>Clears the score and faces off without the whistle, with no commentary queued.</summary>
        public void Faceoff()
        {
            this.Set("score1", 0);
            this.Set("score2", 0);
            this.Set("overtime", false);
            this.Call("Faceoff", false);
            this.Get<List<Cue>>("comments").Clear();
        }

        /// <summary>Starts a single-player match from the main menu and skips its intro and whistle.</summary>
        public void StartMatch()
        {
            this.Set("mode", "MAINMENU");
            this.Set("selected", "ONEONONE");
            this.Press("select", "UpdateMainMenu");
            this.Press("select", "UpdateGameIntro");
            this.Set("whistle", null);
        }

        public T Key<T>(int pad, string field)
        {
            object state = this.Get<Array>("keys").GetValue(pad);
            return (T)state.GetType().GetField(field).GetValue(state);
        }

        /// <summary>
        /// Presses one button on pad 1 (or sets a stick to value), in its InputState as
        /// Game1.Update sets it, for one call of the step, then lets it go.
        /// </summary>
        public void Press(string field, string method, object value = null, double seconds = 1.0 / 60.0)
        {
            Array keys = this.Get<Array>("keys");
            object state = keys.GetValue(0);
            state.GetType().GetField(field).SetValue(state, value ?? true);
            keys.SetValue(state, 0);
            this.Step(method, seconds);
            Array.Clear(keys);
        }

        /// <summary>The names of the cues that start playing while action runs.</summary>
        public List<string> Played(Action action)
        {
            AudioEngine engine = this.Get<AudioEngine>("audioEngine");
            List<Cue> active = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", Private).GetValue(engine);
            List<Cue> before = active.ToList();
            action();
            return active.Except(before).Select(c => c.Name).ToList();
        }

        /// <summary>Runs the audio engine, and method if one is named, until done holds (10 s at most).</summary>
        public void Until(Func<bool> done, string method = null)
        {
            for (int i = 0; i < 1000 && !done(); ++i)
            {
                this.Get<AudioEngine>("audioEngine").Update();
                if (method != null)
                {
                    this.Step(method);
                }
                Thread.Sleep(10);
            }
            Assert.True(done());
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

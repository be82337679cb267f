/*
 * Drives the running Game1 through each of its jobs: window set-up, the title intro, each
 * main-menu entry, the single-player match and the keyboard standing in for a pad. Each test
 * checks values read back by field name, the sounds played and single back-buffer pixels. The
 * tests belong to the xUnit "game" collection, so they share one fixture and its game and run one
 * at a time. That is why each test first sets the mode and selection it needs, and afterwards puts
 * back what later tests would trip on: the back-buffer height, the exit flags, vibration and the
 * held keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using madstick2;
using Xunit;

namespace Tests
{
    /// <summary>One test for each job the program does, through Game1 as it runs them.</summary>
    [Collection("game")]
    public class JobTests
    {
        /// <summary>
        /// Colour expected inside the frame while the main menu is drawn; the side bars and the
        /// shrunk safe-area margins read as Color.Black instead.
        /// </summary>
        static readonly Color Title = new Color(20, 30, 60);
        readonly GameFixture g;

        public JobTests(GameFixture g)
        {
            this.g = g;
        }

        /// <summary>
        /// Draws one frame first, so the back buffer shows the current mode and options, then
        /// copies out the single pixel at (x, y); callers set mode and options beforehand.
        /// </summary>
        Color Pixel(int x, int y)
        {
            Color[] pixel = new Color[1];
            this.g.Step("Draw");
            this.g.Game.GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void StartOpensA1280x720WindowBoxedTo16x9AndLoadsContent()
        {
            GraphicsDeviceManager graphics = this.g.Get<GraphicsDeviceManager>("graphics");
            Assert.Equal(new Point(1280, 720), new Point(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight));
            Assert.True(this.g.Game.Window.AllowUserResizing);
            // rink1 is checked by its size; the other textures and the commentary cue are checked
            // only for being there.
            Assert.Equal(new Point(2048, 1024), this.g.Get<Texture2D>("rink1").Bounds.Size);
            Assert.All(new[] { "title", "hud", "rink2" }, name => Assert.NotNull(this.g.Get<Texture2D>(name)));
            Assert.NotNull(this.g.Get<SoundBank>("soundBank").GetCue("cmt_10"));

            // A 1280x600 window shows the frame 1066 pixels wide in the middle, black either side.
            this.g.Set("mode", "MAINMENU");
            // Only the height changes. 600 × 16/9 ≈ 1066 wide leaves bars of (1280 − 1066) / 2 =
            // 107, so x = 100 is in the left bar, 110 is inside the frame, and 1180 is past 1280 −
            // 107 = 1173 in the right bar.
            graphics.PreferredBackBufferHeight = 600;
            graphics.ApplyChanges();
            try
            {
                Assert.Equal(Color.Black, this.Pixel(100, 300));
                Assert.Equal(Title, this.Pixel(110, 300));
                Assert.Equal(Color.Black, this.Pixel(1180, 300));
            }
            finally
            {
                // Restored in finally, so a failed pixel check still leaves the shared window at
                // 1280x720 for the other tests.
                graphics.PreferredBackBufferHeight = 720;
                graphics.ApplyChanges();
            }
        }

        [Fact]
        public void TitleIntroStartsTheMenuSongFadesInForAbout8SecondsAndEnterEndsIt()
        {
            this.g.Set("mode", "MENUINTRO");
            this.g.Set("menuintro", 0.0f);
            // With menusong cleared, the first update of the intro starts the song again, and
            // Played records it.
            this.g.Set("menusong", null);
            Assert.Contains("menusong", this.g.Played(() => this.g.Step("UpdateMenuIntro", 1.0)));
            // One second into the intro, the fade value stands at 0.12, compared to four places.
            Assert.Equal(0.12f, this.g.Get<float>("menuintro"), 4);
            // Eight seconds in all keeps the intro running; the next half second, reaching 8.5,
            // ends it and gives the main menu.
            this.g.Step("UpdateMenuIntro", 7.0);
            Assert.Equal("MENUINTRO", this.g.Name("mode"));
            this.g.Step("UpdateMenuIntro", 0.5);
            Assert.Equal("MAINMENU", this.g.Name("mode"));

            this.g.Set("mode", "MENUINTRO");
            // Select ends the intro at once and resets the fade value to 0 for its next run.
            this.g.Press("select", "UpdateMenuIntro");
            Assert.Equal("MAINMENU", this.g.Name("mode"));
            Assert.Equal(0.0f, this.g.Get<float>("menuintro"));
        }

        [Fact]
        public void MainMenuUpAndDownMoveTheSelectionAndWrapAround()
        {
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "ONEONONE");
            // Up from the first entry wraps round to EXIT, the last, and plays the move sound;
            // down comes back round and then on to TWOONTWO.
            Assert.Contains("menumove", this.g.Played(() => this.g.Press("up", "UpdateMainMenu")));
            Assert.Equal("EXIT", this.g.Name("selected"));
            this.g.Press("down", "UpdateMainMenu");
            Assert.Equal("ONEONONE", this.g.Name("selected"));
            this.g.Press("down", "UpdateMainMenu");
            Assert.Equal("TWOONTWO", this.g.Name("selected"));
        }

        [Fact]
        public void DifficultyCyclesAndSetsComputerSkaterAndGoalieSpeed()
        {
            // Starting from NOVICE, each select on DIFFICULTY advances one step, so the three
            // presses run the whole cycle and leave it at NOVICE.
            this.g.Set("difficulty", "NOVICE");
            // Normal, Expert, then back to Novice: skaters accelerate at 6 x their top speed of 4, 5
            // and 3 per second, and the goalie steps 10, 15 and 5 a frame.
            foreach (var (name, skater, goalie) in new[] { ("NORMAL", 0.4f, 10.0f), ("EXPERT", 0.5f, 15.0f), ("NOVICE", 0.3f, 5.0f) })
            {
                this.g.Set("mode", "MAINMENU");
                this.g.Set("selected", "DIFFICULTY");
                this.g.Press("select", "UpdateMainMenu");
                Assert.Equal(name, this.g.Name("difficulty"));

                // The match starts with the goalie at y = 512; the puck at y = 700 lies below it.
                // One 1/60 s step then shows both rates: on NORMAL the computer skater reaches 6 ×
                // 4 / 60 = 0.4, and the goalie moves 10 toward the puck.
                this.g.StartMatch();
                this.g.Get<Puck>("puck").Position = new Vector2(1024.0f, 700.0f);
                this.g.Step("UpdateGame");
                Assert.Equal(skater, this.g.Get<Player[]>("player")[1].Speed.Length(), 3);
                Assert.Equal(512.0f + goalie, this.g.Get<Goalie[]>("goalie")[1].Position.Y, 3);
            }
        }

        [Fact]
        public void VibrationRumblesThePadOfACheckedSkaterAndDecays()
        {
            this.g.StartMatch();
            this.g.Set("vibration", true);
            Player[] player = this.g.Get<Player[]>("player");
            // Skater 0 moves at 5 toward skater 1, only 30 away, so one step collides them. Only
            // pad 0, the first rumble entry, gets a value.
            player[0].Position = new Vector2(1000.0f, 500.0f);
            player[1].Position = new Vector2(1030.0f, 500.0f);
            player[0].Speed = new Vector2(5.0f, 0.0f);
            this.g.Step("UpdateGame");
            float[] rumble = this.g.Get<float[]>("rumble");
            float hit = rumble[0];
            Assert.True(hit > 0.0f);
            Assert.Equal(new float[] { 0, 0, 0 }, rumble.Skip(1));

            // Update sends the rumble to the pad and decays it by 5% a frame.
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "VIBRATION");
            // rumble is still the array read above, so its entry shows the change: one Update
            // gives hit × 0.95.
            this.g.Step("Update");
            Assert.Equal(hit * 0.95f, rumble[0], 5);

            this.g.Press("select", "UpdateMainMenu");
            Assert.False(this.g.Get<bool>("vibration"));
            // With vibration off, Update sets the rumble to 0 instead of decaying it.
            this.g.Step("Update");
            Assert.Equal(0.0f, rumble[0]);
            // The second press turns vibration back on, so later tests in the shared collection
            // find it as before.
            this.g.Press("select", "UpdateMainMenu");
        }

        [Fact]
        public void SafeAreaCyclesAndShrinksTheFrame()
        {
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "SAFEAREA");
            this.g.Set("safearea", "NONE");
            // Select cycles NONE, SMALL, LARGE, NONE, and each step moves the frame's edge further
            // in. x = 32 turns black at SMALL, x = 100 at LARGE, and x = 140 stays inside the
            // frame.
            Assert.Equal(Title, this.Pixel(32, 360));
            this.g.Press("select", "UpdateMainMenu");
            Assert.Equal("SMALL", this.g.Name("safearea"));
            Assert.Equal(Color.Black, this.Pixel(32, 360));
            Assert.Equal(Title, this.Pixel(100, 360));
            this.g.Press("select", "UpdateMainMenu");
            Assert.Equal("LARGE", this.g.Name("safearea"));
            Assert.Equal(Color.Black, this.Pixel(100, 360));
            Assert.Equal(Title, this.Pixel(140, 360));
            this.g.Press("select", "UpdateMainMenu");
            Assert.Equal("NONE", this.g.Name("safearea"));
        }

        [Fact]
        public void ExitClosesTheProgram()
        {
            // Read by reflection from MonoGame's Game, so the exit request can be seen while the
            // shared game still runs.
            FieldInfo shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "EXIT");
            this.g.Press("select", "UpdateMainMenu");
            Assert.True((bool)shouldExit.GetValue(this.g.Game));
            // Both private flags are cleared after the check, leaving the shared game as the other
            // tests expect it.
            shouldExit.SetValue(this.g.Game, false);
            typeof(Game).GetField("_suppressDraw", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.g.Game, false);
        }

        [Fact]
        public void MultiPlayerIsDenied()
        {
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "TWOONTWO");
            // TWOONTWO only plays the deny sound; the mode stays on the main menu.
            Assert.Contains("menudeny", this.g.Played(() => this.g.Press("select", "UpdateMainMenu")));
            Assert.Equal("MAINMENU", this.g.Name("mode"));
        }

        [Fact]
        public void SinglePlayerRunsTheIntroThenAMatchAgainstTheComputer()
        {
            // The game's own list, pieces and puck are held here, so later checks see them change
            // in place, including the list being emptied by quit.
            List<Cue> comments = this.g.Get<List<Cue>>("comments");
            Player[] player = this.g.Get<Player[]>("player");
            Puck puck = this.g.Get<Puck>("puck");
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "ONEONONE");
            this.g.Press("select", "UpdateMainMenu");
            Assert.Equal("GAMEINTRO", this.g.Name("mode"));
            // Pad 0 takes skater input; all seven other slots go to the computer.
            Assert.Equal("PRIMARY1", this.g.Name("inputs", 0));
            Assert.All(Enumerable.Range(1, 7), i => Assert.Equal("COMPUTER", this.g.Name("inputs", i)));
            Assert.Equal("cmt_intro", comments.Last().Name);

            // The camera sweeps and the intro commentary plays; Escape quits to the title.
            Vector2 camera = this.g.Game.ScreenPos;
            // The intro is stepped until its cue is first in the queue and playing; only then is
            // one more second stepped and the camera expected to have moved.
            this.g.Until(() => comments.Count > 0 && comments[0].Name == "cmt_intro" && comments[0].IsPlaying, "UpdateGameIntro");
            this.g.Step("UpdateGameIntro", 1.0);
            Assert.NotEqual(camera, this.g.Game.ScreenPos);
            this.g.Press("quit", "UpdateGameIntro");
            Assert.Equal("MENUINTRO", this.g.Name("mode"));
            // Quitting leaves the commentary queue empty.
            Assert.Empty(comments);

            // Enter skips the intro to a faceoff with the whistle, which holds play while it sounds.
            this.g.Set("mode", "MAINMENU");
            // selected is still ONEONONE, so this starts the game intro again.
            this.g.Press("select", "UpdateMainMenu");
            Assert.Contains("whistle", this.g.Played(() => this.g.Press("select", "UpdateGameIntro")));
            Assert.Equal("GAME", this.g.Name("mode"));
            // While the whistle sounds, a step leaves skater 1 where it stood and the clock at its
            // full 180 seconds.
            Vector2 position = player[1].Position;
            this.g.Step("UpdateGame");
            Assert.Equal(position, player[1].Position);
            Assert.Equal(180.0, this.g.Get<double>("time"));

            // Then the computer's skaters chase the puck, carry it and shoot, and the clock runs.
            this.g.Until(() => puck.Holder != null && puck.Holder != player[0], "UpdateGame");
            this.g.Until(() => puck.Holder == null && puck.Speed.Length() > 10.0f, "UpdateGame");
            Assert.True(this.g.Get<double>("time") < 180.0);
            // One draw during live play runs the match drawing path.
            this.g.Step("Draw");

            this.g.Press("quit", "UpdateGame");
            Assert.Equal("MENUINTRO", this.g.Name("mode"));
        }

        [Fact]
        public void KeyboardServesAsPad4()
        {
            // Keys are held by adding them straight to MonoGame's private static list of pressed
            // keys, with no real keyboard.
            List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Pad 4 is slot 3 of the game's key fields, where the keyboard's input lands.
            T Pad4<T>(string field) => this.g.Key<T>(3, field);
            this.g.Set("mode", "MAINMENU");
            this.g.Set("selected", "ONEONONE");
            held.AddRange(new[] { Keys.Down, Keys.W, Keys.A, Keys.Space, Keys.LeftAlt, Keys.Escape, Keys.Back, Keys.P });
            try
            {
                // One Update with all these keys held moves the menu selection down one, sets both
                // sticks and sets all six action flags.
                this.g.Step("Update");
                Assert.Equal("TWOONTWO", this.g.Name("selected"));
                Assert.Equal(new Vector2(-1.0f, 1.0f), Pad4<Vector2>("left"));
                Assert.Equal(new Vector2(0.0f, -1.0f), Pad4<Vector2>("right"));
                Assert.All(new[] { "shoot", "pass", "cancel", "quit", "reset", "pause" }, key => Assert.True(Pad4<bool>(key)));

                // A held key presses once.
                this.g.Step("Update");
                Assert.Equal("TWOONTWO", this.g.Name("selected"));
                // A second Update with the same keys still held changes neither the selection nor
                // the flags: shoot and down are set only on the frame a key goes down.
                Assert.False(Pad4<bool>("shoot") || Pad4<bool>("down"));

                held.Clear();
                held.Add(Keys.Enter);
                // Enter alone selects TWOONTWO, which is denied.
                Assert.Contains("menudeny", this.g.Played(() => this.g.Step("Update")));
            }
            finally
            {
                // The held list and the game's own keys array are both cleared whatever the
                // outcome, so no key stays down for later tests.
                held.Clear();
                Array.Clear(this.g.Get<Array>("keys"));
            }
        }
    }
}

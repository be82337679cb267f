/*
 * Runs a two-team ice hockey game on XNA. Each update reads four game pads, plus a keyboard
 * layered onto pad four, into per-pad records of stick values and just-pressed flags. A mode value
 * then picks which screen updates and draws: the title fade-in, the main menu, the team picker,
 * the pre-match camera pan or the match. In a match, each skater and goalie is driven either by a
 * pad slot or by its own computer routine, and then the puck, collisions, scoring and the clock
 * are stepped in that order. A shared list of commentary cues is filled by faceoffs, passes and
 * goals and is played one cue at a time from its head. Every frame is drawn into a fixed 1280x720
 * render target, which is then letterboxed into the window and can be shrunk further by the
 * SafeArea setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace madstick2
{
    /// <summary>
    /// Holds all game state. XNA calls Update and Draw in turn, and both branch on mode, so each
    /// screen has a matching update method and draw method.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;

        /// <summary>
        /// These are the XACT engine and banks loaded in LoadContent. Every cue in the game is
        /// fetched from soundBank, and audioEngine.Update runs at the top of each Update.
        /// </summary>
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;

        /// <summary>
        /// Cues are kept in fields so the code can ask whether they are still playing. A null
        /// menusong or gamesong means that song still has to be started. Non-null goal, whistle and
        /// horn cues hold the match still in UpdateGame until they finish.
        /// </summary>
        Cue menusong;
        Cue gamesong;
        Cue goal;
        Cue whistle;
        Cue horn;

        SpriteBatch sprites;
        /// <summary>
        /// Every screen is drawn into this target first, so all layout numbers in the draw methods
        /// can assume 1280x720 whatever size the window is.
        /// </summary>
        RenderTarget2D renderTarget;
        Texture2D title;
        Texture2D hud;
        Texture2D rink1;
        Texture2D rink2;
        Font font;

        public enum Difficulty
        {
            NOVICE,
            NORMAL,
            EXPERT
        }

        /// <summary>
        /// Says what drives one skater slot. PRIMARYn and SECONDARYn both refer to pad slot n-1
        /// (keys[n-1]), COMPUTER hands the slot to its computer routine, and OFF leaves it out of
        /// collisions and drawing. The numeric order matters: PRIMARY values equal pad indices 0-3,
        /// and SECONDARY values are turned into a pad index by subtracting SECONDARY1.
        /// </summary>
        private enum InputMode
        {
            PRIMARY1,
            PRIMARY2,
            PRIMARY3,
            PRIMARY4,
            SECONDARY1,
            SECONDARY2,
            SECONDARY3,
            SECONDARY4,
            COMPUTER,
            OFF
        }

        /// <summary>
        /// There are two goalies; Faceoff puts goalie[0] at the left end of the ice and goalie[1]
        /// at the right end.
        /// </summary>
        private Goalie[] goalie;
        /// <summary>
        /// There are eight skaters. Even indices are built with the Left flag set and odd indices
        /// without it, and skater i is driven by inputs[i].
        /// </summary>
        private Player[] player;
        private Puck puck;

        /// <summary>
        /// This is the commentary queue. Cues are appended from many places, but only comments[0]
        /// is played; once it has stopped it is disposed and removed, so the entries play in order,
        /// one after another.
        /// </summary>
        private List<Cue> comments = new List<Cue>();

        /// <summary>
        /// World size in pixels. The match camera in UpdateGame is clamped so the view never leaves
        /// this area.
        /// </summary>
        public static Vector2 RinkSize
        {
            get { return new Vector2(2048.0f, 1024.0f); }
        }
        /// <summary>
        /// The ice is inset 150 pixels from the left and right edges and 50 from the top and
        /// bottom, which gives (150, 50, 1748, 924). Faceoff places the goalies 40 pixels inside
        /// its left and right edges.
        /// </summary>
        public static Rectangle IceRect
        {
            get { return new Rectangle(150, 50, ((int)Game1.RinkSize.X) - 300, ((int)Game1.RinkSize.Y) - 100); }
        }
        public static Vector2 Posts
        {
            get { return new Vector2(352.0f, 672.0f); }
        }

        /// <summary>
        /// The part of the 1280x720 target that shows the rink. The 96 rows above it hold the HUD,
        /// and 96 + 624 = 720.
        /// </summary>
        public static Rectangle RinkRect
        {
            get { return new Rectangle(0, 96, 1280, 624); }
        }

        /// <summary>
        /// Top-left world position of the view. DrawGame uses it as the corner of the source
        /// rectangle on the rink textures. It starts at the rink center; the intro pan and the
        /// match camera both overwrite it.
        /// </summary>
        Vector2 screenPos = new Vector2(RinkSize.X / 2.0f, RinkSize.Y / 2.0f);
        /// <summary>
        /// Where the match camera wants screenPos to be. UpdateGame moves screenPos a tenth of the
        /// way toward it on each update.
        /// </summary>
        Vector2 targetPos = new Vector2(RinkSize.X / 2.0f, RinkSize.Y / 2.0f);

        public Vector2 ScreenPos
        {
            get { return this.screenPos; }
            set { this.screenPos = value; }
        }

        /// <summary>
        /// Current and previous pad readings. Comparing the two gives the just-pressed flags in
        /// InputState.
        /// </summary>
        GamePadState[] states = new GamePadState[4];
        GamePadState[] prevStates = new GamePadState[4];
        KeyboardState keyState = new KeyboardState();
        KeyboardState prevKeyState = new KeyboardState();

        /// <summary>
        /// Input for one pad after edge detection. Stick vectors are the current raw values. Each
        /// bool flag is true only on the update where the button goes from released to pressed.
        /// leftWasZero and rightWasZero tell whether that stick's X read exactly zero on the
        /// previous update; UpdateGameMenu uses them so one push makes one change, however long the
        /// stick is held.
        /// </summary>
        struct InputState
        {
            public Vector2 left;
            public Vector2 right;

            public bool shoot;
            public bool pass;

            public bool up;
            public bool down;
            public bool select;
            public bool cancel;
            public bool reset;
            public bool pause;
            public bool quit;

            public bool leftWasZero;
            public bool rightWasZero;
        }
        /// <summary>
        /// Indices 0-3 match PlayerIndex One to Four, and the keyboard is written into index 3 on
        /// top of pad four.
        /// </summary>
        InputState[] keys = new InputState[4];

        /// <summary>
        /// One entry per skater index. Entries 0 and 1 also choose what drives goalie[0] and
        /// goalie[1]. Only entries 0-3 are changed by the team picker.
        /// </summary>
        InputMode[] inputs = new InputMode[8];

        /// <summary>
        /// Indexed by InputMode value, so it covers PRIMARY1 through COMPUTER. OFF has no name
        /// here, which is why DrawGameMenu skips OFF slots.
        /// </summary>
        string[] inputNames = new string[9] { 
            "Player1R", "Player2R", "Player3R", "Player4R",
            "Player1L", "Player2L", "Player3L", "Player4L",
            "Computer"
        };

        string[] difficultyNames = new string[3] { "Novice", "Normal", "Expert" };
        /// <summary>
        /// Vibration strength per pad. It is set on collisions, sent to the pads on every update
        /// and then decays.
        /// </summary>
        float[] rumble = new float[4];
        bool vibration = true;

        public enum SafeArea
        {
            NONE,
            SMALL,
            LARGE
        }
        string[] safeareaNames = new string[3] { "None", "Small", "Large" };

        private enum Mode
        {
            MENUINTRO,
            MAINMENU,
            GAMEMENU,
            GAMEINTRO,
            GAME
        }
        /// <summary>
        /// The current screen; Update and Draw both dispatch on it. It starts as MENUINTRO, the
        /// first enum value.
        /// </summary>
        Mode mode;

        /// <summary>
        /// Progress from 0 to 1 of the title fade-in and of the pre-match camera pan. Each one
        /// switches the mode when it passes 1 and is then set back to 0.
        /// </summary>
        float menuintro = 0.0f;
        float gameintro = 0.0f;

        private enum MainMenu
        {
            ONEONONE,
            TWOONTWO,
            DIFFICULTY,
            VIBRATION,
            SAFEAREA,
            EXIT
        }
        MainMenu selected = MainMenu.ONEONONE;

        Difficulty difficulty = Difficulty.NOVICE;
        SafeArea safearea = SafeArea.NONE;

        /// <summary>
        /// score1 and score2 count goals for which puck.Collide returned 1 and 2. time is the
        /// seconds left on the clock: 180 in regulation and 60 in overtime. pause is flipped by any
        /// pad's pause press.
        /// </summary>
        private int score1;
        private int score2;
        private double time;
        private bool overtime;
        private bool pause;

        NetworkSession networkSession;
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));

            // The back buffer is set to 1280x720 to match the render target, and the window may be
            // resized because Draw letterboxes the target into whatever size it has.
            Window.AllowUserResizing = true;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();

            // Reading the pads here means the first Update copies real readings into prevStates.
            // Without it, a button already held at startup would count as a fresh press.
            this.states[0] = GamePad.GetState(PlayerIndex.One);
            this.states[1] = GamePad.GetState(PlayerIndex.Two);
            this.states[2] = GamePad.GetState(PlayerIndex.Three);
            this.states[3] = GamePad.GetState(PlayerIndex.Four);
            keyState = Keyboard.GetState();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            audioEngine = new AudioEngine(@"content\madstick.xgs");
            waveBank = new WaveBank(audioEngine, @"content\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, @"content\Sound Bank.xsb");

            sprites = new SpriteBatch(graphics.GraphicsDevice);
            title = Content.Load<Texture2D>("title");
            hud = Content.Load<Texture2D>("hud");
            rink1 = Content.Load<Texture2D>("rink1");
            rink2 = Content.Load<Texture2D>("rink2");
            font = new Font(Content);

            // Each skater's team flag and place are fixed here. Even indices get Left = true, and
            // UpdateGame's goalie pairing and DrawGameMenu's layout both rely on that order.
            goalie = new Goalie[2];
            goalie[0] = new Goalie(Content, soundBank, comments, true);
            goalie[1] = new Goalie(Content, soundBank, comments, false);

            player = new Player[8];
            player[0] = new Player(Content, soundBank, comments, true, Player.Place.LEFTATTACK);
            player[1] = new Player(Content, soundBank, comments, false, Player.Place.LEFTATTACK);
            player[2] = new Player(Content, soundBank, comments, true, Player.Place.RIGHTATTACK);
            player[3] = new Player(Content, soundBank, comments, false, Player.Place.RIGHTATTACK);
            player[4] = new Player(Content, soundBank, comments, true, Player.Place.LEFTDEFENCE);
            player[5] = new Player(Content, soundBank, comments, false, Player.Place.LEFTDEFENCE);
            player[6] = new Player(Content, soundBank, comments, true, Player.Place.RIGHTDEFENCE);
            player[7] = new Player(Content, soundBank, comments, false, Player.Place.RIGHTDEFENCE);

            puck = new Puck(Content, soundBank);

            // The target is the same 1280x720 size that every layout number in the draw methods
            // assumes, with no depth buffer.
            renderTarget = new RenderTarget2D(graphics.GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Sets up a faceoff. The goalies go to their ends, the puck sits still and free at the
        /// center, and every skater stops and faces the other end: +X for the Left team and -X for
        /// the other. With whistlesound set, a new whistle cue plays, and UpdateGame holds play
        /// still while it sounds. Last, it queues commentary on the current score.
        /// </summary>
        private void Faceoff(bool whistlesound)
        {
            this.goalie[0].Position = new Vector2(Game1.IceRect.Left + 40, Game1.RinkSize.Y / 2.0f);
            this.goalie[1].Position = new Vector2(Game1.IceRect.Right - 40, Game1.RinkSize.Y / 2.0f);
            this.puck.Position = new Vector2(Game1.RinkSize.X / 2.0f, Game1.RinkSize.Y / 2.0f);
            this.puck.Speed = Vector2.Zero;
            this.puck.Holder = null;
            for (int i = 0; i < this.player.Length; ++i)
            {
                this.player[i].Speed = Vector2.Zero;
                if (this.player[i].Left)
                {
                    this.player[i].Direction = Vector2.UnitX;
                }
                else
                {
                    this.player[i].Direction = -Vector2.UnitX;
                }
            }
            // Reset is called in a second loop, so it runs only after every skater's speed and
            // direction have been set.
            for (int i = 0; i < this.player.Length; ++i)
            {
                this.player[i].Reset();
            }

            if (whistlesound)
            {
                this.whistle = this.soundBank.GetCue("whistle");
                this.whistle.Play();
            }

            // Score commentary is skipped at 0-0, in overtime, and when either score is above 10,
            // so the cue names built below never go past cmt_10.
            if (score1 == 0 && score2 == 0)
            {
                return;
            }
            if (score1 > 10 || score2 > 10 || overtime)
            {
                return;
            }

            // At 2-1 the queue gets cmt_fin, cmt_2 and cmt_1 in that order. At 1-1 it gets
            // cmt_tie, cmt_1 and cmt_1.
            if (score1 > score2)
            {
                comments.Add(soundBank.GetCue("cmt_fin"));
            }
            else if (score2 > score1)
            {
                comments.Add(soundBank.GetCue("cmt_swe"));
            }
            else
            {
                comments.Add(soundBank.GetCue("cmt_tie"));
            }

            comments.Add(soundBank.GetCue("cmt_" + score1.ToString()));
            comments.Add(soundBank.GetCue("cmt_" + score2.ToString()));
        }

        /// <summary>
        /// Builds this update's InputState for every pad, lays the keyboard over pad four's slot,
        /// runs the current screen's update, then sends and decays vibration. Reading input before
        /// dispatching means every screen sees the same edge flags within one update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            audioEngine.Update();

            // The old readings must be copied before the pads are read again, or the just-pressed
            // tests below would compare a reading with itself.
            for (int i = 0; i < this.states.Length; ++i)
            {
                this.prevStates[i] = this.states[i];
            }

            this.states[0] = GamePad.GetState(PlayerIndex.One);
            this.states[1] = GamePad.GetState(PlayerIndex.Two);
            this.states[2] = GamePad.GetState(PlayerIndex.Three);
            this.states[3] = GamePad.GetState(PlayerIndex.Four);
            for (int i = 0; i < this.keys.Length; ++i)
            {
                this.keys[i].left = this.states[i].ThumbSticks.Left;
                this.keys[i].right = this.states[i].ThumbSticks.Right;
                // A trigger counts as pressed on the update it rises above zero after being at or
                // below zero, so holding it fires shoot or pass only once.
                this.keys[i].shoot = (this.states[i].Triggers.Right > 0.0f && this.prevStates[i].Triggers.Right <= 0.0f);
                this.keys[i].pass = (this.states[i].Triggers.Left > 0.0f && this.prevStates[i].Triggers.Left <= 0.0f);
                this.keys[i].up = (this.states[i].DPad.Up == ButtonState.Pressed && this.prevStates[i].DPad.Up == ButtonState.Released);
                this.keys[i].down = (this.states[i].DPad.Down == ButtonState.Pressed && this.prevStates[i].DPad.Down == ButtonState.Released);
                this.keys[i].select = (this.states[i].Buttons.A == ButtonState.Pressed && this.prevStates[i].Buttons.A == ButtonState.Released);
                this.keys[i].cancel = (this.states[i].Buttons.B == ButtonState.Pressed && this.prevStates[i].Buttons.B == ButtonState.Released);
                this.keys[i].reset = (this.states[i].Buttons.X == ButtonState.Pressed && this.prevStates[i].Buttons.X == ButtonState.Released);
                this.keys[i].pause = (this.states[i].Buttons.Start == ButtonState.Pressed && this.prevStates[i].Buttons.Start == ButtonState.Released);
                this.keys[i].quit = (this.states[i].Buttons.Back == ButtonState.Pressed && this.prevStates[i].Buttons.Back == ButtonState.Released);

                this.keys[i].leftWasZero = (this.prevStates[i].ThumbSticks.Left.X == 0.0f);
                this.keys[i].rightWasZero = (this.prevStates[i].ThumbSticks.Right.X == 0.0f);
            }
            // The keyboard only sets values in keys[3] and never clears them, so pad four and the
            // keyboard add together. A key held on the keyboard overrides that axis of pad four's
            // stick.
            this.prevKeyState = this.keyState;
            this.keyState = Keyboard.GetState();
            // If Left and Right are both held, Right wins because it is assigned second.
            // rightWasZero is true only when neither arrow was held on the previous update, which
            // matches the pad rule of X leaving zero.
            if (keyState.IsKeyDown(Keys.Left))
            {
                this.keys[3].right.X = -1.0f;
                this.keys[3].rightWasZero = (!this.prevKeyState.IsKeyDown(Keys.Left) && !this.prevKeyState.IsKeyDown(Keys.Right));
            }
            if (keyState.IsKeyDown(Keys.Right))
            {
                this.keys[3].right.X = 1.0f;
                this.keys[3].rightWasZero = (!this.prevKeyState.IsKeyDown(Keys.Left) && !this.prevKeyState.IsKeyDown(Keys.Right));
            }
            // The Up and Down arrows feed the right stick's Y. Further down they also raise the
            // menu up and down flags when first pressed, so one key serves both the match and the
            // menus.
            if (keyState.IsKeyDown(Keys.Down))
            {
                this.keys[3].right.Y = -1.0f;
            }
            if (keyState.IsKeyDown(Keys.Up))
            {
                this.keys[3].right.Y = 1.0f;
            }
            if (keyState.IsKeyDown(Keys.A))
            {
                this.keys[3].left.X = -1.0f;
                this.keys[3].leftWasZero = (!this.prevKeyState.IsKeyDown(Keys.A) && !this.prevKeyState.IsKeyDown(Keys.D));
            }
            if (keyState.IsKeyDown(Keys.D))
            {
                this.keys[3].left.X = 1.0f;
                this.keys[3].leftWasZero = (!this.prevKeyState.IsKeyDown(Keys.A) && !this.prevKeyState.IsKeyDown(Keys.D));
            }
            if (keyState.IsKeyDown(Keys.S))
            {
                this.keys[3].left.Y = -1.0f;
            }
            if (keyState.IsKeyDown(Keys.W))
            {
                this.keys[3].left.Y = 1.0f;
            }
            // Keyboard buttons use the same rule as the pads: down now and up on the previous
            // update.
            if (keyState.IsKeyDown(Keys.Space) && !this.prevKeyState.IsKeyDown(Keys.Space))
            {
                this.keys[3].shoot = true;
            }
            if (keyState.IsKeyDown(Keys.LeftAlt) && !this.prevKeyState.IsKeyDown(Keys.LeftAlt))
            {
                this.keys[3].pass = true;
            }
            if (keyState.IsKeyDown(Keys.Enter) && !this.prevKeyState.IsKeyDown(Keys.Enter))
            {
                this.keys[3].select = true;
            }
            // Escape raises both cancel and quit, so it means back in the team picker and leave in
            // the intro or match.
            if (keyState.IsKeyDown(Keys.Escape) && !this.prevKeyState.IsKeyDown(Keys.Escape))
            {
                this.keys[3].cancel = true;
                this.keys[3].quit = true;
            }
            if (keyState.IsKeyDown(Keys.Back) && !this.prevKeyState.IsKeyDown(Keys.Back))
            {
                this.keys[3].reset = true;
            }
            if (keyState.IsKeyDown(Keys.P) && !this.prevKeyState.IsKeyDown(Keys.P))
            {
                this.keys[3].pause = true;
            }
            if (keyState.IsKeyDown(Keys.Up) && !this.prevKeyState.IsKeyDown(Keys.Up))
            {
                this.keys[3].up = true;
            }
            if (keyState.IsKeyDown(Keys.Down) && !this.prevKeyState.IsKeyDown(Keys.Down))
            {
                this.keys[3].down = true;
            }

            // Only one screen updates per call. A mode change made inside a screen takes effect on
            // the next update.
            if (this.mode == Mode.MENUINTRO)
            {
                UpdateMenuIntro(gameTime);
            }
            else if (this.mode == Mode.MAINMENU)
            {
                UpdateMainMenu(gameTime);
            }
            else if (this.mode == Mode.GAMEMENU)
            {
                UpdateGameMenu(gameTime);
            }
            else if (this.mode == Mode.GAMEINTRO)
            {
                UpdateGameIntro(gameTime);
            }
            else if (this.mode == Mode.GAME)
            {
                UpdateGame(gameTime);
            }

            // With vibration turned off, the values are zeroed before being sent, which also stops
            // any vibration already running.
            if (!this.vibration)
            {
                this.rumble[0] = 0.0f;
                this.rumble[1] = 0.0f;
                this.rumble[2] = 0.0f;
                this.rumble[3] = 0.0f;
            }
            GamePad.SetVibration(PlayerIndex.One, rumble[0], rumble[0]);
            GamePad.SetVibration(PlayerIndex.Two, rumble[1], rumble[1]);
            GamePad.SetVibration(PlayerIndex.Three, rumble[2], rumble[2]);
            GamePad.SetVibration(PlayerIndex.Four, rumble[3], rumble[3]);
            // Each update keeps 95% of the strength. If Update runs 60 times a second, a full 1.0
            // jolt falls to about 0.95^60 ≈ 0.046 after one second.
            this.rumble[0] *= 0.95f;
            this.rumble[1] *= 0.95f;
            this.rumble[2] *= 0.95f;
            this.rumble[3] *= 0.95f;

            base.Update(gameTime);
        }

        /// <summary>
        /// Fades in the title. Returning here from a match stops the game song and starts the menu
        /// song. Nothing advances while the window is inactive.
        /// </summary>
        private void UpdateMenuIntro(GameTime gameTime)
        {
            if (!this.IsActive)
            {
                return;
            }
            if (this.gamesong != null)
            {
                this.gamesong.Stop(AudioStopOptions.AsAuthored);
                this.gamesong = null;
            }
            if (this.menusong == null)
            {
                this.menusong = this.soundBank.GetCue("menusong");
                this.menusong.Play();
            }

            // A select press sets progress to 1, and the increment below then pushes it past 1, so
            // the main menu opens on this same update.
            for (int i = 0; i < this.keys.Length; ++i)
            {
                if (this.keys[i].select)
                {
                    this.menuintro = 1.0f;
                }
            }
            // At 0.12 per second the fade takes about 1 / 0.12 ≈ 8.3 seconds if left alone.
            this.menuintro += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.12f;
            if (this.menuintro > 1.0f)
            {
                this.mode = Mode.MAINMENU;
                this.menuintro = 0.0f;
            }
        }

        /// <summary>
        /// Moves the highlighted main-menu item and acts on select. Like the intro, it swaps the
        /// game song for the menu song and does nothing while the window is inactive.
        /// </summary>
        private void UpdateMainMenu(GameTime gameTime)
        {
            if (!this.IsActive)
            {
                return;
            }
            if (this.gamesong != null)
            {
                this.gamesong.Stop(AudioStopOptions.AsAuthored);
                this.gamesong = null;
            }
            if (this.menusong == null)
            {
                this.menusong = this.soundBank.GetCue("menusong");
                this.menusong.Play();
            }

            bool select = false;
            // Presses from every pad are applied, so two pads pressing down on the same update
            // move the highlight two steps.
            for (int i = 0; i < this.keys.Length; ++i)
            {
                if (this.keys[i].down)
                {
                    this.selected = this.selected + 1;
                    this.soundBank.PlayCue("menumove");
                }
                if (this.keys[i].up)
                {
                    this.selected = this.selected - 1;
                    this.soundBank.PlayCue("menumove");
                }
                if (this.keys[i].select)
                {
                    select = true;
                    this.soundBank.PlayCue("menumove");
                }
            }
            // Enum arithmetic can step outside the defined values. Going past either end jumps to
            // the opposite end rather than wrapping by remainder, so two steps down from EXIT land
            // on ONEONONE.
            if(this.selected < MainMenu.ONEONONE)
            {
                this.selected = MainMenu.EXIT;
            } else if(this.selected > MainMenu.EXIT)
            {
                this.selected = MainMenu.ONEONONE;
            }
            if (select)
            {
                // Starts a single-player match. Skater 0, and through inputs[0] also goalie 0,
                // follow pad one's slot. Every other skater and goalie 1 are computer-driven. The
                // pause and quit checks in UpdateGame still read all four slots.
                if (this.selected == MainMenu.ONEONONE)
                {
                    this.inputs[0] = Game1.InputMode.PRIMARY1;
                    this.inputs[1] = Game1.InputMode.COMPUTER;
                    this.inputs[2] = Game1.InputMode.COMPUTER;
                    this.inputs[3] = Game1.InputMode.COMPUTER;
                    this.inputs[4] = Game1.InputMode.COMPUTER;
                    this.inputs[5] = Game1.InputMode.COMPUTER;
                    this.inputs[6] = Game1.InputMode.COMPUTER;
                    this.inputs[7] = Game1.InputMode.COMPUTER;
                    this.mode = Mode.GAMEINTRO;
                    this.score1 = 0;
                    this.score2 = 0;
                    this.time = 180.0;
                    this.overtime = false;
                    this.pause = false;
                    this.whistle = null;
                    this.goal = null;
                    this.horn = null;
                    // At 0-0, Faceoff(false) plays no whistle and queues no score commentary, so
                    // cmt_intro is the only cue queued. It plays during the GAMEINTRO pan.
                    this.Faceoff(false);
                    this.comments.Add(this.soundBank.GetCue("cmt_intro"));
                }
                else if (this.selected == MainMenu.TWOONTWO)
                {
                    this.soundBank.PlayCue("menudeny");
                }
                else if (this.selected == MainMenu.DIFFICULTY)
                {
                    // Cycles NOVICE, NORMAL, EXPERT and back to NOVICE; the value goes to every
                    // computer skater and goalie.
                    this.difficulty = this.difficulty + 1;
                    if(this.difficulty > Difficulty.EXPERT)
                    {
                        this.difficulty = Difficulty.NOVICE;
                    }
                }
                else if (this.selected == MainMenu.VIBRATION)
                {
                    this.vibration = !this.vibration;
                }
                else if (this.selected == MainMenu.SAFEAREA)
                {
                    // Cycles NONE, SMALL, LARGE and back to NONE; Draw reads it to shrink the
                    // output.
                    this.safearea = this.safearea + 1;
                    if (this.safearea > SafeArea.LARGE)
                    {
                        this.safearea = SafeArea.NONE;
                    }
                }
                else if (this.selected == MainMenu.EXIT)
                {
                    this.Exit();
                }
            }
        }

        private void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            int gamerIndex = this.networkSession.AllGamers.IndexOf(e.Gamer);
        }

        private void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            this.networkSession.Dispose();
            this.networkSession = null;
        }

        /// <summary>
        /// Team picker. Each pad has two halves: its right stick moves the pad's PRIMARY entry and
        /// its left stick moves its SECONDARY entry, across slots 0 and 2 (the Left team) and 1 and
        /// 3 (the other team). Pushing toward a side while on the opposite side gives that slot
        /// back to COMPUTER. Pushing while on neither side takes the first COMPUTER slot on that
        /// side. Anything else plays the deny cue.
        /// </summary>
        private void UpdateGameMenu(GameTime gameTime)
        {
            bool select = false;
            bool cancel = false;
            bool reset = false;
            for (int i = 0; i < this.keys.Length; ++i)
            {
                if (this.keys[i].select)
                {
                    select = true;
                    this.soundBank.PlayCue("menumove");
                }
                if (this.keys[i].cancel)
                {
                    cancel = true;
                    this.soundBank.PlayCue("menumove");
                }
                if (this.keys[i].reset)
                {
                    reset = true;
                    this.soundBank.PlayCue("menumove");
                }

                // For example, with all four slots COMPUTER, pad two (i = 1) pushing its right
                // stick left takes inputs[0] = PRIMARY2. Pushing left again is denied because it
                // is already on that side. Pushing right frees inputs[0], and a second push right
                // takes inputs[1].
                if (this.keys[i].right.X < 0.0f && this.keys[i].rightWasZero)
                {
                    bool deny = false;
                    if (this.inputs[1] == (Game1.InputMode)i)
                    {
                        this.inputs[1] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[3] == (Game1.InputMode)i)
                    {
                        this.inputs[3] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[0] != (Game1.InputMode)i && this.inputs[2] != (Game1.InputMode)i &&
                        this.inputs[1] != Game1.InputMode.SECONDARY1 + i && this.inputs[3] != Game1.InputMode.SECONDARY1 + i)
                    {
                        if (this.inputs[0] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[0] = (Game1.InputMode)i;
                        }
                        else if (this.inputs[2] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[2] = (Game1.InputMode)i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }
                    if (deny)
                    {
                        this.soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        this.soundBank.PlayCue("menumove");
                    }
                }
                else if (this.keys[i].right.X > 0.0f && this.keys[i].rightWasZero)
                {
                    bool deny = false;
                    if (this.inputs[0] == (Game1.InputMode)i)
                    {
                        this.inputs[0] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[2] == (Game1.InputMode)i)
                    {
                        this.inputs[2] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[1] != (Game1.InputMode)i && this.inputs[3] != (Game1.InputMode)i &&
                        this.inputs[0] != Game1.InputMode.SECONDARY1 + i && this.inputs[2] != Game1.InputMode.SECONDARY1 + i)
                    {
                        if (this.inputs[1] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[1] = (Game1.InputMode)i;
                        }
                        else if (this.inputs[3] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[3] = (Game1.InputMode)i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }
                    if (deny)
                    {
                        this.soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        this.soundBank.PlayCue("menumove");
                    }
                }

                // The left stick mirrors the right-stick logic above, but moves the pad's
                // SECONDARY entry and checks the PRIMARY entry as the other half.
                if (this.keys[i].left.X < 0.0f && this.keys[i].leftWasZero)
                {
                    bool deny = false;
                    if (this.inputs[1] == Game1.InputMode.SECONDARY1 + i)
                    {
                        this.inputs[1] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[3] == Game1.InputMode.SECONDARY1 + i)
                    {
                        this.inputs[3] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[0] != Game1.InputMode.SECONDARY1 + i && this.inputs[2] != Game1.InputMode.SECONDARY1 + i &&
                        this.inputs[1] != (Game1.InputMode)i && this.inputs[3] != (Game1.InputMode)i)
                    {
                        if (this.inputs[0] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[0] = Game1.InputMode.SECONDARY1 + i;
                        }
                        else if (this.inputs[2] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[2] = Game1.InputMode.SECONDARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }
                    if (deny)
                    {
                        this.soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        this.soundBank.PlayCue("menumove");
                    }
                }
                else if (this.keys[i].left.X > 0.0f && this.keys[i].leftWasZero)
                {
                    bool deny = false;
                    if (this.inputs[0] == Game1.InputMode.SECONDARY1 + i)
                    {
                        this.inputs[0] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[2] == Game1.InputMode.SECONDARY1 + i)
                    {
                        this.inputs[2] = Game1.InputMode.COMPUTER;
                    }
                    else if (this.inputs[1] != Game1.InputMode.SECONDARY1 + i && this.inputs[3] != Game1.InputMode.SECONDARY1 + i &&
                        this.inputs[0] != (Game1.InputMode)i && this.inputs[2] != (Game1.InputMode)i)
                    {
                        if (this.inputs[1] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[1] = Game1.InputMode.SECONDARY1 + i;
                        }
                        else if (this.inputs[3] == Game1.InputMode.COMPUTER)
                        {
                            this.inputs[3] = Game1.InputMode.SECONDARY1 + i;
                        }
                        else
                        {
                            deny = true;
                        }
                    }
                    else
                    {
                        deny = true;
                    }
                    if (deny)
                    {
                        this.soundBank.PlayCue("menudeny");
                    }
                    else
                    {
                        this.soundBank.PlayCue("menumove");
                    }
                }
            }
            // Select wins over cancel, and cancel wins over reset. Select skips the camera pan and
            // goes straight to GAME with a whistle faceoff.
            if (select)
            {
                this.score1 = 0;
                this.score2 = 0;
                this.time = 180.0;
                this.overtime = false;
                this.pause = false;
                this.mode = Mode.GAME;
                this.whistle = null;
                this.goal = null;
                this.horn = null;
                this.Faceoff(true);
            }
            else if (cancel)
            {
                this.mode = Mode.MAINMENU;
            }
            else if(reset)
            {
                // Reset hands every assigned slot back to the computer but leaves OFF slots off,
                // so skaters that were switched off stay absent.
                for(int i=0; i<this.inputs.Length; ++i)
                {
                    if (this.inputs[i] != Game1.InputMode.OFF)
                    {
                        this.inputs[i] = Game1.InputMode.COMPUTER;
                    }
                }
            }
        }

        /// <summary>
        /// Pans the camera across the rink before the first faceoff while the queued commentary
        /// plays. Quit returns to the title, and select skips the rest of the pan.
        /// </summary>
        private void UpdateGameIntro(GameTime gameTime)
        {
            // This is the commentary queue step, also run in UpdateGame. A prepared head cue is
            // started, and a stopped head is disposed and removed, so the next cue starts on a
            // later update.
            if (comments.Count > 0 && comments[0].IsPrepared)
            {
                comments[0].Play();
            }
            if (comments.Count > 0 && comments[0].IsStopped)
            {
                comments[0].Dispose();
                comments.RemoveAt(0);
            }

            for (int i = 0; i < this.keys.Length; ++i)
            {
                // Quitting stops the cue that is playing and drops the rest of the queue, so no
                // commentary carries over into the menus.
                if (this.keys[i].quit)
                {
                    this.mode = Mode.MENUINTRO;
                    this.gameintro = 0.0f;
                    if (comments.Count > 0)
                    {
                        comments[0].Stop(AudioStopOptions.AsAuthored);
                    }
                    comments.Clear();
                    return;
                }
                // The increment below pushes the progress past 1, so the pan ends and the match
                // faceoff happens on this update.
                if (this.keys[i].select)
                {
                    this.gameintro = 1.0f;
                    if (comments.Count > 0)
                    {
                        comments[0].Stop(AudioStopOptions.AsAuthored);
                    }
                    comments.Clear();
                }
            }

            // The center swings by sin(2π·progress) times -1280/3 ≈ -426.7 pixels. At progress
            // 0.25 the view center is at X ≈ 1024 - 426.7 = 597.3, and at 0.75 it is at X ≈
            // 1450.7. The next line subtracts half of the rink view (640, 312) to get the
            // top-left, so at progress 0 screenPos is (384, 200).
            Vector2 targetPos = new Vector2(Game1.RinkSize.X / 2.0f + (float)Math.Sin(this.gameintro * Math.PI * 2.0f) * -Game1.RinkRect.Width / 3.0f, Game1.RinkSize.Y / 2.0f);
            this.screenPos = new Vector2(targetPos.X - Game1.RinkRect.Width / 2, targetPos.Y - Game1.RinkRect.Height / 2);
            // At 0.07 per second the pan lasts about 14.3 seconds.
            this.gameintro += (float)gameTime.ElapsedGameTime.TotalSeconds * 0.07f;
            if (this.gameintro > 1.0f)
            {
                this.mode = Mode.GAME;
                this.gameintro = 0.0f;
                // This repeats the faceoff with a whistle. The scores are still 0-0, so it adds no
                // commentary.
                this.Faceoff(true);
            }
        }

        /// <summary>
        /// Steps one match update. It runs commentary and music, then quit and pause, then the
        /// camera, then the wait on the goal, whistle and horn cues, then player and goalie
        /// control, passes, the puck, collisions and rumble, scoring, and finally the clock.
        /// </summary>
        private void UpdateGame(GameTime gameTime)
        {
            if (comments.Count > 0 && comments[0].IsPrepared)
            {
                comments[0].Play();
            }
            if (comments.Count > 0 && comments[0].IsStopped)
            {
                comments[0].Dispose();
                comments.RemoveAt(0);
            }

            if (this.menusong != null)
            {
                this.menusong.Stop(AudioStopOptions.AsAuthored);
                this.menusong = null;
            }
            if (this.gamesong == null)
            {
                this.gamesong = this.soundBank.GetCue("gamesong");
                this.gamesong.Play();
            }

            bool quit = false;
            bool pause = false;
            for (int i = 0; i < this.keys.Length; ++i)
            {
                if (this.keys[i].quit)
                {
                    quit = true;
                    break;
                }
            }
            // Quitting returns to the title intro. The song is left to the menu code; the cue that
            // is playing stops and the queued commentary is dropped, so none of it carries on.
            if (quit)
            {
                this.mode = Mode.MENUINTRO;
                if (comments.Count > 0)
                {
                    comments[0].Stop(AudioStopOptions.AsAuthored);
                }
                comments.Clear();
                return;
            }
            // The loop breaks on the first press found, so two pads pressing pause on the same
            // update toggle it only once.
            for (int i = 0; i < this.keys.Length; ++i)
            {
                if (this.keys[i].pause)
                {
                    pause = true;
                    break;
                }
            }
            if (pause)
            {
                this.pause = !this.pause;
            }
            // While paused, the camera, skaters, puck and clock stop, but the commentary queue and
            // music above keep going.
            if (this.pause)
            {
                return;
            }

            // The view is centered on the puck and kept inside the world. X is limited to 0..768
            // (2048 - 1280) and Y to 0..400 (1024 - 624). A puck at (1024, 512) gives a target of
            // (384, 200).
            this.targetPos = new Vector2(puck.Position.X - Game1.RinkRect.Width / 2, puck.Position.Y - Game1.RinkRect.Height / 2);
            if (this.targetPos.X > Game1.RinkSize.X - Game1.RinkRect.Width)
            {
                this.targetPos.X = Game1.RinkSize.X - Game1.RinkRect.Width;
            }
            if (this.targetPos.X < 0.0f)
            {
                this.targetPos.X = 0.0f;
            }
            if (this.targetPos.Y > Game1.RinkSize.Y - Game1.RinkRect.Height)
            {
                this.targetPos.Y = Game1.RinkSize.Y - Game1.RinkRect.Height;
            }
            if (this.targetPos.Y < 0.0f)
            {
                this.targetPos.Y = 0.0f;
            }
            // Each update moves the view 10% of the remaining distance, so it eases toward the
            // puck rather than snapping to it.
            this.screenPos = Vector2.Lerp(this.screenPos, this.targetPos, 0.1f);

            // After a regulation goal, play stays frozen while the goal cue sounds, and then a
            // whistle faceoff restarts it.
            if (this.goal != null)
            {
                if (this.goal.IsPlaying)
                {
                    return;
                }
                else
                {
                    this.goal = null;
                    this.Faceoff(true);
                }
            }

            if (this.whistle != null && this.whistle.IsPlaying)
            {
                return;
            }
            // When the horn has been set, nothing moves until both the horn and the commentary
            // queue have finished. Then the match goes either to overtime or back to the title.
            if (this.horn != null)
            {
                if (this.horn.IsPlaying)
                {
                    return;
                }
                else if (comments.Count > 0)
                {
                    return;
                }
                else if (this.score1 == this.score2 && !this.overtime)
                {
                    this.horn = null;
                    this.overtime = true;
                    this.time = 60.0;
                    this.Faceoff(true);
                    return;
                }
                else
                {
                    // A decided match, or a tie still standing after overtime, returns to the
                    // title. The scores stay as they are until the next match start resets them.
                    this.horn = null;
                    this.mode = Mode.MENUINTRO;
                    return;
                }
            }

            // When a human skater presses pass, that skater is recorded. If several press pass on
            // the same update, the highest index wins because later writes replace earlier ones.
            Player passed = null;
            for (int i = 0; i < this.player.Length; ++i)
            {
                Game1.InputMode mode = this.inputs[i];
                if (mode >= Game1.InputMode.PRIMARY1 && mode <= Game1.InputMode.PRIMARY4)
                {
                    InputState state = this.keys[(int)mode];
                    // Stick Y is negated because a pad reports up as positive while world Y grows
                    // downward. Both sticks are scaled by 5.
                    this.player[i].Input(
                        new Vector2(state.left.X, -state.left.Y) * 5.0f,
                        new Vector2(state.right.X, -state.right.Y) * 5.0f,
                        state.shoot,
                        state.pass,
                        (float)gameTime.ElapsedGameTime.TotalSeconds);
                    if (state.pass)
                    {
                        passed = this.player[i];
                    }
                }
                else if (mode >= Game1.InputMode.SECONDARY1 && mode <= Game1.InputMode.SECONDARY4)
                {
                    // Do nothing.
                }
                else if (mode == Game1.InputMode.COMPUTER)
                {
                    // Even-indexed (Left team) skaters get goalie[1], placed at the right end by
                    // Faceoff, and odd-indexed skaters get goalie[0].
                    this.player[i].Computer(this.puck, this.goalie[(i + 1) % 2], this.player, this.difficulty, (float)gameTime.ElapsedGameTime.TotalSeconds);
                }
            }
            // A pass is pulled by the receiver. The puck must be held by someone else on the same
            // team as the player who pressed pass, and it is then shot toward that player.
            if (passed != null && puck.Holder != null && puck.Holder != passed && puck.Holder.Left == passed.Left)
            {
                // The aim leads the receiver by their speed times 0.15 of the distance. Receiver
                // 200 pixels to the right with speed (0, 4): tar = (200, 0) + (0, 4)·200·0.15 =
                // (200, 120), which normalizes to (0.858, 0.515) and gives a puck speed of about
                // (12.9, 7.7).
                Vector2 tar = passed.Position - puck.Position;
                tar = tar + passed.Speed * tar.Length() * 0.15f;
                tar.Normalize();
                puck.Speed = tar * 15.0f;
                puck.Holder = null;
                soundBank.PlayCue("shot");
                // The pass remark is queued only while fewer than two cues are waiting, so
                // frequent passing does not build up a long backlog.
                if (comments.Count < 2)
                {
                    comments.Add(soundBank.GetCue("cmt_pass"));
                }
            }

            // Goalie i follows inputs[i], so goalie 0 shares its driver with skater 0 and goalie 1
            // with skater 1.
            for (int i = 0; i < this.goalie.Length; ++i)
            {
                Game1.InputMode mode = this.inputs[i];
                // In a PRIMARY slot the goalie moves with left-stick Y, the same stick that moves
                // skater i, scaled by -15.
                if (mode >= Game1.InputMode.PRIMARY1 && mode <= Game1.InputMode.PRIMARY4)
                {
                    InputState state = this.keys[(int)mode];
                    this.goalie[i].Input(
                        -state.left.Y * 15.0f,
                        (float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                else if (mode >= Game1.InputMode.SECONDARY1 && mode <= Game1.InputMode.SECONDARY4)
                {
                    // In a SECONDARY slot the goalie uses the right stick's Y of the pad found by
                    // subtracting SECONDARY1.
                    InputState state = this.keys[(int)mode - (int)Game1.InputMode.SECONDARY1];
                    this.goalie[i].Input(
                        -state.right.Y * 15.0f,
                        (float)gameTime.ElapsedGameTime.TotalSeconds);
                }
                else if (mode == Game1.InputMode.COMPUTER)
                {
                    this.goalie[i].Computer(this.puck, this.difficulty, (float)gameTime.ElapsedGameTime.TotalSeconds);
                }
            }

            // The puck moves before the collision checks, so the skater and goalie puck handling
            // below sees its new position.
            this.puck.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            bool[] hit = new bool[this.player.Length];
            for (int i = 0; i < this.player.Length; ++i)
            {
                if (this.inputs[i] != InputMode.OFF)
                {
                    // Starting j at i + 1 tests each pair of active skaters once, and marks both
                    // skaters when they hit.
                    for (int j = i + 1; j < this.player.Length; ++j)
                    {
                        if (this.inputs[j] != InputMode.OFF)
                        {
                            if (this.player[i].Collide(this.player[j]))
                            {
                                hit[i] = true;
                                hit[j] = true;
                            }
                        }
                    }
                    for (int j = 0; j < this.goalie.Length; ++j)
                    {
                        hit[i] = hit[i] | this.player[i].Collide(this.goalie[j]);
                    }
                    // The no-argument Collide result is also merged into the hit flag, so every
                    // kind of contact counts toward rumble.
                    hit[i] = hit[i] | this.player[i].Collide();
                    this.player[i].Puck(this.puck);
                }
            }
            for (int i = 0; i < this.player.Length; ++i)
            {
                if (hit[i])
                {
                    // Rumble strength is the skater's speed over 10, capped at 1. A speed of 6
                    // gives 0.6. A computer skater has no pad, so it causes no rumble.
                    float vol = Math.Min(1.0f, this.player[i].Speed.Length() / 10.0f);
                    if (this.inputs[i] >= Game1.InputMode.PRIMARY1 && this.inputs[i] <= Game1.InputMode.PRIMARY4)
                    {
                        this.rumble[(int)this.inputs[i]] = vol;
                    }
                    else if (this.inputs[i] >= Game1.InputMode.SECONDARY1 && this.inputs[i] <= Game1.InputMode.SECONDARY4)
                    {
                        this.rumble[(int)this.inputs[i] - (int)Game1.InputMode.SECONDARY1] = vol;
                    }
                }
            }
            for (int i = 0; i < this.goalie.Length; ++i)
            {
                this.goalie[i].Puck(this.puck);
            }
            // Collide returns 1 or 2 for a goal credited to score1 or score2; any other value
            // leaves the scores unchanged.
            int goal = this.puck.Collide();
            if (goal == 1)
            {
                this.score1++;
                comments.Add(soundBank.GetCue("cmt_goal"));
                // An overtime goal ends the match. It sounds the horn instead of the goal cue,
                // which leads to the return to the title once the horn and commentary are done.
                if (this.overtime)
                {
                    this.horn = this.soundBank.GetCue("horn");
                    this.horn.Play();

                    comments.Add(soundBank.GetCue("cmt_finwin"));
                    // The score readout is queued only while both scores are at most 10, so the
                    // cue names built stay within cmt_0 to cmt_10.
                    if (this.score1 <= 10 && this.score2 <= 10)
                    {
                        comments.Add(soundBank.GetCue("cmt_" + score1.ToString()));
                        comments.Add(soundBank.GetCue("cmt_" + score2.ToString()));
                    }
                }
                else
                {
                    this.goal = this.soundBank.GetCue("goal");
                    this.goal.Play();
                }
            }
            else if (goal == 2)
            {
                this.score2++;
                comments.Add(soundBank.GetCue("cmt_goal"));
                if (this.overtime)
                {
                    this.horn = this.soundBank.GetCue("horn");
                    this.horn.Play();

                    comments.Add(soundBank.GetCue("cmt_swewin"));
                    if (this.score1 <= 10 && this.score2 <= 10)
                    {
                        comments.Add(soundBank.GetCue("cmt_" + score1.ToString()));
                        comments.Add(soundBank.GetCue("cmt_" + score2.ToString()));
                    }
                }
                else
                {
                    this.goal = this.soundBank.GetCue("goal");
                    this.goal.Play();
                }
            }

            // The clock runs down only during live play, because every freeze above returns before
            // reaching this line.
            this.time -= gameTime.ElapsedGameTime.TotalSeconds;
            if (this.time < 0.0)
            {
                // Clamping to 0 keeps the HUD at 0:00. The new horn then freezes play on the next
                // update until it and the queued remarks finish.
                this.time = 0.0;
                this.horn = this.soundBank.GetCue("horn");
                this.horn.Play();
                
                if (this.score1 > this.score2)
                {
                    comments.Add(soundBank.GetCue("cmt_finwin"));
                }
                else if (this.score2 > this.score1)
                {
                    comments.Add(soundBank.GetCue("cmt_swewin"));
                }
                else
                {
                    comments.Add(soundBank.GetCue("cmt_overtime"));
                }
                // A tied result gets only the overtime remark, with no score readout, since the
                // horn branch above then starts overtime.
                if (this.score1 <= 10 && this.score2 <= 10 && this.score1 != this.score2)
                {
                    comments.Add(soundBank.GetCue("cmt_" + score1.ToString()));
                    comments.Add(soundBank.GetCue("cmt_" + score2.ToString()));
                }
            }
        }

        /// <summary>
        /// Draws the current screen into the 1280x720 target, then scales that image into the
        /// window with black bars, keeping the 16:9 shape. The SafeArea setting can shrink the
        /// image further.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.SetRenderTarget(this.renderTarget);
            graphics.GraphicsDevice.Clear(Color.Black);

            if (this.mode == Mode.MENUINTRO)
            {
                DrawMenuIntro(gameTime);
            }
            else if (this.mode == Mode.MAINMENU)
            {
                DrawMainMenu(gameTime);
            }
            else if (this.mode == Mode.GAMEMENU)
            {
                DrawGameMenu(gameTime);
            }
            else if (this.mode == Mode.GAME || this.mode == Mode.GAMEINTRO)
            {
                DrawGame(gameTime);
            }

            this.graphics.GraphicsDevice.SetRenderTarget(null);
            this.graphics.GraphicsDevice.Clear(Color.Black);

            sprites.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            Vector2 windowSize = new Vector2(viewport.Width, viewport.Height);
            Rectangle dest;
            // A window narrower than 16:9 gets bars above and below. For 1024x768 the image is
            // 1024x576 at y = (768 - 576) / 2 = 96. A wider window gets bars at the sides instead.
            if (windowSize.X / windowSize.Y < 1280.0f / 720.0f)
            {
                dest = new Rectangle(
                    0,
                    (int)((windowSize.Y - windowSize.X * 720.0f / 1280.0f) * 0.5f),
                    (int)windowSize.X,
                    (int)(windowSize.X * 720.0f / 1280.0f));
            }
            else
            {
                dest = new Rectangle(
                    (int)((windowSize.X - windowSize.Y * 1280.0f / 720.0f) * 0.5f),
                    0,
                    (int)(windowSize.Y * 1280.0f / 720.0f),
                    (int)windowSize.Y);
            }
            // SMALL keeps 90% of the width and height, centered by a 5% margin on each side. LARGE
            // keeps 80% with a 10% margin.
            if (this.safearea == SafeArea.SMALL)
            {
                dest = new Rectangle(
                    (int)(dest.Left + dest.Width * 0.05f),
                    (int)(dest.Top + dest.Height * 0.05f),
                    (int)(dest.Width * 0.9f),
                    (int)(dest.Height * 0.9f));
            }
            else if (this.safearea == SafeArea.LARGE)
            {
                dest = new Rectangle(
                    (int)(dest.Left + dest.Width * 0.1f),
                    (int)(dest.Top + dest.Height * 0.1f),
                    (int)(dest.Width * 0.8f),
                    (int)(dest.Height * 0.8f));
            }
            // Opaque blending copies the finished frame straight over the black window.
            sprites.Draw(this.renderTarget, dest, Color.White);
            sprites.End(); 

            base.Draw(gameTime);
        }

        /// <summary>
        /// The title brightens as its color channels and its alpha both follow menuintro from 0 to
        /// 1. After progress 0.8 the menu text slides in line by line.
        /// </summary>
        private void DrawMenuIntro(GameTime gameTime)
        {
            sprites.Begin();
            sprites.Draw(this.title, new Rectangle(0, 0, 1280, 720), new Color(new Vector3(this.menuintro)) * this.menuintro);
            if (this.menuintro > 0.8f)
            {
                // Offset = (cos(clamp((progress - start) · 10, 0, 1) · π) + 1) · 500. It is 1000
                // pixels at the line's start value and reaches 0 one tenth of progress later. For
                // this line, at progress 0.80 the offset is (cos(0.4π) + 1) · 500 ≈ 654.
                float offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.76f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawText(new Vector2(190.0f, 40.0f + offset), "Mad Stick 2", 1.0f, Color.White, sprites);
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.78f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawText(new Vector2(190.0f, 160.0f + offset), "Assembly 2008", 0.3f, Color.White, sprites);

                float scale = 0.4f;
                // The highlighted item pulses between scales 0.59 and 0.61 at 10 radians per
                // second.
                float selectedScale = 0.6f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10.0) * 0.01f;
                // "Single player" reuses the offset computed for the line above, so both lines
                // start sliding at 0.78.
                font.DrawLeft(new Vector2(190.0f, 300.0f + offset), "Single player", this.selected == MainMenu.ONEONONE ? selectedScale : scale, sprites);
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.82f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawLeft(new Vector2(190.0f, 360.0f + offset), "Multi player", this.selected == MainMenu.TWOONTWO ? selectedScale : scale, sprites);
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.84f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawLeft(new Vector2(190.0f, 420.0f + offset), "Difficulty: " + difficultyNames[(int)this.difficulty], this.selected == MainMenu.DIFFICULTY ? selectedScale : scale, sprites);
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.86f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawLeft(new Vector2(190.0f, 480.0f + offset), "Vibration: " + (this.vibration ? "On" : "Off"), this.selected == MainMenu.VIBRATION ? selectedScale : scale, sprites);
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.88f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawLeft(new Vector2(190.0f, 540.0f + offset), "Safe area: " + safeareaNames[(int)this.safearea], this.selected == MainMenu.SAFEAREA ? selectedScale : scale, sprites);
                // The last line starts at 0.90, so every line comes to rest exactly at progress
                // 1.0. At that point the layout matches DrawMainMenu, and the switch to the main
                // menu does not jump.
                offset = (float)(Math.Cos(Math.Min(1.0f, Math.Max(0.0f, (this.menuintro - 0.90f) * 10.0f)) * Math.PI) + 1) * 500.0f;
                font.DrawLeft(new Vector2(190.0f, 600.0f + offset), "Exit", this.selected == MainMenu.EXIT ? selectedScale : scale, sprites);
            }
            sprites.End();
        }

        /// <summary>
        /// Draws the final frame of the intro with no motion: the same positions and the same
        /// highlight pulse.
        /// </summary>
        private void DrawMainMenu(GameTime gameTime)
        {
            sprites.Begin();
            sprites.Draw(this.title, new Rectangle(0, 0, 1280, 720), Color.White);
            font.DrawText(new Vector2(190.0f, 40.0f), "Mad Stick 2", 1.0f, Color.White, sprites);
            font.DrawText(new Vector2(190.0f, 160.0f), "Assembly 2008", 0.3f, Color.White, sprites);

            float scale = 0.4f;
            float selectedScale = 0.6f + (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10.0) * 0.01f;
            font.DrawLeft(new Vector2(190.0f, 300.0f), "Single player", this.selected == MainMenu.ONEONONE ? selectedScale : scale, sprites);
            font.DrawLeft(new Vector2(190.0f, 360.0f), "Multi player", this.selected == MainMenu.TWOONTWO ? selectedScale : scale, sprites);
            font.DrawLeft(new Vector2(190.0f, 420.0f), "Difficulty: " + difficultyNames[(int)this.difficulty], this.selected == MainMenu.DIFFICULTY ? selectedScale : scale, sprites);
            font.DrawLeft(new Vector2(190.0f, 480.0f), "Vibration: " + (this.vibration ? "On":"Off"), this.selected == MainMenu.VIBRATION ? selectedScale : scale, sprites);
            font.DrawLeft(new Vector2(190.0f, 540.0f), "Safe area: " + safeareaNames[(int)this.safearea], this.selected == MainMenu.SAFEAREA ? selectedScale : scale, sprites);
            font.DrawLeft(new Vector2(190.0f, 600.0f), "Exit", this.selected == MainMenu.EXIT ? selectedScale : scale, sprites);

            sprites.End();
        }

        private void DrawGameMenu(GameTime gameTime)
        {
            sprites.Begin();
            sprites.Draw(this.title, new Rectangle(0, 0, 1280, 720), Color.White);
            font.DrawText(new Vector2(190.0f, 40.0f), "Mad Stick 2", 1.0f, Color.White, sprites);
            font.DrawText(new Vector2(190.0f, 160.0f), "Assembly 2008", 0.3f, Color.White, sprites);
            font.DrawLeft(new Vector2(190.0f, 300.0f), "Select the teams by moving", 0.4f, sprites);
            font.DrawLeft(new Vector2(190.0f, 360.0f), "thumb sticks left or right", 0.4f, sprites);

            // The two rows of slot names start 30 pixels higher when slot 2 is in use.
            int top = 510;
            if (this.inputs[2] != Game1.InputMode.OFF)
            {
                top = 480;
            }
            // Slots 0 and 2 (the Left team) form the left column at x = 190, slots 1 and 3 the
            // right column at x = 540, and "vs" sits between them.
            Vector2[] pos = new Vector2[4]{
                new Vector2(190.0f, top),
                new Vector2(540.0f, top),
                new Vector2(190.0f, top + 60),
                new Vector2(540.0f, top + 60)
                };

            for (int i = 0; i < pos.Length; ++i)
            {
                if (this.inputs[i] != Game1.InputMode.OFF)
                {
                    // The OFF check above is what keeps this lookup inside inputNames, which has
                    // no entry for OFF.
                    string text = this.inputNames[(int)this.inputs[i]];
                    font.DrawLeft(pos[i], text, 0.4f, sprites);
                }
            }

            font.DrawLeft(new Vector2(420.0f, 510.0f), "vs", 0.4f, sprites);
            font.DrawLeft(new Vector2(190.0f, 660.0f), "A: start", 0.4f, sprites);
            font.DrawLeft(new Vector2(390.0f, 660.0f), "X: reset", 0.4f, sprites);
            font.DrawLeft(new Vector2(590.0f, 660.0f), "B: back", 0.4f, sprites);

            sprites.End();
        }

        private void DrawGame(GameTime gameTime)
        {
            // The source rectangle is the view-sized window of the 2048x1024 rink textures at
            // screenPos, drawn into the area below the HUD.
            Rectangle rinkPos = new Rectangle((int)this.screenPos.X, (int)this.screenPos.Y, Game1.RinkRect.Width, Game1.RinkRect.Height);

            this.sprites.Begin();
            this.sprites.Draw(this.rink1, Game1.RinkRect, rinkPos, Color.White);
            // rink2 fades in over the rink as the clock runs down: with 90 seconds left, 255 -
            // 90/180·255 = 127.5, which the cast truncates to 127. In overtime it is fully shown.
            byte alpha = (byte)(255 - this.time / 180 * 255);
            if (this.overtime)
            {
                alpha = 255;
            }
            this.sprites.Draw(this.rink2, Game1.RinkRect, rinkPos, Color.White * (alpha / 255.0f));

            // Objects draw at world position minus this offset. That subtracts screenPos and adds
            // back RinkRect's top-left, which places them inside the rink area below the HUD.
            Vector2 offset = this.screenPos;
            offset.X -= Game1.RinkRect.Left;
            offset.Y -= Game1.RinkRect.Top;
            for (int i = 0; i < this.player.Length; ++i)
            {
                if (this.inputs[i] != Game1.InputMode.OFF)
                {
                    this.player[i].Draw(this.sprites, this.font, offset);
                }
            }

            for (int i = 0; i < this.goalie.Length; ++i)
            {
                this.goalie[i].Draw(this.sprites, offset);
            }
            this.puck.Draw(this.sprites, offset);

            // Only the top 96-pixel strip of the HUD texture is copied, covering the rows above
            // the rink view.
            this.sprites.Draw(this.hud,
                new Rectangle(0, 0, Game1.RinkRect.Width, Game1.RinkRect.Top),
                new Rectangle(0, 0, Game1.RinkRect.Width, Game1.RinkRect.Top),
                Color.White);
            this.font.DrawCentered(new Vector2(432.0f, 48.0f), "" + score1, 0.5f, sprites);
            this.font.DrawCentered(new Vector2(848.0f, 48.0f), "" + score2, 0.5f, sprites);
            // Minutes, then seconds padded to two digits: 125.7 seconds left shows as 2:05.
            string text = string.Format("{0}:{1:00}", (int)(this.time / 60), (int)(this.time % 60));
            this.font.DrawCentered(new Vector2(640.0f, 48.0f), text, 0.5f, sprites);

            // The banner alpha swings between 72 and 200 at 10 radians per second, which makes the
            // banner text blink.
            byte textAlpha = (byte)((Math.Sin(gameTime.TotalGameTime.TotalSeconds * 10) * 64) + 136);
            Color white = Color.White * (textAlpha / 255.0f);
            Color blue = new Color(134, 147, 255) * (textAlpha / 255.0f);
            Color yellow = new Color(255, 225, 125) * (textAlpha / 255.0f);
            if (this.goal != null && this.goal.IsPlaying)
            {
                // The scorer banner picks its side from the puck's X against 360, not from which
                // score went up.
                if (this.puck.Position.X > 360.0f)
                {
                    font.DrawCentered(new Vector2(640.0f, 360.0f), "Finland scores!", 1.0f, blue, sprites);
                }
                else
                {
                    font.DrawCentered(new Vector2(640.0f, 360.0f), "Sweden scores!", 1.0f, yellow, sprites);
                }
            }
            // The horn banner names the leader. A tie shows "Overtime" before overtime has started
            // and "Tie!" once overtime has also ended level.
            if (this.horn != null && this.horn.IsPlaying)
            {
                if (this.score1 > this.score2)
                {
                    this.font.DrawCentered(new Vector2(640.0f, 360.0f), "Finland wins!", 1.0f, blue, sprites);
                }
                else if (this.score2 > this.score1)
                {
                    this.font.DrawCentered(new Vector2(640.0f, 360.0f), "Sweden wins!", 1.0f, yellow, sprites);
                }
                else
                {
                    if (this.overtime == false)
                    {
                        this.font.DrawCentered(new Vector2(640.0f, 360.0f), "Overtime", 1.0f, white, sprites);
                    }
                    else
                    {
                        this.font.DrawCentered(new Vector2(640.0f, 360.0f), "Tie!", 1.0f, white, sprites);
                    }
                }
            }
            // The pause notice is drawn last, over any banner in the same place.
            if (this.pause)
            {
                this.font.DrawCentered(new Vector2(640.0f, 360.0f), "Paused", 1.0f, white, sprites);
            }

            this.sprites.End();
        }
    }
}

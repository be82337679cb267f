/*
 * Checks the match's rules on the skater, goalie and puck objects that Game1 loads. Their own
 * Collide, Puck, Input and Computer methods are called directly with chosen positions and speeds.
 * UpdateGame is stepped for goals, pause, overtime and the end of a match. xUnit builds a new
 * instance for each test, so the constructor's faceoff resets positions before every one; the
 * objects and the commentary list are shared through the "game" collection. Sounds are checked
 * through Played, and commentary by the cue names left in comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using madstick2;
using Xunit;

namespace Tests
{
    /// <summary>The rules the match rests on, on the skaters, goalies and puck that Game1 loads.</summary>
    [Collection("game")]
    public class RuleTests
    {
        /// <summary>
        /// References to the game's own objects, read once; the code under test changes them in
        /// place, so they stay current.
        /// </summary>
        readonly GameFixture g;
        readonly Player[] player;
        readonly Goalie[] goalie;
        readonly Puck puck;
        readonly List<Cue> comments;

        public RuleTests(GameFixture g)
        {
            this.g = g;
            this.player = g.Get<Player[]>("player");
            this.goalie = g.Get<Goalie[]>("goalie");
            this.puck = g.Get<Puck>("puck");
            this.comments = g.Get<List<Cue>>("comments");
            // Puts every piece back on its faceoff spot before each test.
            g.Faceoff();
        }

        static void Near(Vector2 expected, Vector2 actual)
        {
            // The physics works in float, so vectors only need to agree within a distance of
            // 0.001.
            Assert.True(Vector2.Distance(expected, actual) < 0.001f, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void PuckScoresOnlyLooseBetweenThePostsAndBouncesElsewhere()
        {
            // Past the right end between the posts is 1, past the left end 2.
            this.puck.Position = new Vector2(1900.0f, 600.0f);
            // x = 1900 is past the right end and y = 600 between the posts, so Collide returns 1
            // and stops the puck; x = 148, past the left end, returns 2.
            this.puck.Speed = new Vector2(8.0f, 0.0f);
            Assert.Equal(1, this.puck.Collide());
            Assert.Equal(Vector2.Zero, this.puck.Speed);
            this.puck.Position = new Vector2(148.0f, 400.0f);
            Assert.Equal(2, this.puck.Collide());

            // Outside the posts the end boards mirror it back; the side boards likewise.
            this.puck.Position = new Vector2(1903.0f, 300.0f);
            this.puck.Speed = new Vector2(8.0f, 0.0f);
            // At y = 300, outside the posts, the end boards bounce it: 1903 mirrors about x = 1898
            // to 2 × 1898 − 1903 = 1893, and the x speed flips.
            Assert.Equal(0, this.puck.Collide());
            Near(new Vector2(1893.0f, 300.0f), this.puck.Position);
            Near(new Vector2(-8.0f, 0.0f), this.puck.Speed);
            this.puck.Position = new Vector2(1000.0f, 40.0f);
            this.puck.Speed = new Vector2(2.0f, -6.0f);
            // The side boards mirror about y = 50: 2 × 50 − 40 = 60, with the y speed flipped and
            // the x speed kept.
            Assert.Equal(0, this.puck.Collide());
            Near(new Vector2(1000.0f, 60.0f), this.puck.Position);
            Near(new Vector2(2.0f, 6.0f), this.puck.Speed);

            // A post reflects the speed about the line from the post to the puck.
            this.puck.Position = new Vector2(1888.0f, 352.0f);
            this.puck.Speed = new Vector2(5.0f, 1.0f);
            // Here only the x part of the speed flips, (5, 1) to (−5, 1), and the post sound
            // plays.
            Assert.Contains("post", this.g.Played(() => this.puck.Collide()));
            Near(new Vector2(-5.0f, 1.0f), this.puck.Speed);
            // Still inside the post on the next frame, the puck moving away keeps its speed.
            Assert.DoesNotContain("post", this.g.Played(() => this.puck.Collide()));
            Near(new Vector2(-5.0f, 1.0f), this.puck.Speed);

            // A carried puck never scores: puck and carrier are held at the end.
            this.puck.Holder = this.player[0];
            this.player[0].Position = new Vector2(1850.0f, 500.0f);
            this.puck.Position = new Vector2(1905.0f, 500.0f);
            // The carried puck is pulled back from 1905 to the end line at 1898, and the carrier
            // moves back the same 7, from 1850 to 1843, so the two keep their spacing.
            Assert.Equal(0, this.puck.Collide());
            Near(new Vector2(1898.0f, 500.0f), this.puck.Position);
            Near(new Vector2(1843.0f, 500.0f), this.player[0].Position);
        }

        /// <summary>
        /// Takes the puck out of a skater's range, so that it forgets any puck it tracked, then puts
        /// it on its stick, facing +X, and lets it pick it up.
        /// </summary>
        void PickUp(Player skater)
        {
            this.puck.Position = Vector2.Zero;
            skater.Puck(this.puck);
            skater.Direction = Vector2.UnitX;
            // (75, −30) from the skater is the stick spot when facing +X; facing +Y the spot is
            // (30, 75), the same offset turned a quarter turn.
            this.puck.Position = skater.Position + new Vector2(75.0f, -30.0f);
            skater.Puck(this.puck);
        }

        [Fact]
        public void SkaterPicksUpThePuckInRangeAndForgetsItOutOfRange()
        {
            Player skater = this.player[2];
            this.PickUp(skater);
            Assert.Same(skater, this.puck.Holder);
            // The pickup queues a commentary cue.
            Assert.Equal("cmt_pl1", this.comments.Last().Name);

            // It keeps tracking a puck in range, so one it has lost is not taken back at once...
            this.puck.Holder = null;
            // The puck still lies where the skater picked it up, in range, so the skater goes on
            // tracking it and does not take it back.
            skater.Puck(this.puck);
            Assert.Null(this.puck.Holder);
            // ...until the puck has left its range.
            this.PickUp(skater);
            Assert.Same(skater, this.puck.Holder);

            // A held puck rides on the stick, and a skater in range takes it from the carrier.
            skater.Direction = Vector2.UnitY;
            // Once the skater faces +Y, the held puck follows the stick to skater + (30, 75).
            skater.Puck(this.puck);
            Near(skater.Position + new Vector2(30.0f, 75.0f), this.puck.Position);
            Player other = this.player[3];
            // other first sees the puck from where it stands. It is then placed with the puck on
            // its stick, facing +X, and this second call takes the puck off the carrier.
            other.Puck(this.puck);
            other.Position = this.puck.Position - new Vector2(75.0f, -30.0f);
            other.Direction = Vector2.UnitX;
            other.Puck(this.puck);
            Assert.Same(other, this.puck.Holder);
        }

        [Fact]
        public void SkaterShootsAndPassesOnlyAHeldPuck()
        {
            Player skater = this.player[0];
            this.PickUp(skater);
            // The arguments are left stick, right stick, two flags and a time step. The first flag
            // shoots a held puck along the normalised right stick at 30, so (0, 2) gives (0, 30).
            Assert.Contains("shot", this.g.Played(() => skater.Input(Vector2.Zero, new Vector2(0.0f, 2.0f), true, false, 0.0f)));
            Assert.Null(this.puck.Holder);
            Near(new Vector2(0.0f, 30.0f), this.puck.Speed);

            this.puck.Holder = skater;
            // The second flag passes at 20 along the right stick: (−1, 0) gives (−20, 0).
            skater.Input(Vector2.Zero, new Vector2(-1.0f, 0.0f), false, true, 0.0f);
            Near(new Vector2(-20.0f, 0.0f), this.puck.Speed);

            this.puck.Holder = this.player[1];
            // With skater 1 holding the puck, both flags do nothing: the holder and the earlier
            // speed both stay.
            skater.Input(Vector2.Zero, Vector2.UnitX, true, true, 0.0f);
            Assert.Same(this.player[1], this.puck.Holder);
            Near(new Vector2(-20.0f, 0.0f), this.puck.Speed);
        }

        [Fact]
        public void SkaterSpeedIsCappedAt10AndBackwardsIsHalfRate()
        {
            Player skater = this.player[0];
            // A stick of 1000 over one second would give far more than 10, so the speed's length
            // stops at the cap of 10.
            skater.Input(new Vector2(1000.0f, 0.0f), Vector2.Zero, false, false, 1.0f);
            Assert.Equal(10.0f, skater.Speed.Length(), 4);

            skater.Speed = Vector2.Zero;
            // Facing +X, a stick of (2, 0) for 0.5 s gives 6 × 2 × 0.5 = 6; the same stick
            // pointing backward gives half that, −3.
            skater.Input(new Vector2(2.0f, 0.0f), Vector2.UnitX, false, false, 0.5f);
            Near(new Vector2(6.0f, 0.0f), skater.Speed);
            skater.Speed = Vector2.Zero;
            skater.Input(new Vector2(-2.0f, 0.0f), Vector2.UnitX, false, false, 0.5f);
            Near(new Vector2(-3.0f, 0.0f), skater.Speed);
        }

        [Fact]
        public void SkatersBounceOffEachOtherGoaliesAndBoards()
        {
            Player a = this.player[0], b = this.player[1];
            a.Position = new Vector2(1000.0f, 500.0f);
            b.Position = new Vector2(1040.0f, 500.0f);
            a.Speed = new Vector2(3.0f, 0.0f);
            b.Speed = new Vector2(-1.0f, 0.0f);
            // At 40 apart they touch: a, at 3, leaves at −4 and b, at −1, leaves at 4. At 61 apart
            // they do not touch, and Collide returns false.
            Assert.Contains("hit", this.g.Played(() => Assert.True(a.Collide(b))));
            Near(new Vector2(-4.0f, 0.0f), a.Speed);
            Near(new Vector2(4.0f, 0.0f), b.Speed);
            b.Position = new Vector2(1061.0f, 500.0f);
            Assert.False(a.Collide(b));

            // A goalie does not move; the skater is put outside it, its speed turned outward.
            a.Position = this.goalie[0].Position + new Vector2(60.0f, 0.0f);
            a.Speed = new Vector2(0.0f, -5.0f);
            Assert.True(a.Collide(this.goalie[0]));
            Near(this.goalie[0].Position + new Vector2(80.0f, 0.0f), a.Position);
            Near(new Vector2(5.0f, 0.0f), a.Speed);

            // The boards mirror the skater back inside the ice.
            a.Position = new Vector2(140.0f, 980.0f);
            a.Speed = new Vector2(-5.0f, 2.0f);
            // At (140, 980) the skater is past the left and bottom boards. It is mirrored to 2 ×
            // 150 − 140 = 160 and 2 × 974 − 980 = 968 with both speed parts flipped, and a second
            // Collide finds it inside.
            Assert.Contains("board", this.g.Played(() => Assert.True(a.Collide())));
            Near(new Vector2(160.0f, 968.0f), a.Position);
            Near(new Vector2(5.0f, -2.0f), a.Speed);
            Assert.False(a.Collide());
        }

        [Fact]
        public void GoalieStaysBetweenThePosts()
        {
            // From y = 512, a small push moves the goalie to 515; huge pushes either way stop at
            // 647 and 377.
            this.goalie[0].Input(3.0f, 1.0f / 60.0f);
            Assert.Equal(515.0f, this.goalie[0].Position.Y, 4);
            this.goalie[0].Input(1000.0f, 1.0f);
            Assert.Equal(647.0f, this.goalie[0].Position.Y);
            this.goalie[0].Input(-1000.0f, 1.0f);
            Assert.Equal(377.0f, this.goalie[0].Position.Y);
        }

        [Fact]
        public void GoalieSavesALoosePuckAndKnocksACarriedOneUpTheIce()
        {
            Goalie left = this.goalie[0];
            // A loose puck 30 in front and heading at the goalie is put out at 65 in front with
            // its x speed reversed; the save queues two commentary cues.
            this.puck.Position = left.Position + new Vector2(30.0f, 0.0f);
            this.puck.Speed = new Vector2(-10.0f, 0.0f);
            Assert.Contains("pads", this.g.Played(() => left.Puck(this.puck)));
            Near(left.Position + new Vector2(65.0f, 0.0f), this.puck.Position);
            Near(new Vector2(10.0f, 0.0f), this.puck.Speed);
            Assert.Equal(new[] { "cmt_gl0", "cmt_save" }, this.comments.Select(c => c.Name));

            // Taken off a carrier behind the goalie, the puck is brought to the goalie's line and
            // sent toward the centre at 30.
            this.puck.Holder = this.player[1];
            // A puck 30 behind the goalie on a carrier is taken off the carrier, set on the
            // goalie's x and sent toward the centre at 30. No new commentary is added.
            this.puck.Position = left.Position + new Vector2(-30.0f, 0.0f);
            Assert.Contains("shot", this.g.Played(() => left.Puck(this.puck)));
            Assert.Null(this.puck.Holder);
            Near(new Vector2(30.0f, 0.0f), this.puck.Speed);
            Assert.Equal(left.Position.X, this.puck.Position.X);
            Assert.Equal(2, this.comments.Count);
        }

        [Fact]
        public void ComputerCarrierOnExpertShootsBetweenThePosts()
        {
            Player skater = this.player[1];
            Vector2 start = new Vector2(500.0f, 300.0f);
            skater.Position = start;
            // Starting PickUp after moving the skater puts the puck on its stick at the new start
            // spot.
            this.PickUp(skater);
            // Within a rink width of the goalie, a one-second step always shoots.
            skater.Computer(this.puck, this.goalie[0], this.player, Game1.Difficulty.EXPERT, 1.0f);
            Assert.Null(this.puck.Holder);
            Assert.Equal(30.0f, this.puck.Speed.Length(), 4);
            Vector2 aim = skater.Direction;
            // Extends the aim line from the start to the goalie's x; the y it reaches there must
            // lie between Game1.Posts.X and Game1.Posts.Y.
            float y = start.Y + aim.Y / aim.X * (this.goalie[0].Position.X - start.X);
            Assert.InRange(y, Game1.Posts.X, Game1.Posts.Y);
        }

        [Fact]
        public void FontThrowsOnACharacterOutsideItsGlyphs()
        {
            Font font = this.g.Get<Font>("font");
            // At scale 0.5 this string measures 84.5 by 69. The ? character has no glyph, so both
            // measuring and drawing it throw.
            Assert.Equal(new Vector2(84.5f, 69.0f), font.MeasureText("0 0:", 0.5f));
            Assert.Throws<Exception>(() => font.MeasureText("0?", 1.0f));
            Assert.Throws<Exception>(() => font.DrawText(Vector2.Zero, "?", 1.0f, Color.White, null, 0.0f));
        }

        [Theory]
        [InlineData(0, 0, false, "")]
        [InlineData(2, 1, false, "cmt_fin cmt_2 cmt_1")]
        [InlineData(4, 10, false, "cmt_swe cmt_4 cmt_10")]
        [InlineData(3, 3, false, "cmt_tie cmt_3 cmt_3")]
        [InlineData(11, 3, false, "")]
        [InlineData(1, 1, true, "")]
        public void FaceoffSpeaksTheScore(int score1, int score2, bool overtime, string spoken)
        {
            this.g.Set("score1", score1);
            this.g.Set("score2", score2);
            this.g.Set("overtime", overtime);
            // Runs Game1's Faceoff by name with false. The 0–0, 11–3 and overtime rows speak
            // nothing; the others speak a result cue and then both scores.
            this.g.Call("Faceoff", false);
            Assert.Equal(spoken, string.Join(" ", this.comments.Select(c => c.Name)));
            // Every row puts the puck at the centre, (1024, 512), and skater 1 at (1249, 662),
            // which is 225 and 150 from it.
            Assert.Equal(new Vector2(1024.0f, 512.0f), this.puck.Position);
            Assert.Equal(new Vector2(1249.0f, 662.0f), this.player[1].Position);
            this.comments.Clear();
        }

        [Fact]
        public void GoalScoresHoldsPlayForTheGoalCueThenFacesOff()
        {
            this.g.StartMatch();
            // The right goalie is moved up to y = 400, so the puck at y = 600 is not saved and
            // goes in.
            this.goalie[1].Position = new Vector2(this.goalie[1].Position.X, 400.0f);
            this.puck.Position = new Vector2(1890.0f, 600.0f);
            this.puck.Speed = new Vector2(10.0f, 0.0f);
            this.g.Step("UpdateGame");
            Assert.Equal(1, this.g.Get<int>("score1"));
            Assert.Equal("cmt_goal", this.comments.Last().Name);
            Cue goal = this.g.Get<Cue>("goal");
            Assert.True(goal.IsPlaying);
            this.g.Step("Draw");

            // While the goal cue plays, play is held and skater 1 stays put.
            Vector2 position = this.player[1].Position;
            this.g.Step("UpdateGame");
            Assert.Equal(position, this.player[1].Position);
            // Once the goal cue is gone the game faces off: the puck is back at the centre and the
            // whistle sounds.
            this.g.Until(() => this.g.Get<Cue>("goal") == null, "UpdateGame");
            Assert.Equal(new Vector2(1024.0f, 512.0f), this.puck.Position);
            Assert.True(this.g.Get<Cue>("whistle").IsPlaying);
        }

        [Fact]
        public void PauseFreezesPlayAndTheClock()
        {
            this.g.StartMatch();
            // While paused, a whole second leaves the clock at 180. The press that unpauses runs
            // one frame, taking 1/60 s off.
            this.g.Press("pause", "UpdateGame");
            this.g.Step("UpdateGame", 1.0);
            Assert.Equal(180.0, this.g.Get<double>("time"));
            this.g.Press("pause", "UpdateGame");
            Assert.Equal(180.0 - 1.0 / 60.0, this.g.Get<double>("time"), 6);
        }

        [Fact]
        public void Pad1SkatesAndTendsGoalCallsForThePuckAndShootsInAMatch()
        {
            this.g.StartMatch();

            // Pass calls the puck from a carrying teammate toward skater 0 at 15. A step of no
            // time keeps the computer carrier from shooting first.
            this.PickUp(this.player[2]);
            // Worked out before the press, while the puck still sits on skater 2's stick.
            Vector2 pass = Vector2.Normalize(this.player[0].Position - this.puck.Position) * 15.0f;
            this.g.Press("pass", "UpdateGame", true, 0.0);
            Assert.Null(this.puck.Holder);
            Near(pass, this.puck.Speed);

            // The left stick, pushed up, skates skater 0 and moves the left goalie up the screen.
            Vector2 start = this.player[0].Position;
            // Pushing the stick up moves skater 0 up the screen, along −y, by 0.5 in one frame,
            // and moves the left goalie 15 up from 512.
            this.g.Press("left", "UpdateGame", new Vector2(0.0f, 1.0f));
            Near(start + new Vector2(0.0f, -0.5f), this.player[0].Position);
            Assert.Equal(512.0f - 15.0f, this.goalie[0].Position.Y, 3);

            // The right stick aims, and shoot sends the carried puck that way.
            this.PickUp(this.player[0]);
            // As with the left stick, the stick's y is flipped for the screen, so (0, −1) sends
            // the puck along +y.
            this.g.Press("right", "UpdateGame", new Vector2(0.0f, -1.0f));
            this.g.Press("shoot", "UpdateGame");
            Assert.Null(this.puck.Holder);
            Near(Vector2.UnitY, Vector2.Normalize(this.puck.Speed));
        }

        [Fact]
        public void TieAtFullTimeGoesTo60SecondsOfOvertimeWhoseFirstGoalEndsTheMatch()
        {
            this.g.StartMatch();
            // With 0.01 s left, one 1/60 s step ends full time: the horn sounds and the clock
            // stops at 0. A tie queues the overtime cue.
            this.g.Set("time", 0.01);
            Assert.Contains("horn", this.g.Played(() => this.g.Step("UpdateGame")));
            Assert.Equal(0.0, this.g.Get<double>("time"));
            Assert.Equal("cmt_overtime", this.comments.Last().Name);
            this.g.Step("Draw");
            // Once overtime begins, the clock reads 60 and the faceoff whistle plays.
            this.g.Until(() => this.g.Get<bool>("overtime"), "UpdateGame");
            Assert.Equal(60.0, this.g.Get<double>("time"));
            Assert.True(this.g.Get<Cue>("whistle").IsPlaying);

            // Clearing the whistle lets play run at once. The left goalie is moved off y = 600, so
            // the puck at x = 155 heading left scores for side 2.
            this.g.Set("whistle", null);
            this.puck.Position = new Vector2(155.0f, 600.0f);
            this.puck.Speed = new Vector2(-10.0f, 0.0f);
            this.goalie[0].Position = new Vector2(this.goalie[0].Position.X, 400.0f);
            Assert.Contains("horn", this.g.Played(() => this.g.Step("UpdateGame")));
            Assert.Equal(1, this.g.Get<int>("score2"));
            Assert.Equal("cmt_goal cmt_swewin cmt_0 cmt_1", string.Join(" ", this.comments.Select(c => c.Name)));
            // The overtime goal ends the match: steps run until the title intro returns, and that
            // leaves the commentary list empty.
            this.g.Until(() => this.g.Name("mode") == "MENUINTRO", "UpdateGame");
            Assert.Empty(this.comments);
        }

        [Fact]
        public void WinAtFullTimeEndsTheMatch()
        {
            this.g.StartMatch();
            this.g.Set("score1", 2);
            this.g.Set("score2", 1);
            this.g.Set("time", 0.01);
            // A 2–1 lead at full time queues the win cues without entering overtime; the match
            // then returns to the title intro.
            this.g.Step("UpdateGame");
            Assert.Equal("cmt_finwin cmt_2 cmt_1", string.Join(" ", this.comments.Select(c => c.Name)));
            this.comments.Clear();
            this.g.Until(() => this.g.Name("mode") == "MENUINTRO", "UpdateGame");
            Assert.False(this.g.Get<bool>("overtime"));
        }
    }
}

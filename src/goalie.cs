/*
 * Moves a goalkeeper up and down in front of its net, kept between the post coordinates, and
 * bounces the puck off its round body. Human control goes straight to Input. Computer predicts
 * where the puck will reach the goalie's X and feeds a capped step into the same Input. Puck
 * handles contact: a loose puck is deflected with its speed kept, a carried puck is knocked away,
 * and the holder is cleared either way. Saves queue commentary cues into the shared list.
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

namespace madstick2 {
    class Goalie {
        Texture2D texture;
        SoundBank sounds;
        List<Cue> comments;
        Vector2 position;
        public Vector2 Position { 
            get { return position; }
            set { position = value; }
        }
        public float Radius { get { return radius; } }
        float radius = 50;
        bool left; 

        public Goalie(ContentManager content, SoundBank sounds, List<Cue> comments, bool left) {
            if (left) {
                this.texture = content.Load<Texture2D>("goalie1");
            }
            else {
                this.texture = content.Load<Texture2D>("goalie2");
            }
            this.sounds = sounds;
            this.comments = comments;
            this.left = left;

            this.position = Vector2.Zero;
            // Only Y is set, to the rink's vertical centre; X stays 0 until it is assigned through
            // Position.
            this.position.Y = Game1.RinkSize.Y / 2;
        }
        public void Input(float y, float time) {
            // Posts.X and Posts.Y serve as the lower and upper Y limits, pulled in by half the
            // radius.
            float minY = Game1.Posts.X + this.radius / 2;
            float maxY = Game1.Posts.Y - this.radius / 2;

            // y is scaled by 60 * time, so a value of 1 moves about one unit per frame at 60 fps.
            this.position.Y += y * 60 * time;
            if (this.position.Y < minY) this.position.Y = minY;
            else if (this.position.Y > maxY) this.position.Y = maxY;
        }
        public void Puck(Puck puck) {
            Vector2 dif = puck.Position - position;
            if (dif.Length() < radius) {
                // Example: with radius 50 and the puck 40 away, push is 50 - 20 = 30, which moves
                // the puck to 70 from the centre along the contact line.
                float push = radius - dif.Length() * 0.5f;
                dif = Vector2.Normalize(dif);
                puck.Position += dif * push;
 
                if (puck.Holder == null) {
                    puck.Speed = dif * puck.Speed.Length();
                    sounds.PlayCue("pads");
                    // Two cues are added whenever fewer than three are queued, so the list can
                    // reach four entries.
                    if (comments.Count < 3) {
                        comments.Add(sounds.GetCue("cmt_gl" + (left ? 0 : 1)));
                        comments.Add(sounds.GetCue("cmt_save"));
                    }
                }
                else {
                    // The signs match when the puck is on the goalie's side away from rink centre.
                    // X is then mirrored and the puck placed level with the goalie, so it is
                    // cleared toward centre.
                    if (Math.Sign(position.X - Game1.RinkSize.X/2) == Math.Sign(dif.X)) {
                        dif.X = -dif.X;
                        puck.Position = new Vector2(position.X, puck.Position.Y);
                    }
                    puck.Speed = dif * 30;
                    sounds.PlayCue("shot");
                }
                puck.Holder = null;
            }
        }
        public void Computer(Puck puck, Game1.Difficulty difficulty, float time) {
            float posy = puck.Position.Y;
            if (puck.Speed.X > 0.1f) {
                // Extends the puck's straight path to the goalie's X, but only for motion toward
                // larger X; otherwise the goalie tracks the puck's current Y. Example: puck
                // (400,300), speed (10,5), goalie X 900 gives 500 / 10 * 5 + 300 = 550.
                posy = (position.X - puck.Position.X) / puck.Speed.X * puck.Speed.Y + puck.Position.Y;
            }
            if (puck.Holder != null && puck.Holder.Direction.X > 0.1f) {
                float aimY = (position.X - puck.Position.X) / puck.Holder.Direction.X * puck.Holder.Direction.Y + puck.Position.Y;
                aimY = Math.Max(aimY, Game1.Posts.X);
                aimY = Math.Min(aimY, Game1.Posts.Y);
                // When a carrier faces toward larger X, the carrier's aim line, clamped to the
                // posts, is averaged with the path estimate.
                posy = (posy + aimY) / 2;
            }
            posy -= position.Y;
            // This caps the per-call step before Input scales it. At EXPERT and 60 fps, 15 * 60 *
            // (1/60) = 15 units per frame.
            float maxStep = 15;
            if (difficulty == Game1.Difficulty.NOVICE) maxStep = 5;
            else if (difficulty == Game1.Difficulty.NORMAL) maxStep = 10;
            // Keeps the sign and caps the size at maxStep.
            if (Math.Abs(posy) > maxStep) posy = (posy / Math.Abs(posy)) * maxStep;
            
            Input(posy, time);
        }


        public void Draw(SpriteBatch sprites, Vector2 screenPos) {
            Rectangle pos = new Rectangle((int)(position.X - screenPos.X), (int)(position.Y - screenPos.Y), texture.Width, texture.Height);
            // The right-side goalie is rotated 180 degrees around its centre.
            float rotation = left ? 0 : (float)Math.PI;
            sprites.Draw(texture, pos, null, Color.White, rotation, new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), SpriteEffects.None, 0);
        }
    }
}

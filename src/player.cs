/*
 * Simulates one skater: movement with friction and a speed cap, facing, puck pickup, shooting and
 * passing, collisions with other skaters, goalies and the boards, and drawing with a name label.
 * Input is the only place where speed, facing and shots change. Computer is an AI that builds the
 * same stick and button values and passes them to Input. Possession is split: the puck's Holder
 * says who carries it, while the private puck field marks that this player is in pickup range, and
 * Puck sets or clears it on each call. Commentary cues go into a shared list, capped by its
 * current count.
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
    class Player {
        /// <summary>
        /// The numeric values are added to form indexes into names and commentary cue ids: 0-3 for
        /// the left team and 4-7 for the right.
        /// </summary>
        public enum Place { LEFTATTACK = 0, RIGHTATTACK = 1, LEFTDEFENCE = 2, RIGHTDEFENCE = 3 };

        Texture2D texture;
        SoundBank sounds;
        List<Cue> comments;
        Vector2 position;
        Vector2 speed;
        Vector2 direction;
        float radius = 30;
        bool left;
        Puck puck;
        string[] names = new string[] { "Pihlstrom", "Koivu", "Ruutu", "Selanne", "Johansson", "Jonsson", "Martensson", "Andersson" };
        Texture2D skate;
        float anim;
        Place place;
        public Vector2 Position { 
            get { return position; }
            set { position = value; }
        }
        public Vector2 Speed {
            get { return speed; }
            set { speed = value; }
        }
        public Vector2 Direction {
            get { return direction; }
            set { direction = value; }
        }
        public float Radius { get { return radius; } }
        public bool Left { get { return left; } }
        
        public Player(ContentManager content, SoundBank sounds, List<Cue> comments, bool left, Place place) {
            if (left) {
                this.texture = content.Load<Texture2D>("player1");
            }
            else {
                this.texture = content.Load<Texture2D>("player2");
            }
            skate = content.Load<Texture2D>("skate");

            this.sounds = sounds;
            this.comments = comments;
            this.left = left;
            this.place = place;
            position = Vector2.Zero;
            speed = Vector2.Zero;
            direction = Vector2.UnitX;
            puck = null;
        }
        public Vector2 Offset() {
            Vector2 offset = Vector2.Zero;
            // Attack places sit toward +X and defence places toward -X; negating the offset for
            // the right team mirrors both axes.
            if (place == Place.LEFTATTACK) offset = new Vector2(100, -100);
            else if (place == Place.RIGHTATTACK) offset = new Vector2(100, 100);
            else if (place == Place.LEFTDEFENCE) offset = new Vector2(-100, -100);
            else if (place == Place.RIGHTDEFENCE) offset = new Vector2(-100, 100);
            if (!left) offset = -offset;
            return offset;
        }
        public void Reset() {
            // Example for LEFTATTACK: offset (100,-100) * 1.5 = (150,-150), plus (RinkSize.X/2 -
            // 375, RinkSize.Y/2), places the player 225 to the left of rink centre and 150 toward
            // smaller Y.
            Vector2 pos = Offset() * 1.5f;
            pos.X += Game1.RinkSize.X / 2 + (left ? -250 : 250) * 1.5f;
            pos.Y += Game1.RinkSize.Y / 2;
            Position = pos;
        }
        public void Input(Vector2 move, Vector2 dir, bool shoot, bool pass, float time) {
            // anim wraps within 0 to 8, and its integer part picks one of eight skate frames in
            // Draw.
            anim += move.Length() * time * 4;
            if (anim > 8) anim -= 8;
            // Friction is raised to the power of time, so the decay over a given span is the same
            // however that span is split into frames.
            speed *= (float)Math.Pow(0.04606979898695208, time);

            // Facing follows the aim stick first, then the move stick; when both are zero the last
            // direction is kept.
            if (dir.Length() > 0) direction = Vector2.Normalize(dir);
            else if (move.Length() > 0) direction = Vector2.Normalize(move);
            // Skating against the facing direction gets half the thrust.
            if (Vector2.Dot(move, direction) < 0) move *= 0.5f;
            speed += move * 6 * time;
            if (speed.Length() > 10) speed = Vector2.Normalize(speed) * 10;
            // A shot needs both the pickup reference and being the puck's Holder. Because Holder
            // is cleared here, a pass requested in the same call is ignored.
            if (shoot && puck != null && puck.Holder == this) {
                puck.Holder = null;
                puck.Speed = direction * 30;
                sounds.PlayCue("shot");
                if (comments.Count < 2) comments.Add(sounds.GetCue("cmt_shoot"));
            }
            if (pass && puck != null && puck.Holder == this) {
                puck.Holder = null;
                puck.Speed = direction * 20;
                sounds.PlayCue("shot");
                if (comments.Count < 2) comments.Add(sounds.GetCue("cmt_pass"));
            }
            // Speed is added once per call and is not scaled by time.
            this.position += speed;
        }
        public bool Collide(Player other) {
            Vector2 dif = position - other.position;
            // Two skaters touch when their centres are closer than twice the radius (60). They are
            // then sent apart along the line between them, each moving at the sum of both speeds.
            // The hit volume comes from that resulting speed * 10.
            if (dif.Length() < this.radius * 2) {
                dif = Vector2.Normalize(dif);
                float total = this.speed.Length() + other.speed.Length();
                this.speed = dif * total;
                other.speed = -dif * total;
                Cue cue = sounds.GetCue("hit");
                cue.SetVariable("Volume", this.speed.Length() * 10);
                cue.Play();
                return true;
            }
            return false;
        }
        public bool Collide(Goalie goalie) {
            Vector2 dif = position - goalie.Position;
            if (dif.Length() < this.radius + goalie.Radius) {
                // Unlike skater contact, the overlap is removed at once and the speed is turned
                // along the contact line with its size kept; the goalie is not moved.
                float overlap = this.radius + goalie.Radius - dif.Length();
                dif = Vector2.Normalize(dif);
                this.position += dif * overlap;
                this.speed = dif * this.speed.Length();
                return true;
            }
            return false;
        }
        public bool Collide() {
            bool sound = false;
            Rectangle rink = Game1.IceRect;
            if (position.X < rink.Left) {
                // A position past an edge is mirrored back inside, and that velocity component is
                // reversed. Example: with Left 100 and X 90, X becomes 110.
                position.X = 2 * rink.Left - position.X;
                speed.X = -speed.X;
                sound = true;
            }
            else if (position.X > rink.Right) {
                position.X = 2 * rink.Right - position.X;
                speed.X = -speed.X;
                sound = true;
            }
            if (position.Y < rink.Top) {
                position.Y = 2 * rink.Top - position.Y;
                speed.Y = -speed.Y;
                sound = true;
            }
            else if (position.Y > rink.Bottom) {
                position.Y = 2 * rink.Bottom- position.Y;
                speed.Y = -speed.Y;
                sound = true;
            }
            if (sound) {
                Cue cue = sounds.GetCue("board");
                cue.SetVariable("Volume", speed.Length() * 10);
                cue.Play();
            }
            return sound;
        }
        public void Puck(Puck puck) {
            // The stick point is 75 ahead and 30 to one side in the player's own frame; it is
            // rotated by facing and moved to the player's position.
            Vector2 pick = new Vector2(75, -30);
            float ang = (float)Math.Atan2(direction.Y, direction.X);
            Matrix mat = Matrix.CreateRotationZ(ang);
            pick = Vector2.Transform(pick, mat);
            pick += position;
            // The carrier pulls the puck to the stick point first, so the range test below always
            // passes for it.
            if (puck.Holder == this) puck.Position = pick;
            
            if ((puck.Position - pick).Length() < 32) {
                // Any player within 32 of the puck who has no pickup reference takes Holder, even
                // from another carrier. The cue id is side * 4 + place.
                if (this.puck == null) {
                    puck.Holder = this;
                    this.puck = puck;
                    if (comments.Count < 2) {
                        int id = (left ? 0 : 4) + (int)place;
                        comments.Add(sounds.GetCue("cmt_pl" + id));
                    }
                }
            }
            else if (this.puck != null) {
                // Leaving range drops only the local reference; Holder is left for whoever sets it
                // next.
                this.puck = null;
            }
        }
        public void Computer(Puck puck, Goalie goalie, Player[] player, Game1.Difficulty difficulty, float time) {
            bool shoot = false;
            Vector2 move;
            int minY = (int)Game1.Posts.X;
            int maxY = (int)Game1.Posts.Y;
            // Lower difficulties widen the random shot target past the posts (by 200 or 400 on
            // each side) and lower the top stick value.
            float maxSpeed = 5;
            if (difficulty == Game1.Difficulty.NOVICE) {
                minY -= 400;
                maxY += 400;
                maxSpeed = 3;
            }
            else if (difficulty == Game1.Difficulty.NORMAL) {
                minY -= 200;
                maxY += 200;
                maxSpeed = 4;
            }
            if (puck.Holder != this) {
                move = puck.Position - this.position;
            }
            else {
                move = goalie.Position - this.position;
                Random rnd = new Random();
                // The shot chance per call is 0.5 * time * RinkSize.X / distance to the goalie, so
                // it grows as the carrier closes in; the 0.01 floor keeps the divisor above zero.
                // At a distance equal to the rink width and time 1/60, that is about 0.0083 per
                // call.
                shoot = rnd.Next(1000000) < 500000 * time * Game1.RinkSize.X / Math.Max(move.Length(), 0.01f);
                if (shoot) {
                    // A shot aims at the goalie's X and a random Y from minY up to, but not
                    // including, maxY.
                    move = new Vector2(goalie.Position.X, rnd.Next(minY, maxY)) - this.position;
                }
            }
            if (move.Length() > maxSpeed) move = Vector2.Normalize(move) * maxSpeed;

            // skateMove drives skating and move drives facing, so a player who yields the puck to a
            // closer teammate still faces the puck or target.
            Vector2 skateMove = move;
            for (int i = 0; i < player.Length; i++) {
                if (player[i] != this && player[i].Left == Left && Vector2.Distance(player[i].Position, puck.Position) < Vector2.Distance(Position, puck.Position)) {
                    // When any teammate is closer to the puck, this player skates toward a support
                    // spot three times its formation offset away from the puck.
                    skateMove = puck.Position + this.Offset() * 3 - this.Position;
                    if (skateMove.Length() > maxSpeed) skateMove = Vector2.Normalize(skateMove) * maxSpeed;
                }
            }
            Input(skateMove, move, shoot, false, time);
        }
        public void Draw(SpriteBatch sprites, Font font, Vector2 screenPos) {
            float rotation = (float)Math.Atan2(direction.Y, direction.X);        

            // The skate sheet is a vertical strip of square frames, each skate.Width tall. The
            // body is drawn over it at the same centre and rotation.
            Rectangle skatePos = new Rectangle((int)(position.X - screenPos.X), (int)(position.Y - screenPos.Y), skate.Width, skate.Width);
            sprites.Draw(skate, skatePos, new Rectangle(0, (int)anim * skate.Width, skate.Width, skate.Width), Color.White, rotation, new Vector2(skate.Width/2, skate.Width/2), SpriteEffects.None, 0);
            Rectangle pos = new Rectangle((int)(position.X - screenPos.X), (int)(position.Y - screenPos.Y), texture.Width, texture.Height);
            sprites.Draw(texture, pos, null, Color.White, rotation, new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), SpriteEffects.None, 0);

            // Acos of the dot product with +Y gives an unsigned angle, which is negated when
            // facing larger X, so the label turns with the player.
            float textRot = (float)Math.Acos(Vector2.Dot(this.Direction, new Vector2(0,1)));
            if (this.Direction.X > 0) textRot = -textRot;
            // The label sits 40 units behind the player and is kept inside RinkRect with margins
            // of 20 horizontally and 10 vertically.
            Vector2 textPos = this.Position - this.Direction * 40 - screenPos;
            int xf = 20, yf = 10;
            if (textPos.X > Game1.RinkRect.Right - xf) textPos.X = Game1.RinkRect.Right - xf;
            if (textPos.X < Game1.RinkRect.Left + xf) textPos.X = Game1.RinkRect.Left + xf;
            if (textPos.Y > Game1.RinkRect.Bottom - yf) textPos.Y = Game1.RinkRect.Bottom - yf;
            if (textPos.Y < Game1.RinkRect.Top + yf) textPos.Y = Game1.RinkRect.Top + yf;
        
            int id = (left ? 0 : 4) + (int)place;
            // Index 0 (left team, LEFTATTACK) is drawn in blue; other left players are white and
            // right players yellow.
            if (id == 0) font.DrawDir(textPos, names[id], 0.25f, textRot, Color.Blue, sprites);
            else font.DrawDir(textPos, names[id], 0.25f, textRot, left ? Color.White : Color.Yellow, sprites);
        }
    }
}

/*
 * Models a puck that slows over time, bounces off four round posts and the edges of the ice
 * rectangle, and draws itself. Update applies time-scaled friction and moves the puck by its
 * speed, and Collide then corrects any position that has gone past the rink limits read from
 * Game1. While a Player holds the puck, Collide pushes that player back instead of bouncing the
 * puck. Collide's result reports whether the puck crossed either end line between the posts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace madstick2
{
    class Puck
    {
        Texture2D texture;
        SoundBank sounds;

        public Vector2 Position { get { return position; } set { position = value; } }
        Vector2 speed;
        Vector2 position;

        public Vector2 Speed { get { return speed; } set { speed = value; } }
        /// <summary>
        /// Null means the puck is loose; only a loose puck bounces off the edges or can return a
        /// crossing code from Collide.
        /// </summary>
        Player holder;

        public Player Holder { get { return holder; } set { holder = value; } }

        public Puck(ContentManager content, SoundBank sounds)
        {
            this.texture = content.Load<Texture2D>("puck");
            this.sounds = sounds;
            this.speed = Vector2.Zero;
            this.position = Vector2.Zero;
            this.holder = null;
        }

        public void Update(float time)
        {
            // The decay factor is raised to the elapsed time, so friction depends on time rather
            // than frame count: time 0 leaves speed unchanged, and time 2 applies the factor twice
            // over.
            this.speed *= (float)Math.Pow(0.5471566423907614, time);
            this.position += this.speed;
        }

        #region Collision
        public int Collide()
        {
            Rectangle ice = Game1.IceRect;

            // Posts packs two Y coordinates into one vector: X is the top post's Y and Y is the
            // bottom post's Y, shared by both ends.
            float postsTop = Game1.Posts.X;
            float postsBottom = Game1.Posts.Y;

            Vector2[] posts = new Vector2[] {
                new Vector2(Game1.IceRect.Left, postsTop),
                new Vector2(Game1.IceRect.Left, postsBottom),
                new Vector2(Game1.IceRect.Right, postsTop),
                new Vector2(Game1.IceRect.Right, postsBottom)
            };

            foreach (Vector2 post in posts)
            {
                // Posts act as circles of radius 20. Only a puck moving towards the post bounces,
                // so one still inside it on the next frame is not turned back.
                if ((position - post).Length() < 20 && Vector2.Dot(position - post, speed) < 0)
                {
                    Vector2 normal = Vector2.Normalize(position - post);
                    // Reflects speed about the contact normal; with normal (1,0) and speed (-3,1),
                    // the dot is -3, so speed becomes (3,1).
                    speed -= 2 * normal * Vector2.Dot(normal, speed);

                    if (holder == null)
                    {
                        sounds.PlayCue("post");
                    }
                }
            }
            if (position.X < ice.Left)
            {
                if (holder != null)
                {
                    // A held puck is clamped to the edge and the holder is shifted by the same
                    // overshoot, so the two stay together.
                    holder.Position += new Vector2(ice.Left - position.X, 0);
                    position.X = ice.Left;
                }
                else
                {
                    // Between the posts the puck stops and returns 2 at once, which skips the top
                    // and bottom checks for this call.
                    if (position.Y < postsBottom && position.Y > postsTop)
                    {
                        speed = Vector2.Zero;
                        return 2;
                    }
                    // Mirrors the overshoot back inside: with Left 0 and X -5, X becomes 5.
                    position.X = 2 * ice.Left - position.X;
                    speed.X = -speed.X;

                    Cue sound = sounds.GetCue("border");
                    // Louder hits come from faster pucks; the volume is three times the speed
                    // after the bounce.
                    sound.SetVariable("Volume", speed.Length() * 3);
                    sound.Play();
                }
            }
            else if (position.X > ice.Right)
            {
                 if (holder != null)
                {
                    holder.Position += new Vector2(ice.Right - position.X, 0);
                    position.X = ice.Right;
                }
                else
                {
                    if (position.Y < postsBottom && position.Y > postsTop)
                    {
                        speed = Vector2.Zero;
                        // Same as the left edge, but a crossing on the right returns 1.
                        return 1;
                    }
                    position.X = 2 * ice.Right - position.X;
                    speed.X = -speed.X;

                    Cue sound = sounds.GetCue("border");
                    sound.SetVariable("Volume", speed.Length() * 3);
                    sound.Play();
                }
            }
            if (position.Y < ice.Top)
            {
                if (holder != null)
                {
                    holder.Position += new Vector2(0, ice.Top - position.Y);
                    position.Y = ice.Top;
                }
                else
                {
                    position.Y = 2 * ice.Top - position.Y;
                    speed.Y = -speed.Y;

                    Cue sound = sounds.GetCue("border");
                    sound.SetVariable("Volume", speed.Length() * 3);
                    sound.Play();
                }
            }
            else if (position.Y > ice.Bottom)
            {
                if (holder != null)
                {
                    holder.Position += new Vector2(0, ice.Bottom - position.Y);
                    position.Y = ice.Bottom;
                }
                else
                {
                    position.Y = 2 * ice.Bottom - position.Y;
                    speed.Y = -speed.Y;

                    Cue sound = sounds.GetCue("border");
                    sound.SetVariable("Volume", speed.Length() * 3);
                    sound.Play();
                }
            }
            return 0;
        }
        #endregion

        public void Draw(SpriteBatch sprites, Vector2 screenPos)
        {
            Rectangle rect = new Rectangle(
                (int)(position.X - screenPos.X),
                (int)(position.Y - screenPos.Y),
                texture.Width,
                texture.Height);
            // The origin is the texture centre, so position marks the puck's centre, and screenPos
            // is subtracted as a view offset.
            sprites.Draw(texture, rect, null, Color.White, 0, new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), SpriteEffects.None, 0);
        }
    }
}

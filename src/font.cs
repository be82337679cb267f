/*
 * Draws text from a single bitmap atlas loaded as "font", looking up each character in a fixed
 * glyph list and cutting its cell out of the texture. The placement helpers (left, centred,
 * rotated) only work out a top-left origin and then call the full DrawText overload. That overload
 * walks the string, draws each glyph and moves the pen along the rotation direction. MeasureText
 * uses the same per-glyph advance, so centred text lines up with what is drawn. Characters outside
 * the list throw an exception, while spaces advance without drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace madstick2 {
    public class Font {
        Texture2D texture;
        /// <summary>
        /// A character's index in this string selects its entries in glyphOffset and glyphWidth, so
        /// all three must keep the same length and order.
        /// </summary>
        string glyphs = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz:!";
        /// <summary>
        /// Each entry packs a texture position as y * 1024 + x, which DrawText splits back apart
        /// with % and /.
        /// </summary>
        int[] glyphOffset = new int[] { 0, 94, 170, 264, 358, 458, 552, 646, 740, 834, 928, 153600, 153694, 153788, 153882, 153976, 154070, 154164, 154258, 154319, 154413, 154506, 307200, 307294, 307388, 307482, 307576, 307670, 307764, 307858, 307952, 308046, 460800, 460895, 460989, 461081, 461175, 461269, 461363, 461457, 461551, 461645, 461724, 614400, 614494, 614555, 614619, 614713, 614774, 614889, 614983, 615077, 615171, 615265, 768000, 768094, 768165, 768259, 768350, 768465, 768561, 768655, 768749, 768810 };
        int[] glyphWidth = new int[] { 94, 76, 94, 94, 100, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 61, 94, 93, 94, 94, 94, 94, 94, 94, 94, 94, 94, 94, 91, 95, 94, 92, 94, 94, 94, 94, 94, 94, 79, 94, 94, 61, 64, 94, 61, 115, 94, 94, 94, 94, 88, 94, 71, 94, 91, 115, 96, 94, 94, 61, 61 };
        int glyphHeight = 138;
        public Font(ContentManager content) {
            texture = content.Load<Texture2D>("font");
        }
        public void DrawLeft(Vector2 position, string text, float scale, SpriteBatch batch) {
            // Only half the height is subtracted, so position marks the left edge of the text at
            // its vertical middle.
            Vector2 size = new Vector2(0, glyphHeight * scale);
            DrawText(position - size * 0.5f, text, scale, batch);
        }
        public void DrawLeft(Vector2 position, string text, float scale, Color color, SpriteBatch batch) {
            Vector2 size = new Vector2(0, glyphHeight * scale);
            DrawText(position - size * 0.5f, text, scale, color, batch); 
        }
        public void DrawCentered(Vector2 position, string text, float scale, SpriteBatch batch) {
            Vector2 size = MeasureText(text, scale);
            DrawText(position - size * 0.5f, text, scale, batch);
        }
        public void DrawCentered(Vector2 position, string text, float scale, Color color, SpriteBatch batch) {
            Vector2 size = MeasureText(text, scale);
            DrawText(position - size * 0.5f, text, scale, color, batch); 
        }
        public void DrawDir(Vector2 position, string text, float scale, float dir, Color color, SpriteBatch batch) {
            // The half-size offset is rotated by dir, so the rotated text stays centred on
            // position.
            Vector2 center = MeasureText(text, scale) * 0.5f;
            DrawText(position - Vector2.Transform(center, Matrix.CreateRotationZ(dir)), text, scale, color, batch, dir);
        }
        public void DrawText(Vector2 position, string text, SpriteBatch batch) {
            DrawText(position, text, 0.25f, batch);
        }
        public void DrawText(Vector2 position, string text, float scale, SpriteBatch batch) {
            DrawText(position, text, scale, Color.White, batch);
        }
        public void DrawText(Vector2 position, string text, float scale, Color color, SpriteBatch batch) {
            DrawText(position, text, scale, color, batch, 0);
        }
        public void DrawText(Vector2 position, string text, float scale, Color color, SpriteBatch batch, float dir) {
            int id = 0;
            foreach (char ch in text.ToCharArray()) {
                if (ch != ' ') {
                    id = glyphs.IndexOf(ch);
                    if (id == -1) throw new Exception("Character " + ch + " is unavailable.");
                    // Each glyph cell is trimmed by 20 pixels on the left and made 20 narrower.
                    // For '0' (offset 0, width 94) the source rectangle is x 20, y 0, 74 wide.
                    int xCoord = glyphOffset[id] + 20;
                    int width = glyphWidth[id] - 20;
                    Rectangle rectangle = new Rectangle(xCoord % 1024, xCoord / 1024, width, glyphHeight);
                    batch.Draw(texture, position, rectangle, color, dir, Vector2.Zero, scale, SpriteEffects.None, 0);
                    // The advance is the trimmed width minus another 20, so glyphWidth - 40 in
                    // total, which matches MeasureText. At scale 0.25, '0' moves the pen (94 - 40)
                    // * 0.25 = 13.5 along the rotated baseline.
                    position += Vector2.Transform(new Vector2((width - 20) * scale, 0), Matrix.CreateRotationZ(dir));
                }
                else {
                    // A space draws nothing and advances a fixed 40 * scale.
                    position += Vector2.Transform(new Vector2(40 * scale, 0), Matrix.CreateRotationZ(dir));
                }
            }
        }
        public Vector2 MeasureText(string text, float scale) {
            int id = 0;
            // Height is always one glyph row, even for an empty string, which gives width 0.
            // Example: "10" at scale 0.25 is 9 + 13.5 = 22.5 wide and 34.5 tall.
            Vector2 size = new Vector2(0, glyphHeight * scale);
            foreach (char ch in text.ToCharArray()) {
                if (ch != ' ') {
                    id = glyphs.IndexOf(ch);
                    if (id == -1) throw new Exception("Character " + ch + " is unavailable.");
                    int width = glyphWidth[id];
                    size.X += (width - 40) * scale;
                }
                else {
                    size.X += 40 * scale;
                }
            }
            return size;
        }
    }
}

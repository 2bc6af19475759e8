/*
 * Draws text using a bitmap font. Callers queue strings at character-grid positions, and Draw
 * renders the queue and then empties it, so text must be queued again every frame. Each printable
 * ASCII character maps to a 16x33 cell in Texture, which holds 16 cells per row starting from code
 * 32. Texture must be set before Draw is called.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace KeyConfig
{
    static class StringManager
    {
        public static Texture2D Texture;
        //描画したい文字列のキューに積む
        public static void SetDrawQueue(int col,int row,string text)
        {
            DrawQueue.Enqueue(new StringQueue(col, row, text));
        }
        //まとめて描画
        public static void Draw(SpriteBatch spriteBatch)
        {
            foreach (StringQueue queue in DrawQueue)
            {
                DrawString(queue, spriteBatch);
            }
            // Clearing the queue here stops text from piling up across frames.
            DrawQueue.Clear();
        }
        private static void DrawString(StringQueue queue,SpriteBatch spriteBatch)
        {
            for (int i = 0; i < queue.Text.Length; i++)
            {
                //asciiコードから画像の位置を検索
                int p = queue.Text[i] - 32;
                // Valid codes are 32 to 127. Other characters draw nothing but still take up a
                // column.
                if (p < 0 || p > 95) continue;
                // For 'A' (65), p is 33, so the source cell is at (16, 66). The destination is the
                // grid cell times the cell size, e.g. column 4, row 7 lands at (64, 231).
                spriteBatch.Draw(
                    Texture,
                    new Vector2((queue.Col + i) * 16, queue.Row * 33),
                    new Rectangle((p % 16) * 16, (p / 16) * 33, 16, 33),
                    Color.White);
            }
        }
        static Queue<StringQueue> DrawQueue = new Queue<StringQueue>();
    }
    /// <summary>
    /// One queued string, positioned in character cells rather than pixels.
    /// </summary>
    struct StringQueue
    {
        public StringQueue(int col,int row,string text)
        {
            Col = col;
            Row = row;
            Text = text;
        }
        public int Col;
        public int Row;
        public string Text;
    }
}

/*
 * Loads sprite-sheet animation scripts and turns elapsed game frames into the sheet cell to draw.
 * AnimeLibrary.Initialize parses every script into one AnimeContainer per file, which holds the
 * cell size, grid size and named Anime sequences. Each Anime keeps an ordered list of (cell
 * number, duration in milliseconds) frames. It either repeats them (Loop) or plays them forward
 * and then back (Swing). Callers keep their own elapsed-frame count and loop limit and ask
 * CalcFrameNum which cell to show, or AnimeEnd whether playback is over. AnimeLibrary.Initialize
 * must run before any ContainerList lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    /// <summary>
    /// No is the sheet cell index; Time is how long that cell stays on screen, in milliseconds,
    /// since CalcFrameNum measures elapsed time as 1000 * frames / FPS.
    /// </summary>
    struct Frame
    {
        int m_No;
        int m_Time;

        public int No { get { return m_No; } }
        public int Time { get { return m_Time; } }

        public Frame(int in_no, int in_time)
        {
            m_No = in_no;
            m_Time = in_time;
        }
    }

    class Anime
    {
        LinkedList<Frame> FrameList;
        int m_LoopTime;
        AnimeType Type;

        public int LoopTime { get { return m_LoopTime; } }
        /// <summary>
        /// The cell a finished animation should rest on: a Loop ends on its last entry, while a
        /// Swing comes back to its first.
        /// </summary>
        public int LastFrame { get { if (Type == AnimeType.Loop) { return FrameList.Last.Value.No; } else { return FrameList.First.Value.No; } } }

        /// <summary>
        /// The list alternates cell number and duration, so it needs an even count of at least two;
        /// pairs are read until the duration node is the list's last node. The values are copied
        /// into FrameList, so the caller may clear or reuse the list afterwards.
        /// </summary>
        public Anime(LinkedList<int> in_IntList, AnimeType in_type)
        {
            FrameList = new LinkedList<Frame>();
            m_LoopTime = 0;
            Type = in_type;
            LinkedListNode<int> cur = in_IntList.First;
            LinkedListNode<int> nxt = cur.Next;
            while (true)
            {
                FrameList.AddLast(new Frame(cur.Value, nxt.Value));
                m_LoopTime += nxt.Value;
                if (nxt == in_IntList.Last) { break; }
                cur = nxt.Next;
                nxt = cur.Next;
            }
            if (Type == AnimeType.Swing)
            {
                // A swing plays each entry forward and back, but the turning points are shown only
                // once per cycle. With (0,100),(1,50),(2,200): the sum is 350, and the loop time
                // is 700 - 100 - 200 = 400.
                m_LoopTime = m_LoopTime * 2 - in_IntList.First.Next.Value - in_IntList.Last.Value; // 最后一帧和第一帧各显示一遍
            }
        }

        /// <summary>
        /// Returns the cell to show after in_elapsed_frame game frames, or -1 once in_loopnum full
        /// cycles have passed; an in_loopnum of zero or below never ends. Loop example: frames
        /// (0,100),(1,50) at 60 FPS and 12 elapsed frames give 200 ms. That is n = 200 / 150 = 1,
        /// leaving 50 ms, which falls inside cell 0.
        /// </summary>
        public int CalcFrameNum(int in_elapsed_frame, int in_loopnum)
        {
            int n;
            float timepassed = 1000.0f * in_elapsed_frame / Constants.ConstDict["FPS"];
            if (Type == AnimeType.Loop)
            {
                n = (int)(timepassed / LoopTime);
            }
            else
            {
                // The opening first frame is outside the repeating swing cycle, so it is taken off
                // before counting cycles. With the 400 ms example, 450 ms gives n = 0 and shows
                // cell 0 on the way back, while 500 ms gives n = 1, leaves 100 ms and shows cell
                // 1.
                n = (int)((timepassed - FrameList.First.Value.Time) / LoopTime);
            }
            if (in_loopnum > 0 && n >= in_loopnum) { return -1; }
            // Only whole cycles are removed here; the frame walks below then consume the remainder
            // entry by entry until one entry's duration exceeds what is left.
            timepassed -= LoopTime * n;
            LinkedListNode<Frame> node;
            if (Type == AnimeType.Loop)
            {
                node = FrameList.First;
                while (true)
                {
                    if (node.Value.Time > timepassed) { return node.Value.No; }
                    timepassed -= node.Value.Time;
                    node = node.Next;
                }
            }
            else
            {
                node = FrameList.First;
                while (node != FrameList.Last)
                {
                    if (node.Value.Time > timepassed) { return node.Value.No; }
                    timepassed -= node.Value.Time;
                    node = node.Next;
                }
                node = FrameList.Last;
                // The walk back ends on the first frame, shown again before the next cycle.
                while (node != null)
                {
                    if (node.Value.Time > timepassed) { return node.Value.No; }
                    timepassed -= node.Value.Time;
                    node = node.Previous;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decides the end from the plain sum of frame durations, converted to game frames and
        /// rounded down. A loop count of -1 never ends, and 0 ends at once. Example: 150 ms at 60
        /// FPS is 9 frames, so a loop count of 2 ends at 18 elapsed frames.
        /// </summary>
        public bool AnimeEnd(int in_elapsed_frame, int in_loopnum)
        {
            if (in_loopnum == -1) { return false; }
            int animetime = 0;
            // Sums every frame, the loop's length.
            for (LinkedListNode<Frame> node = FrameList.First; node != null; node = node.Next)
            {
                animetime += node.Value.Time;
            }
            int animetimeframe = (int)(animetime / 1000f * Constants.ConstDict["FPS"]);
            if (in_elapsed_frame >= animetimeframe * in_loopnum) { return true; }
            return false;
        }
    }

    /// <summary>
    /// Width and Height are the size of one sheet cell in pixels. RowNum is -1 when the script
    /// header gives only a column count.
    /// </summary>
    class AnimeContainer
    {
        int m_Width;
        int m_Height;
        int m_ColNum;
        int m_RowNum;
        public Dictionary<string, Anime> AnimeList;

        public int Width { get { return m_Width; } }
        public int Height { get { return m_Height; } }
        public int ColNum { get { return m_ColNum; } }
        public int RowNum { get { return m_RowNum; } }

        /// <summary>
        /// The arguments come in the order width, height, rows, columns.
        /// </summary>
        public AnimeContainer(int in_width, int in_height, int rownum, int in_colnum)
        {
            AnimeList = new Dictionary<string, Anime>();
            m_Width = in_width;
            m_Height = in_height;
            m_ColNum = in_colnum;
            m_RowNum = rownum;
        }

        /// <summary>
        /// Names must be unique within a container, because Dictionary.Add throws on a duplicate
        /// key.
        /// </summary>
        public void DefineAnime(string in_name, LinkedList<int> in_IntList, AnimeType in_type)
        {
            AnimeList.Add(in_name, new Anime(in_IntList, in_type));
        }
    }

    /// <summary>
    /// Global registry of animation containers, keyed by script file name.
    /// </summary>
    static class AnimeLibrary
    {
        public static Dictionary<string, AnimeContainer> ContainerList;

        public static void Initialize()
        {
            ContainerList = new Dictionary<string, AnimeContainer>();
            // Every .txt file in script/anime/ becomes one container. Its key is the file name up
            // to the first dot, so "tree.a.txt" and "tree.txt" would both map to "tree" and the
            // second Add would throw.
            foreach (string path in Directory.GetFiles("script/anime/", "*.txt"))
            {
                string[] ss = path.Split('/');
                ReadAnimeScript(path, ss[ss.Length - 1].Split('.')[0]);
            }
        }
        /// <summary>
        /// Format, space-separated: a header line "width height columns" or "width height rows
        /// columns", then blocks. Each block is a line "NAME loop" (any other second word means
        /// Swing) followed by "cell duration" lines. A blank or one-character line ends the block.
        /// </summary>
        private static void ReadAnimeScript(string path, string key)
        {

            // path 为动画数据所在txt路径
            // key  为动画集名
            LinkedList<int> IntList = new LinkedList<int>();
            int width, height, rownum, colnum;
            string animeName;
            AnimeType type;

            char[] SplitChar = { ' ' };
            StreamReader sr = new StreamReader(path);
            string line = sr.ReadLine();
            string[] strs = line.Split(SplitChar);
            if (strs.Count() == 3)
            {
                width = int.Parse(strs[0]);
                height = int.Parse(strs[1]);
                rownum = -1;
                colnum = int.Parse(strs[2]);
            }
            else
            {
                width = int.Parse(strs[0]);
                height = int.Parse(strs[1]);
                rownum = int.Parse(strs[2]);
                colnum = int.Parse(strs[3]);
            }
            ContainerList.Add(key, new AnimeContainer(width, height, rownum, colnum));
            // When the line just read is the file's last line, it is dropped without being treated
            // as an animation name.
            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                if (sr.EndOfStream)
                {
                    break;
                }
                strs = line.Split(SplitChar);
                animeName = strs[0];
                if (strs[1] == "loop")
                {
                    type = AnimeType.Loop;
                }
                else
                {
                    type = AnimeType.Swing;
                }
                // The block also ends at end of file, so the final block needs no closing blank
                // line.
                do
                {
                    line = sr.ReadLine();
                    if (line.Length <= 1) break;
                    strs = line.Split(SplitChar);
                    IntList.AddLast(int.Parse(strs[0]));
                    IntList.AddLast(int.Parse(strs[1]));
                } while (!sr.EndOfStream);
                ContainerList[key].DefineAnime(animeName, IntList, type);
                // The shared list is emptied so the next block starts fresh; the Anime already
                // holds its own copy of the frames.
                IntList.Clear();
            }
            sr.Close();
        }
    }
}

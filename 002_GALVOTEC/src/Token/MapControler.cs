/*
 * Draws an overview map together with the collected parts and keys, and the start key toggles it
 * on and off. Initialaize must run before Draw: it loads the area grid MapData from script/map.csv
 * and the gate list InOutData from script/map.txt. Draw dims the screen, paints each visited cell,
 * and draws border segments on a half-cell grid. It chooses the border image variants from the
 * gate list. Both visited areas and collected items come from Flags.FlagDict, keyed by area name
 * or item name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using GALVOTEC.Input;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    static class MapControler
    {
        /// <summary>
        /// Only CheckMapModeInput flips this; Draw returns at once while it is off.
        /// </summary>
        private static bool mIsMapMode = false;
        public static bool IsMapMode
        {
            get { return mIsMapMode; }
            private set { mIsMapMode = value; }
        }

        //マップ配列
        private static string[,] MapData;

        //そのマップが繋がっているマップの相対座標配列
        private static Dictionary<string, List<int[]>> InOutData;

        public static void CheckMapModeInput()
        {
            // Toggles only when the start key's state is exactly 1; any other value leaves the
            // mode as it is.
            if (KeyManager.KeyState[KeyName.keyStart] == 1)
            {
                IsMapMode = !(IsMapMode);
                SoundManager.PlaySE("gimmick_pause");
            }
        }

        public static void Draw(SpriteBatch in_batch)
        {
            if (!IsMapMode) { return; }

            //裏側黒背景と透ける角度のめんどさにおける最終手段
            Texture2D blackScreen;
            Vector2 globalPos;
            Rectangle rect = new Rectangle();
            //statックなのでリセットが必要な箇所を厳選する
            Color color = Color.White;
            float rad = 0.0f;
            float scale = 1.0f;
            float depth;
            Vector2 zero = new Vector2(0, 0);
            SpriteEffects spEff = SpriteEffects.None;

            blackScreen = ImgManager.Texture[ImgName.fade];
            depth = 0.05f;
            // Covers the screen with tiles of the fade texture at alpha 210, as the dark backdrop
            // at depth 0.05; the map layers use 0.04 and 0.03.
            color.A = 210;
            // The tile counts are the screen size divided by the texture size.
            for (int i = 0; i < Constants.ConstDict["SCREEN_HEIGHT"] / blackScreen.Height; i++)
            {
                for (int j = 0; j < Constants.ConstDict["SCREEN_WIDTH"] / blackScreen.Width; j++)
                {
                    globalPos = new Vector2(blackScreen.Width * j, blackScreen.Height * i);
                    in_batch.Draw(blackScreen, globalPos, null, color, rad, zero, scale, spEff, depth);
                }
            }

            //地図描画
            blackScreen = ImgManager.Texture[ImgName.map];
            // Floor cells are 24x9 pixels laid out from (184,40), so the cell at row i, column j
            // starts at (184+24j, 40+9i).
            globalPos = new Vector2(184.0f, 40.0f);
            color = Color.White;
            depth = 0.04f;
            scale = 1.0f;
            //フロア
            for (int i = 0; i < MapData.GetLength(0); i++)
            {
                for (int j = 0; j < MapData.GetLength(1); j++)
                {
                    // Only cells whose area flag is true are drawn, so unvisited areas stay blank.
                    if (CheckArrivedFlag(i, j))
                    {
                        rect = CalcFloorRect(i, j);
                        in_batch.Draw(blackScreen, globalPos, rect, color, rad, zero, scale, spEff, depth);
                    }
                    globalPos.X += 24.0f;
                }
                globalPos.X = 184.0f;
                globalPos.Y += 9.0f;
            }
            //ボーダー
            globalPos = new Vector2(183.0f, 39.0f);
            depth = 0.03f;
            for (int i = 0; i < MapData.GetLength(0) + 1; i++)
            {
                for (int j = 0; j < MapData.GetLength(1) * 2 + 1; j++)
                {
                    // One grid point can draw both a vertical and a horizontal segment; the check
                    // function decides which of them apply.
                    if (CheckBorderDrawFlag(true, i, j))
                    {
                        rect = CalcBorderRect(true, i, j);
                        in_batch.Draw(blackScreen, globalPos, rect, color, rad, zero, scale, spEff, depth);
                    }
                    if (CheckBorderDrawFlag(false, i, j))
                    {
                        rect = CalcBorderRect(false, i, j);
                        in_batch.Draw(blackScreen, globalPos, rect, color, rad, zero, scale, spEff, depth);
                    }
                    globalPos.X += 12.0f;
                }
                globalPos.X = 183.0f;
                globalPos.Y += 9.0f;
            }

            //所持イメージ
            Texture2D texture;
            //表裏対処なので、下半分に置く
            globalPos = new Vector2(80.0f, 430.0f);
            depth = 0.03f;
            //右手は常時存在
            texture = ImgManager.Texture[ImgName.menu_righthand];
            in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            //左手はフラグと尻尾を見る
            if (Flags.FlagDict["LEFTHAND"] || TokenManager.Player.IsWaitingForReturnOfRocketPunch)
            {
                texture = ImgManager.Texture[ImgName.menu_lefthand];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }
            //他はフラグ
            if (Flags.FlagDict["RIGHTFOOT"])
            {
                texture = ImgManager.Texture[ImgName.menu_rightfoot];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }
            if (Flags.FlagDict["LEFTFOOT"])
            {
                texture = ImgManager.Texture[ImgName.menu_leftfoot];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }
            if (Flags.FlagDict["BODY"])
            {
                texture = ImgManager.Texture[ImgName.menu_body];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }
            // The rocket image moves to (250,450) and the water image to (330,450), to the right
            // of the body group.
            globalPos += new Vector2(170, 20);
            if (Flags.FlagDict["ROCKETPUNCH"])
            {
                texture = ImgManager.Texture[ImgName.menu_rocket];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }
            globalPos += new Vector2(80, 0);
            if (Flags.FlagDict["DIVERSUITS"])
            {
                texture = ImgManager.Texture[ImgName.menu_water];
                in_batch.Draw(texture, globalPos, null, color, rad, zero, scale, spEff, depth);
            }

            //鍵描画
            texture = ImgManager.Texture[ImgName.item_key];
            globalPos = new Vector2(400.0f, 370.0f);
            int aCount = 0;
            int bCount = 0;
            int cCount = 0;
            int dCount = 0;
            // Counts the true flags for each key prefix; Key.Get sets these flags when a key is
            // picked up.
            foreach (KeyValuePair<string, bool> kvp in Flags.FlagDict)
            {
                if (kvp.Key.StartsWith("KEYA") && kvp.Value) { aCount++; }
                if (kvp.Key.StartsWith("KEYB") && kvp.Value) { bCount++; }
                if (kvp.Key.StartsWith("KEYC") && kvp.Value) { cCount++; }
                if (kvp.Key.StartsWith("KEYD") && kvp.Value) { dCount++; }
            }
            
            // Keys are drawn one row per prefix, 60 pixels apart across and 50 rows down from
            // (400,370). The source rows in item_key are y 0, 60, 120 and 180 for A to D, so three
            // A keys sit at x 400, 460 and 520.
            for (int i = 0; i < aCount; i++)
            {
                in_batch.Draw(texture, globalPos + new Vector2(60 * i, 0), new Rectangle(0, 0, 60, 60), 
                    color, rad, zero, scale, spEff, depth);
            }
            globalPos += new Vector2(0, 50);
            for (int i = 0; i < bCount; i++)
            {
                in_batch.Draw(texture, globalPos + new Vector2(60 * i, 0), new Rectangle(0, 60, 60, 60),
                    color, rad, zero, scale, spEff, depth);
            }
            globalPos += new Vector2(0, 50);
            for (int i = 0; i < cCount; i++)
            {
                in_batch.Draw(texture, globalPos + new Vector2(60 * i, 0), new Rectangle(0, 120, 60, 60),
                    color, rad, zero, scale, spEff, depth);
            }
            globalPos += new Vector2(0, 50);
            for (int i = 0; i < dCount; i++)
            {
                in_batch.Draw(texture, globalPos + new Vector2(60 * i, 0), new Rectangle(0, 180, 60, 60),
                    color, rad, zero, scale, spEff, depth);
            }
        }

        //Draw関連
        //フロアの長方形を割り出す
        private static Rectangle CalcFloorRect(int i, int j)
        {
            Rectangle rect = new Rectangle();
            // The current map is matched by prefix, so it takes the highlight image at x 120 ahead
            // of any area colour. A66 gets x 96, other A, B, C and D areas get x 0, 24, 48 and 72,
            // and any other name leaves an all-zero rectangle.
            if (MapLoader.CurrentMapName.StartsWith(MapData[i, j]))
            {
                rect = new Rectangle(120, 0, 24, 9);
            }
            else if (MapData[i, j] == "A66")
            {
                rect = new Rectangle(96, 0, 24, 9);
            }
            else if (MapData[i, j].StartsWith("A"))
            {
                rect = new Rectangle(0, 0, 24, 9);
            }
            else if (MapData[i, j].StartsWith("B"))
            {
                rect = new Rectangle(24, 0, 24, 9);
            }
            else if (MapData[i, j].StartsWith("C"))
            {
                rect = new Rectangle(48, 0, 24, 9);
            }
            else if (MapData[i, j].StartsWith("D"))
            {
                rect = new Rectangle(72, 0, 24, 9);
            }
            return rect;
        }

        //枠の長方形を割り出す
        private static Rectangle CalcBorderRect(bool vertical, int i, int j)
        {
            Rectangle rect = new Rectangle();
            // Vertical segment: the base image at (158,0), 2x11, kept as is on the outer edges and
            // next to empty cells.
            if (vertical)
            {
                rect = new Rectangle(158, 0, 2, 11);
                if (j == 0 || j == MapData.GetLength(1) * 2)
                {
                    //そもそもの外壁と移動可能らしきマスに接しているとき
                }
                else if (MapData[i, j / 2] == "") { }
                else
                {
                    // The special images apply only when the cell at j/2 and the cell to its left
                    // at j/2-1 are both flagged as visited.
                    if(!(Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                        && Flags.FlagDict[MapData[i, j / 2]]
                        && Flags.FlagDict.ContainsKey(MapData[i, j / 2 - 1])
                        && Flags.FlagDict[MapData[i, j / 2 - 1]]))
                    { return rect; }
                    //ここまでゲートを通れるかどうかのチェック
                    //ここから画像加工部分
                    //左上陣地を二重ループで探すのは敗北である
                    //そこで
                    //左上陣地→その座標を足して二で割った値
                    //を差し引いておろうという愚行に出る
                    int left = MapData.GetLength(0);
                    int up = MapData.GetLength(1);
                    for (int y = 0; y < MapData.GetLength(1); y++)
                    {
                        for (int x = 0; x < MapData.GetLength(0); x++)
                        {
                            if (MapData[x, y] == MapData[i, j / 2])
                            {
                                if (x < left) { left = x; }
                                if (y < up) { up = y; }
                            }
                        }
                    }
                    //ここが一番の愚行
                    //絵の初期値が↘型のため
                    //行き来で二種類の絵を作ってやる必要がある
                    //しかし真下真上どちらか片方しかないパターンもあるので
                    //bool二つで判定して切り替える
                    bool GoUp = false;//一番してる　元の絵のままでいいから下部の判定のみ
                    bool GoDown = false;//逆を向いた絵になるので上部を足す
                    // Gates are stored relative to that corner, with the column doubled. For a
                    // cell at row 5, column 3 in an area whose corner is row 4, column 2, an entry
                    // 1,2 sets GoUp and an entry 2,2 sets GoDown.
                    for (int pos = 0; pos < InOutData[MapData[i, j / 2]].Count; pos++)
                    {
                        if (InOutData[MapData[i, j / 2]][pos][0] == i - left
                            && InOutData[MapData[i, j / 2]][pos][1] == (j / 2 - up) * 2)
                        { GoUp = true; }
                        if (InOutData[MapData[i, j / 2]][pos][0] == i - left + 1
                            && InOutData[MapData[i, j / 2]][pos][1] == (j / 2 - up) * 2)
                        { GoDown = true; }
                    }
                    // The variants sit side by side in the texture: +2 for GoDown only, +4 for
                    // GoUp only, +6 for both.
                    if(GoUp && GoDown) { rect.X += 6; }
                    else if(GoDown) { rect.X += 2; }
                    else if(GoUp) { rect.X += 4; }
                    //バグが見つかった時は入口出口の左上陣地に関する考え方を見直してもろて
                }
            }
            else
            {
                // Horizontal segment: the base image at (144,0), 14x2, kept on the top and bottom
                // edges and under empty cells. The pair checked is the cell at row i and the cell
                // above it at i-1.
                rect = new Rectangle(144, 0, 14, 2);
                if (i == 0 || i == MapData.GetLength(0))
                {
                    //そもそもの外壁と移動可能らしきマスに接しているとき
                }
                else if (MapData[i, j / 2] == "") { }
                else
                {
                    if (!(Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                        && Flags.FlagDict[MapData[i, j / 2]]
                        && Flags.FlagDict.ContainsKey(MapData[i - 1, j / 2])
                        && Flags.FlagDict[MapData[i - 1, j / 2]]))
                    { return rect; }
                    //ここまでゲートを通れるかどうかのチェック
                    //ここから画像加工部分
                    //上のおんなじ感じで
                    int left = MapData.GetLength(0);
                    int up = MapData.GetLength(1);
                    for (int y = 0; y < MapData.GetLength(1); y++)
                    {
                        for (int x = 0; x < MapData.GetLength(0); x++)
                        {
                            if (MapData[x, y] == MapData[i, j / 2])
                            {
                                if (x < left) { left = x; }
                                if (y < up) { up = y; }
                            }
                        }
                    }
                    bool GoUp = false;//値が小さい
                    bool GoDown = false;//値が大きい
                    // Here the second gate coordinate is j minus twice the corner column, so each
                    // half of a cell has its own slot. GoUp matches j-2*up and GoDown the slot
                    // after it; with j 7 and up 2, these are 3 and 4.
                    for (int pos = 0; pos < InOutData[MapData[i, j / 2]].Count; pos++)
                    {
                        if (InOutData[MapData[i, j / 2]][pos][0] == i - left
                            && InOutData[MapData[i, j / 2]][pos][1] == j - up * 2)
                        { GoUp = true; }
                        if (InOutData[MapData[i, j / 2]][pos][0] == i - left
                            && InOutData[MapData[i, j / 2]][pos][1] == j - up * 2 + 1)
                        { GoDown = true; }
                    }
                    // The variants step down the texture by 2, 4 or 6 pixels, in the same pattern
                    // as the vertical ones.
                    if (GoUp && GoDown) { rect.Y += 6; }
                    else if (GoDown) { rect.Y += 2; }
                    else if (GoUp) { rect.Y += 4; }
                }
            }
            return rect;
        }

        //ボーダーを描画してもいいかチェックする
        private static bool CheckBorderDrawFlag(bool vertical, int i, int j)
        {
            // Vertical lines exist only at even j, the cell edges, and only for real rows. An
            // outer edge is drawn when its one adjacent cell was visited.
            if (vertical)
            {
                if (i >= MapData.GetLength(0))
                {
                    return false;
                }
                if (j % 2 == 1)
                {
                    return false;
                }
                if (j == 0 || j == MapData.GetLength(1) * 2)
                {
                    if (j == 0)
                    {
                        if (Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                            && Flags.FlagDict[MapData[i, j / 2]])
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (Flags.FlagDict.ContainsKey(MapData[i, j / 2 - 1])
                            && Flags.FlagDict[MapData[i, j / 2 - 1]])
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Inside one area both sides share a name, so no line is drawn. Between two
                    // areas the line shows once either side is visited.
                    if (MapData[i, j / 2] == MapData[i, j / 2 - 1])
                    {
                        return false;
                    }
                    if ((Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                            && Flags.FlagDict[MapData[i, j / 2]]) ||
                        Flags.FlagDict.ContainsKey(MapData[i, j / 2 - 1])
                            && Flags.FlagDict[MapData[i, j / 2 - 1]])
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Horizontal lines skip j past the last half-cell. The top and bottom edges follow
                // their one adjacent row, and interior lines follow the same-name and
                // either-visited rules.
                if (j >= MapData.GetLength(1) * 2)
                {
                    return false;
                }
                if (i == 0 || i == MapData.GetLength(0))
                {
                    if (i == 0)
                    {
                        if (Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                            && Flags.FlagDict[MapData[i, j / 2]])
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (Flags.FlagDict.ContainsKey(MapData[i - 1, j / 2])
                            && Flags.FlagDict[MapData[i - 1, j / 2]])
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (MapData[i, j / 2] == MapData[i - 1, j / 2])
                    {
                        return false;
                    }
                    if ((Flags.FlagDict.ContainsKey(MapData[i, j / 2])
                             && Flags.FlagDict[MapData[i, j / 2]]) ||
                         Flags.FlagDict.ContainsKey(MapData[i - 1, j / 2])
                             && Flags.FlagDict[MapData[i - 1, j / 2]])
                    {
                        return true;
                    }

                }
            }
            return false;
        }

        //エリアを訪れたかどうか判定する
        private static bool CheckArrivedFlag(int i, int j)
        {
            // A name missing from FlagDict counts as not visited.
            if (Flags.FlagDict.ContainsKey(MapData[i, j])
                && Flags.FlagDict[MapData[i, j]])
            {
                return true;
            }
            return false;
        }


        public static void Initialaize()
        {
            //マップ配列の生成
            //マスの連続性ではなくゲート通れるかで描画なので気にしない
            StreamReader SR = new StreamReader("script/map.csv");
            string line;
            string[] rows;

            //高さ取得
            int height = 0;
            int width = 0;
            while ((line = SR.ReadLine()) != null)
            {
                rows = line.Split(',');
                width = rows.Count();
                height++;
            }
            SR.Close();

            //初期化と格納
            SR = new StreamReader("script/map.csv");
            MapData = new string[height, width];
            for (int y = 0; y < height; y++)
            {
                // Double quotes are removed, and rows are stored as MapData[row, column]. A row
                // with fewer fields than width throws on rows[x].
                rows = SR.ReadLine().Replace("\"", "").Split(',');
                for (int x = 0; x < width; x++)
                {
                    MapData[y, x] = rows[x];
                }
            }
            SR.Close();

            //所持マップ描写に利用
            InOutData = new Dictionary<string, List<int[]>>();
            // Each map.txt line is an area name followed by slash-separated x,y gate pairs; for
            // example, B3/1,2/2,2 gives B3 two entries. A repeated name makes Dictionary.Add
            // throw.
            SR = new StreamReader("script/map.txt");
            while ((line = SR.ReadLine()) != null)
            {
                rows = line.Split('/');
                InOutData.Add(rows[0], new List<int[]>());
                for (int i = 0; i < rows.Count() - 1; i++)
                {
                    int[] buf = new int[2];
                    string[] xy = rows[i + 1].Split(',');
                    // Each value is parsed as a 16-bit integer, so it must fit in Int16 before it
                    // is stored as int.
                    buf[0] = Convert.ToInt16(xy[0]);
                    buf[1] = Convert.ToInt16(xy[1]);
                    InOutData[rows[0]].Add(buf);
                }
            }
            SR.Close();
        }
    }
}

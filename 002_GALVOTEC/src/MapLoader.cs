/*
 * Reads one map text file and turns its lines into objects appended to the TokenManager lists.
 * Load opens script/map/<name>.txt relative to the working directory, records the name, sets a
 * matching flag in Flags.FlagDict, and takes the first line as the map width and height. Every
 * later line is one of three things: a brace that opens or closes a group of platform points, a
 * point inside such a group, or a comma separated row whose first field picks the kind of object
 * to build. Points gathered between braces go to TokenManager.GeneratePlates as one batch when the
 * closing brace is read. Load only appends and does not empty any TokenManager list itself.
 */
using GALVOTEC.Token;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GALVOTEC
{
    /// <summary>
    /// Has no instances; its two public static fields keep the values from the most recent Load
    /// call.
    /// </summary>
    static class MapLoader
    {

        //マップサイズ
        public static Vector2 MapSize = new Vector2();
        /// <summary>
        /// Set only after the file has opened, so a missing file throws first and leaves the
        /// previous name in place. A parse error later in the file leaves the new name set.
        /// </summary>
        public static string CurrentMapName;

        /// <summary>
        /// マップの読み込み
        /// </summary>
        /// <param name="name"></param>
        public static void Load(string name)
        {
            //相対パスで指定する
            StreamReader sr = new StreamReader("script/map/" + name + ".txt");
            CurrentMapName = name;

            // Only names already present as keys are set to true, so the indexer write never adds
            // a new key. A map name with no entry in the dictionary is simply ignored here.
            if (Flags.FlagDict.ContainsKey(name))
            {
                Flags.FlagDict[name] = true;
            }

            //プラットフォームを生成リスト
            LinkedList<Plot> plotList = new LinkedList<Plot>();

            //マップサイズ
            string line = sr.ReadLine();
            // The first line must hold at least two comma separated numbers. For example "640,480"
            // gives MapSize (640, 480). An empty file makes ReadLine return null, and the Split
            // call then throws.
            string[] data = line.Split(',');
            // Fields after the second are ignored. Convert.ToSingle parses using the current
            // culture's number format.
            MapSize = new Vector2(Convert.ToSingle(data[0]), Convert.ToSingle(data[1]));

            //プラットフォーム作成中かどうか
            bool platform = false;

            //ループ
            while ((line = sr.ReadLine()) != null)
            {

                // Both brace tests use Contains, so a brace anywhere in the line counts and the
                // rest of that line is dropped. When a line holds both braces, "{" wins. An
                // unmatched "}" sends an empty list, because points are only collected while
                // platform is true. A "{" that is never closed leaves its points unsent when the
                // file ends.
                if (line.Contains("{"))
                {
                    //プラットフォームの作成開始
                    platform = true;
                }
                else if (line.Contains("}"))
                {
                    //プラットフォームの作成終了
                    TokenManager.GeneratePlates(plotList);
                    // The same list is reused for every group. Without this Clear, the points of
                    // earlier groups would be sent again with the next one.
                    plotList.Clear();

                    // Once this is false, the following lines are read as object rows again.
                    platform = false;
                }
                else
                {

                    //マップ一行のデータを取得する。
                    string[] mapdata = line.Split(',');

                    //プラットフォーム作成時は特別に処理
                    if (platform)
                    {
                        // A point row is x, y, flag, and the flag is true only when the third
                        // field converts to 1. For example "32,64,1" gives (32,64) with true and
                        // "32,64,0" gives false. Text such as "1.0" makes Convert.ToInt16 throw. A
                        // keyword row placed inside braces is parsed as a point and fails at the
                        // first conversion.
                        plotList.AddLast(new Plot(new Vector2(
                            Convert.ToSingle(mapdata[0]),
                            Convert.ToSingle(mapdata[1])

                            ), Convert.ToInt16(mapdata[2]) == 1)
                        );

                        // Skipping the switch keeps point rows from ever being read as keyword
                        // rows.
                        continue;
                    }

                    // The first field picks the kind of object, and most cases pass fields 1 and 2
                    // as floats. A row with too few fields throws IndexOutOfRangeException. A
                    // blank line splits into one empty field and falls through to default.
                    switch (mapdata[0])
                    {
                        #region 特殊ギミック
                        //セーブポイント
                        case "Save":
                            // Needs four fields. The fourth is passed on as text without
                            // conversion.
                            TokenManager.TriggerList.AddLast(new SavePoint(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));

                            break;
                        //ゲーム開始待機
                        case "WaitGameStart":
                            // Takes only one text field and no numbers, so "WaitGameStart,xyz" is
                            // a complete row.
                            TokenManager.TriggerList.AddLast(new WaitGameStart(
                                mapdata[1]));

                            break;
                        //水
                        case "Water":
                            // Needs five fields: two floats, a short integer, then text.
                            TokenManager.WaterList.AddLast(new Water(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                Convert.ToInt16(mapdata[3]),
                                mapdata[4]));

                            break;
                        //水流れ
                        case "WaterFlow":
                            TokenManager.WaterFlowList.AddLast(new WaterFlow(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));

                            break;
                        //滝大
                        case "WaterFall":

                            // The keyword is WaterFall, but the row builds a WaterFallLarge and
                            // goes to ActuatorList, not to one of the water lists.
                            TokenManager.ActuatorList.AddLast(new WaterFallLarge(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));
                            break;
                        #endregion

                        //マップチップ画像
                        case "Img":

                            // Needs five fields. The fifth is a float, so "Img,0,0,abc,0.5" passes
                            // 0.5 as the last argument.
                            TokenManager.MapChipList.AddLast(new MapChip(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3],
                                Convert.ToSingle(mapdata[4])));
                            break;

                        //ブロック
                        case "Block":
                            // Each flag is true only for the exact text "1". Unlike the platform
                            // points, a value such as "true" or " 1" gives false instead of
                            // throwing.
                            TokenManager.BlockList.AddLast(new Block(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "1",
                                mapdata[4] == "1"));
                            break;

                        //壊せるブロック
                        case "Break":
                            // Breakable blocks go into ItemList, not BlockList, so code that reads
                            // BlockList will not see them.
                            TokenManager.ItemList.AddLast(new BreakableBlock(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));
                            break;

                        //切り替えトリガー   
                        case "Switch":
                            // Switch, Statue, Lever, Invisible and Hole all share TriggerList with
                            // Save and WaitGameStart, each with its own field layout.
                            TokenManager.TriggerList.AddLast(
                                new Switch(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));
                            break;
                        //像の周りの水
                        case "Statue":
                            TokenManager.TriggerList.AddLast(
                                new Statue(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));
                            break;
                        //レバー
                        case "Lever":
                            TokenManager.TriggerList.AddLast(
                                new Lever(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3]));
                            break;
                        //見えないギミック
                        case "Invisible":
                            // Needs six fields: two floats, two short integers, then text.
                            TokenManager.TriggerList.AddLast(
                                new Invisible(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                Convert.ToInt16(mapdata[3]),
                                Convert.ToInt16(mapdata[4]),
                                mapdata[5]));
                            break;
                        // Needs five fields: two floats, one short integer, then text.
                        case "Hole":
                            TokenManager.TriggerList.AddLast(
                                new Hole(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                Convert.ToInt16(mapdata[3]),                                
                                mapdata[4]));
                            break;
                            //スイッチか何かで動く床
                        case "Shutter":

                            // Has the same six field layout as Invisible, but goes to ActuatorList
                            // instead of TriggerList.
                            TokenManager.ActuatorList.AddLast(
                                new Shutter(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                Convert.ToInt16(mapdata[3]),
                                Convert.ToInt16(mapdata[4]),
                                mapdata[5]));

                            break;

                        #region アイテム

                        //最大体力アップ
                        case "MaxUp":
                            // The item is built only when the fourth field is a key in FlagDict
                            // whose value is false. A missing key or a true flag adds nothing.
                            // ContainsKey is checked first, so an unknown key never throws here.
                            if (Flags.FlagDict.ContainsKey(mapdata[3]) && !Flags.FlagDict[mapdata[3]])
                            {

                                TokenManager.ItemList.AddLast(new MaxUp(
                                    Convert.ToSingle(mapdata[1]),
                                    Convert.ToSingle(mapdata[2]),
                                    mapdata[3]));
                            }
                            break;
                        //体力回復
                        case "Life":
                            // Uses the same flag rule as MaxUp: the fourth field must be a known
                            // key that is still false.
                            if (Flags.FlagDict.ContainsKey(mapdata[3]) && !Flags.FlagDict[mapdata[3]])
                            {

                                TokenManager.ItemList.AddLast(new Heal(
                                    Convert.ToSingle(mapdata[1]),
                                    Convert.ToSingle(mapdata[2]),
                                    mapdata[3]));
                            }
                            break;
                        //カギ
                        case "Key":
                            // Uses the same flag rule as MaxUp and Life.
                            if (Flags.FlagDict.ContainsKey(mapdata[3]) && !Flags.FlagDict[mapdata[3]])
                            {

                                TokenManager.ItemList.AddLast(new Key(
                                    Convert.ToSingle(mapdata[1]),
                                    Convert.ToSingle(mapdata[2]),
                                    mapdata[3]));
                            }

                            break;


                        //身体パーツ
                        case "Parts":
                            // The fourth field picks which fixed flag is checked, and the same
                            // text is converted to a short and passed on. For example "3" checks
                            // LEFTHAND and passes 3. These lookups index FlagDict directly, so a
                            // missing key throws KeyNotFoundException. Values outside 1 to 7 add
                            // nothing.
                            switch (mapdata[3])
                            {
                                case "1":
                                    if (!Flags.FlagDict["RIGHTFOOT"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "2":
                                    if (!Flags.FlagDict["LEFTFOOT"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "3":
                                    if (!Flags.FlagDict["LEFTHAND"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "4":
                                    if (!Flags.FlagDict["BODY"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "5":
                                    if (!Flags.FlagDict["DIVERSUITS"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "6":
                                    if (!Flags.FlagDict["ROCKETPUNCH"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                case "7":
                                    if (!Flags.FlagDict["HEAD"])
                                    {
                                        TokenManager.ItemList.AddLast(new Parts(
                                            Convert.ToSingle(mapdata[1]),
                                            Convert.ToSingle(mapdata[2]),
                                            Convert.ToInt16(mapdata[3])));
                                    }
                                    break;
                                default:
                                    break;
                            }
                            #endregion
                            // Ends the Parts case for every value of the fourth field, including
                            // those that matched no inner case.
                            break;
                        #region 敵
                        //巡回スケルトン
                        case "Skeleton":
                            // Facing is true only when the fourth field is exactly "r". Any other
                            // text, including "R", gives false. The later enemy cases use the same
                            // rule.
                            TokenManager.EnemyList.AddLast(new Skeleton(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //矢を放ってくるスケルトン
                        case "Archer":

                            TokenManager.EnemyList.AddLast(new Archer(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //ブーメラン
                        case "Boomerang":
                            TokenManager.EnemyList.AddLast(new Boomerang(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //剣を振ったり歩く
                        case "Saber":

                            TokenManager.EnemyList.AddLast(new Saber(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //爆弾を投げてくる
                        case "Bomb":
                            TokenManager.EnemyList.AddLast(new Bomb(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //ふよふよ浮きながら飛んで来る
                        case "Fly":
                            TokenManager.EnemyList.AddLast(new Fly(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        case "Needle":
                            // Passes the first character of the fourth field, not a bool. An empty
                            // fourth field throws IndexOutOfRangeException.
                            TokenManager.EnemyList.AddLast(new Needle(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3][0]));

                            break;
                        //鉄球を降らす
                        case "IronBall":
                            // IronBall and Slime build generators that go to ActuatorList, not
                            // EnemyList.
                            TokenManager.ActuatorList.AddLast(new IronBallGenerator(
                                    Convert.ToSingle(mapdata[1]),
                                    Convert.ToSingle(mapdata[2]),
                                    mapdata[3] == "r"));
                            break;
                        //スライムを出す
                        case "Slime":
                            TokenManager.ActuatorList.AddLast(new SlimeGenerator(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //幽霊
                        case "Ghost":
                            TokenManager.EnemyList.AddLast(new Ghost(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //卵（棘付き
                        case "Troll":
                            TokenManager.EnemyList.AddLast(new Troll(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //スケルトン（赤
                        case "SkeletonR":
                            // The keywords ending in R reuse the base enemy classes and add a
                            // trailing true argument.
                            TokenManager.EnemyList.AddLast(new Skeleton(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r", true));
                            break;
                        //矢を放ってくるスケルトン（赤
                        case "ArcherR":

                            TokenManager.EnemyList.AddLast(new Archer(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r", true));
                            break;
                        //ブーメラン（赤
                        case "BoomerangR":
                            TokenManager.EnemyList.AddLast(new Boomerang(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r", true));
                            break;
                        //剣を振ったり歩く（赤
                        case "SaberR":
                            TokenManager.EnemyList.AddLast(new Saber(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r", true));
                            break;
                        //リスボス
                        case "Squirrel":
                            {
                                // Rows that share a fourth field are merged. The first builds one
                                // Squirrel; each later row only adds an appear position to the
                                // matching Squirrel. For example, "Squirrel,100,50,A" then
                                // "Squirrel,300,50,A" give one Squirrel with positions (100,50)
                                // and (300,50), provided its ID equals the id it was built with.
                                bool exist = false;
                                // The search covers the whole EnemyList, including any Squirrel
                                // added before this Load call. It does not stop at the first
                                // match, so every Squirrel with that ID gets the position.
                                foreach (Enemy e in TokenManager.EnemyList)
                                {
                                    if (e.ID == mapdata[3] && e is Squirrel)
                                    {
                                        (e as Squirrel).AddAppearPos(Convert.ToSingle(mapdata[1]), Convert.ToSingle(mapdata[2]));
                                        exist = true;
                                    }
                                }
                                // The new Squirrel is added after the loop has finished, so
                                // EnemyList is never changed while it is being enumerated.
                                if (!exist)
                                {
                                    //出現できる場所がある
                                    Squirrel squirrel = new Squirrel(Convert.ToSingle(mapdata[1]),
                                        Convert.ToSingle(mapdata[2]),
                                        mapdata[3]);
                                    // The first row's own spot is also recorded as an appear
                                    // position, so it is counted alongside the positions from
                                    // later rows.
                                    squirrel.AddAppearPos(Convert.ToSingle(mapdata[1]), Convert.ToSingle(mapdata[2]));
                                    TokenManager.EnemyList.AddLast(squirrel);
                                }
                                break;
                            }

                        // CageBomb and Cage follow the same four field, "r"-for-true layout as the
                        // other enemies.
                        case "CageBomb":
                            TokenManager.EnemyList.AddLast(new CageBomb(
                                        Convert.ToSingle(mapdata[1]),
                                        Convert.ToSingle(mapdata[2]),
                                        mapdata[3] == "r"));
                            break;
                        case "Cage":
                            TokenManager.EnemyList.AddLast(new Cage(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        //ジャック（普通個体
                        case "Jack":
                            TokenManager.EnemyList.AddLast(new Jack(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;
                        #endregion
                        //魚
                        case "Fish":
                            // Fish sits outside the enemy region but still goes into EnemyList.
                            TokenManager.EnemyList.AddLast(new Fish(
                                Convert.ToSingle(mapdata[1]),
                                Convert.ToSingle(mapdata[2]),
                                mapdata[3] == "r"));
                            break;

                        // Unknown keywords are skipped without an error, so a misspelt keyword
                        // silently drops its object.
                        default:
                            break;
                    }

                }


            }

            // Closes the file after every line has been read.
            sr.Close();
        }
    }
}

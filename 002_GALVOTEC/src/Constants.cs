/*
 * Loads named float constants from a text script into a static dictionary that other code reads by
 * key. Initialize must run before any lookup, because ConstDict is null until then; each call
 * replaces the dictionary and reads the script again.
 */
using System;
using System.Collections.Generic;

namespace GALVOTEC
{
    /// <summary>
    /// ゲーム内容に関する定数変数を保持する静的クラスです。
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// 定数をリソース(文字列)名(Key)から検索し取得するディクショナリです。
        /// </summary>
        static private Dictionary<string, float> mConstDict;

        /// <summary>
        /// 定数をリソース(文字列)名(Key)から検索し取得するディクショナリを読み取り専用プロパティとして公開します。
        /// </summary>
        public static Dictionary<string, float> ConstDict
        {
            get
            {
                // The getter returns the dictionary itself, so callers cannot reassign it but can
                // still add or overwrite entries.
                return mConstDict;
            }
        }

        /// <summary>
        /// 定数(ディクショナリ)を初期化します。
        /// </summary>
        public static void Initialize()
        {
            mConstDict = new Dictionary<string, float>();

            LoadConstScript("script/constants.txt");
        }

        public static void Close()
        {
        }

        /// <summary>
        /// 定数設定用スクリプトを読み込みます。
        /// </summary>
        /// <param name="pass">読み込むスクリプトのパス</param>
        private static void LoadConstScript(string pass)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(pass);

            string line;

            while ((line = sr.ReadLine()) != null)
            {
                if ((line != "") && (line.StartsWith("//") == false))
                {
                    // Repeated spaces or tabs leave empty entries, so the loop takes the first
                    // non-empty token after the name. For example, "PLAYER_X\t\t120" stores 120. A
                    // name with no value is skipped, and a repeated name makes Add throw.
                    string[] tmp = line.Split(' ', '\t');
                    for (int i = 1; i < tmp.Length; i++)
                    {
                        if (tmp[i] != "")
                        {
                            mConstDict.Add(tmp[0], Convert.ToSingle(tmp[i]));
                            break;
                        }
                    }
                }
            }
            sr.Close();
        }
    }
}

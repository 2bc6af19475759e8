/*
 * Keeps named boolean flags in a static dictionary. Each name is the first comma-separated field
 * of a line in a flag script. Initialize creates every listed flag as false. LoadSaveData and
 * SaveData pair those names, in file order, with one "1" or "0" line each in a save file, so the
 * name file must list the flags in the same order when saving and when loading. ResetHealFlags
 * sets back to false every flag whose name starts with HEAL.
 */
using System;
using System.Collections.Generic;

namespace GALVOTEC
{
    /// <summary>
    /// シナリオ進行フラグ等、システムに使われるフラグを保持する静的クラスです。
    /// </summary>
    static class Flags
    {
        /// <summary>
        /// 各システムフラグを文字列(キー)で検索し取得するディクショナリです。
        /// </summary>
        static public Dictionary<string, bool> FlagDict;

        /// <summary>
        /// ディクショナリを初期化します。
        /// </summary>
        public static void Initialize()
        {
            FlagDict = new Dictionary<string, bool>();

            LoadFlagScript("script/flag.txt");
        }

        /// <summary>
        /// フラグを設定するスクリプトを読み取ります。
        /// </summary>
        /// <param name="pass">スクリプトのパス</param>
        private static void LoadFlagScript(string pass)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(pass);

            string line;

            while ((line = sr.ReadLine()) != null)
            {
                string[] data = line.Split(',');
                // Fields after the first comma are ignored, and Add throws if a name appears
                // twice.
                FlagDict.Add(data[0], false);
            }
            sr.Close();
        }

        /// <summary>
        /// システムセーブをロードします。
        /// </summary>
        /// <param name="datapass">システムセーブのファイルパス</param>
        /// <param name="flagpass">フラグ名のファイルパス</param>
        /// <returns>セーブデータの有無</returns>
        public static bool LoadSaveData(string datapass, string flagpass)
        {
            System.IO.StreamReader sr_data;
            try
            {
                // Only a missing save file counts as no save data; any other error while opening
                // it propagates to the caller.
                sr_data = new System.IO.StreamReader(datapass);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }

            System.IO.StreamReader sr_flag = new System.IO.StreamReader(flagpass);

            string line;

            while ((line = sr_flag.ReadLine()) != null)
            {
                string[] flag = line.Split(',');
                // If the save file has fewer lines than the name list, ReadLine returns null for
                // the rest, which sets those flags false. The indexer also adds any name that
                // Initialize never registered.
                FlagDict[flag[0]] = (sr_data.ReadLine() == "1");
            }

            sr_flag.Close();
            sr_data.Close();

            return true;
        }
        
        /// <summary>
        /// システムセーブを行います。
        /// </summary>
        /// <param name="datapass">システムセーブの書き込み先ファイルパス</param>
        /// <param name="flagpass">フラグ名のファイルパス</param>
        public static void SaveData(string datapass, string flagpass)
        {
            System.IO.StreamWriter sw_data = new System.IO.StreamWriter(datapass);
            System.IO.StreamReader sr_flag = new System.IO.StreamReader(flagpass);

            string line;

            while ((line = sr_flag.ReadLine()) != null)
            {
                string[] flag = line.Split(',');
                // The indexer throws KeyNotFoundException if the name file lists a flag that is
                // not in FlagDict.
                if (FlagDict[flag[0]])
                {
                    sw_data.WriteLine("1");
                }
                else
                {
                    sw_data.WriteLine("0");
                }
            }

            sw_data.Close();
            sr_flag.Close();
        }

        /// <summary>
        /// 回復するアイテムのフラグのオンオフを初期化します。
        /// </summary>
        public static void ResetHealFlags()
        {
            // Keys are collected first so the dictionary is not written to while it is being
            // enumerated.
            LinkedList<string> keyList = new LinkedList<string>();

            foreach (KeyValuePair<string, bool> element in FlagDict)
            {
                // Only flags that are currently true are collected, so the second loop writes just
                // those.
                if (element.Key.StartsWith("HEAL") && element.Value)
                {
                    keyList.AddLast(element.Key);
                }
            }

            foreach (string key in keyList)
            {
                FlagDict[key] = false;
            }
        }
    }
}

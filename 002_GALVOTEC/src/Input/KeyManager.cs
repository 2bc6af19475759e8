/*
 * Turns keyboard and first-gamepad input into per-action hold counters kept in KeyState.
 * Initialize zeroes the ten counters and reads keyboard and pad bindings for five configurable
 * actions from text files under script/. RefreshKey, called once per frame, reads both devices and
 * either increments each counter while its action is held or resets it to 0. The arrows and D-pad
 * are fixed, and so is Start, on Space or pad Start. While LockFlag is set, RefreshKey updates
 * only the Start counter, and only when SuppressPause is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace GALVOTEC.Input
{
    public static class KeyManager
    {
        //キー
        private static Dictionary<Enum, Keys> KeyDefine = new Dictionary<Enum, Keys>();
        /// <summary>
        /// Latest keyboard snapshot, replaced by each RefreshKey call; the counters are derived
        /// from it and padState in that same call.
        /// </summary>
        private static KeyboardState keyState;

        //コントローラー
        private static Dictionary<KeyName, PadButton> KeyDefinePad = new Dictionary<KeyName, PadButton>();
        private static GamePadState padState;

        //キーの状態管理用表（1以上の数ならそのキーは押された状態）
        public static SortedDictionary<Enum, int> KeyState;

        //キーロックフラグ
        private static bool mLockFlag;
        /// <summary>
        /// When true, RefreshKey returns right after the optional Start handling, so every other
        /// counter keeps its last value; InputLock zeroes them before setting this.
        /// </summary>
        public static bool LockFlag
        {
            get { return mLockFlag; }
            private set { mLockFlag = value; }
        }

        //--------------------------------------------------------------

        private static bool mSuppressPause;
        /// <summary>
        /// When true, RefreshKey counts Start before the lock check, so Start keeps counting while
        /// LockFlag freezes every other input.
        /// </summary>
        public static bool SuppressPause
        {
            get { return mSuppressPause; }
            private set { mSuppressPause = value; }
        }

        private static string mWaitingStartEventId;
        /// <summary>
        /// Set only by InputUnlockForStart and never cleared in this class, so it holds the last id
        /// passed.
        /// </summary>
        public static string WaitingStartEventId
        {
            get { return mWaitingStartEventId; }
            private set { mWaitingStartEventId = value; }
        }

        //--------------------------------------------------------------

        //初期化
        public static void Initialize()
        {
            // A fresh dictionary on each call, so calling Initialize again, as InputLock does,
            // drops all hold counts.
            KeyState = new SortedDictionary<Enum, int>();

            // Every counter that RefreshKey touches must exist here, because ++ on a missing key
            // throws KeyNotFoundException.
            KeyState[KeyName.keyUp] = 0;
            KeyState[KeyName.keyDown] = 0;
            KeyState[KeyName.keyRight] = 0;
            KeyState[KeyName.keyLeft] = 0;
            KeyState[KeyName.keyA] = 0;
            KeyState[KeyName.keyB] = 0;
            KeyState[KeyName.keyX] = 0;
            KeyState[KeyName.keyStart] = 0;
            KeyState[KeyName.keyL] = 0;
            KeyState[KeyName.keyR] = 0;

            LockFlag = false;

            SuppressPause = false;


            // Both files are reread on every Initialize; if either file is missing, the
            // StreamReader constructor throws.
            LoadKeyConfig();
            LoadKeyConfigPad();
        }

        //キー設定のロード
        private static void LoadKeyConfig()
        {
            // Replaced rather than cleared so a reload starts empty; a second line for the same
            // action in one file makes Add throw ArgumentException.
            KeyDefine = new Dictionary<Enum, Keys>();
            //スクリプトを開く
            StreamReader sr = new StreamReader("script/keyconfig.txt");
            string st;
            //入力順でコマンドを登録
            while ((st = sr.ReadLine()) != null)
            {
                // Split with no arguments breaks on each whitespace character, so "z Attack" gives
                // two parts, while a double space yields an empty extra part and the line is
                // skipped.
                string[] key = st.Split();
                // Lines without exactly two parts, such as blank lines or text with more spaces,
                // are ignored.
                if (key.Count() == 2)
                {
                    //文字命令で分岐
                    switch (key[1])
                    {
                        case "Attack":
                            // Only the first character of the key token is used, so "zx Attack"
                            // binds Z.
                            KeyDefine.Add(KeyName.keyA, CharToKeys(key[0][0]));
                            break;

                        case "Jump":
                            KeyDefine.Add(KeyName.keyB, CharToKeys(key[0][0]));
                            break;

                        case "Dash":
                            KeyDefine.Add(KeyName.keyX, CharToKeys(key[0][0]));
                            break;

                        case "ChangePositive":
                            KeyDefine.Add(KeyName.keyL, CharToKeys(key[0][0]));
                            break;

                        case "ChangeNegative":
                            KeyDefine.Add(KeyName.keyR, CharToKeys(key[0][0]));
                            break;

                        // Unknown action names are ignored; any of the five actions left unbound
                        // makes RefreshKey throw when it indexes KeyDefine.
                        default:
                            break;
                    }
                }
            }

            sr.Close();
        }

        //文字コード対応キーをKeys型に返す
        //例：'a' -> Keys.A
        private static Keys CharToKeys(char input)
        {
            // Maps a lowercase letter onto the contiguous Keys.A..Keys.Z range: for 'd', offset =
            // 100 - 97 = 3 and the result is Keys.A + 3 = Keys.D. Characters outside 'a'..'z' land
            // on whatever Keys value sits at that offset.
            int start = Convert.ToInt32('a');
            int offset = input - start;
            int ascii = Convert.ToInt32(Keys.A) + offset;
            return (Keys)ascii;
        }

        /// <summary>
        /// Same line format as LoadKeyConfig, but the first token names a pad button (A, B, X, Y, L
        /// or R) instead of a key.
        /// </summary>
        private static void LoadKeyConfigPad()
        {
            KeyDefinePad = new Dictionary<KeyName, PadButton>();
            //スクリプトを開く
            StreamReader sr = new StreamReader("script/keyconfig_pad.txt");
            string st;
            //入力順でコマンドを登録
            while ((st = sr.ReadLine()) != null)
            {
                string[] key = st.Split();
                if (key.Count() == 2)
                {
                    //PadButtonの判別
                    PadButton button = PadButton.A;
                    // An unrecognised button token leaves button at PadButton.A, so the action is
                    // still bound, to A.
                    switch (key[0])
                    {
                        case "A":
                            button = PadButton.A;
                            break;
                        case "B":
                            button = PadButton.B;
                            break;
                        case "X":
                            button = PadButton.X;
                            break;
                        case "Y":
                            button = PadButton.Y;
                            break;
                        case "L":
                            button = PadButton.LeftShoulder;
                            break;
                        case "R":
                            button = PadButton.RightShoulder;
                            break;
                    }

                    //文字命令で分岐
                    switch (key[1])
                    {
                        case "Attack":
                            KeyDefinePad.Add(KeyName.keyA,button);
                            break;

                        case "Jump":
                            KeyDefinePad.Add(KeyName.keyB, button);
                            break;

                        case "Dash":
                            KeyDefinePad.Add(KeyName.keyX, button);
                            break;

                        case "ChangePositive":
                            KeyDefinePad.Add(KeyName.keyL, button);
                            break;

                        case "ChangeNegative":
                            KeyDefinePad.Add(KeyName.keyR, button);
                            break;

                        default:
                            break;
                    }
                }
            }

            sr.Close();
        }

        /// <summary>
        /// Maps the config enum onto the matching XNA button state; a value with no case counts as
        /// not pressed.
        /// </summary>
        private static bool IsPadButtonPressed(GamePadState padstate,PadButton name)
        {
            switch (name)
            {
                case PadButton.A:
                    return (padstate.Buttons.A == ButtonState.Pressed);
                case PadButton.B:
                    return (padstate.Buttons.B == ButtonState.Pressed);
                case PadButton.X:
                    return (padstate.Buttons.X == ButtonState.Pressed);
                case PadButton.Y:
                    return (padstate.Buttons.Y == ButtonState.Pressed);
                case PadButton.LeftShoulder:
                    return (padstate.Buttons.LeftShoulder == ButtonState.Pressed);
                case PadButton.RightShoulder:
                    return (padstate.Buttons.RightShoulder == ButtonState.Pressed);
                case PadButton.Start:
                    return (padstate.Buttons.Start == ButtonState.Pressed);
                default:
                    return false;
            }
        }

        /// <summary>
        /// 現在のキー状態を1フレーム記録する
        /// </summary>
        public static void RefreshKey()
        {
            //デバッグコマンドのチェック
            if (DebugManager.DebugMode)
            {
                // The debug check runs before the devices are read and before the lock check, so
                // it also runs while input is locked.
                DebugManager.CheckOrder();
            }

            //現在押されているキー一覧を取得する
            keyState = Keyboard.GetState();
            //パッド
            padState = GamePad.GetState(PlayerIndex.One);

            //入力受付終了フラグ
            if (SuppressPause)
            {
                // Counted ahead of the LockFlag return, so Start can be held and counted even
                // while every other input is frozen.
                if (keyState.IsKeyDown(Keys.Space) || IsPadButtonPressed(padState, PadButton.Start))
                {
                    KeyState[KeyName.keyStart]++;
                }
                else
                {
                    KeyState[KeyName.keyStart] = 0;
                }
            }

            //入力受付フラグ
            if (LockFlag)
            {
                // All counters below keep their values; after InputLock they stay at 0.
                return;
            }

            //押されていたらStateをインクリメント、押されていなかったらリセットする
            //↑←キー同時押しの場合はうがいを行う
            if ((keyState.IsKeyDown(Keys.Right)||padState.DPad.Right == ButtonState.Pressed)&&
                (keyState.IsKeyDown(Keys.Left)|| padState.DPad.Left == ButtonState.Pressed))
            {
                // Right and left held together cancel out, even across devices, such as keyboard
                // Right plus pad Left. Both counters drop to 0 and neither counts.
                KeyState[KeyName.keyRight] = 0;
                KeyState[KeyName.keyLeft] = 0;
            }
            else if (keyState.IsKeyDown(Keys.Right) || padState.DPad.Right == ButtonState.Pressed)
            {
                KeyState[KeyName.keyLeft] = 0;
                // Each frame held adds 1: held on three consecutive frames, keyRight reads 1, 2,
                // 3; a single released frame resets it to 0.
                KeyState[KeyName.keyRight]++;
            }
            else if (keyState.IsKeyDown(Keys.Left) || padState.DPad.Left == ButtonState.Pressed)
            {
                KeyState[KeyName.keyRight] = 0;
                KeyState[KeyName.keyLeft]++;
            }
            else
            {
                KeyState[KeyName.keyRight] = 0;
                KeyState[KeyName.keyLeft] = 0;
            }

            // Up and down follow the same rule as right and left, including cancelling when both
            // are held.
            if ((keyState.IsKeyDown(Keys.Up) || padState.DPad.Up == ButtonState.Pressed)&&
                (keyState.IsKeyDown(Keys.Down) || padState.DPad.Down == ButtonState.Pressed))
            {
                KeyState[KeyName.keyUp] = 0;
                KeyState[KeyName.keyDown] = 0;
            }
            else if (keyState.IsKeyDown(Keys.Up) || padState.DPad.Up == ButtonState.Pressed)
            {
                KeyState[KeyName.keyDown] = 0;
                KeyState[KeyName.keyUp]++;
            }
            else if (keyState.IsKeyDown(Keys.Down) || padState.DPad.Down == ButtonState.Pressed)
            {
                KeyState[KeyName.keyUp] = 0;
                KeyState[KeyName.keyDown]++;
            }
            else
            {
                KeyState[KeyName.keyUp] = 0;
                KeyState[KeyName.keyDown] = 0;
            }

            // Indexing both binding tables requires Attack in both config files. Keyboard and pad
            // are ORed, so either device holds the action.
            if (keyState.IsKeyDown(KeyDefine[KeyName.keyA]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyA]))
            {
                KeyState[KeyName.keyA]++;
            }
            else
            {
                KeyState[KeyName.keyA] = 0;
            }

            if (keyState.IsKeyDown(KeyDefine[KeyName.keyB]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyB]))
            {
                KeyState[KeyName.keyB]++;
            }
            else
            {
                KeyState[KeyName.keyB] = 0;
            }

            if (keyState.IsKeyDown(KeyDefine[KeyName.keyX]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyX]))
            {
                KeyState[KeyName.keyX]++;
            }
            else
            {
                KeyState[KeyName.keyX] = 0;
            }

            // Start is fixed to Space and pad Start and is not configurable. When SuppressPause is
            // set it was already counted above, so it is not counted again here.
            if (!SuppressPause && (keyState.IsKeyDown(Keys.Space) || IsPadButtonPressed(padState, PadButton.Start)))
            {
                KeyState[KeyName.keyStart]++;
            }
            else if (!SuppressPause)
            {
                KeyState[KeyName.keyStart] = 0;
            }


            // L and R held together zero both counters and return. This cancel check must come
            // first, because the branches below return as soon as either one is held.
            if (keyState.IsKeyDown(KeyDefine[KeyName.keyL]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyL]))
            {
                if (keyState.IsKeyDown(KeyDefine[KeyName.keyR]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyR]))
                {
                    KeyState[KeyName.keyL] = 0;
                    KeyState[KeyName.keyR] = 0;
                    return;

                }
            }
            if (keyState.IsKeyDown(KeyDefine[KeyName.keyL]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyL]))
            {
                // The other counter is reset before each early return, so a released key never
                // keeps counting as held.
                KeyState[KeyName.keyR] = 0;
                KeyState[KeyName.keyL]++;
                return;
            }
            else if (keyState.IsKeyDown(KeyDefine[KeyName.keyR]) || IsPadButtonPressed(padState, KeyDefinePad[KeyName.keyR]))
            {
                KeyState[KeyName.keyL] = 0;
                KeyState[KeyName.keyR]++;
                return;
            }
            
            // Reached only when neither L nor R is held.
            KeyState[KeyName.keyL] = 0;
            KeyState[KeyName.keyR] = 0;
        }

        /// <summary>
        /// 入力を受け付けなくする
        /// </summary>
        public static void InputLock()
        {
            // Reinitialising rereads both config files and zeroes every counter, so nothing reads
            // as held while locked.
            KeyManager.Initialize();
            KeyManager.LockFlag = true;
            KeyManager.SuppressPause = false;
        }
        /// <summary>
        /// 入力を受け付けるようにする
        /// </summary>
        public static void InputUnlock()
        {
            // Counters are left as they are, and counting resumes from those values at the next
            // RefreshKey.
            KeyManager.LockFlag = false;
            KeyManager.SuppressPause = false;
        }
        /// <summary>
        /// 引数のスタートイベントのIDを登録
        /// 続いて入力を受け付けなくする
        /// </summary>
        /// <param name="id">渡すイベントのID</param>
        public static void InputUnlockForStart(string id)
        {
            // LockFlag is not changed here, so under a lock only Start is counted until
            // InputUnlock is called.
            KeyManager.WaitingStartEventId = id;
            KeyManager.SuppressPause = true;
        }
    }
}

/*
 * Lets the player assign a gamepad button to each of five actions and saves the mapping. Every
 * frame it counts how long each button has been held, so a count of 1 marks the first frame of a
 * press. Until every action has a button, the first new press of an unassigned button goes to the
 * next action in Action order. Once all are assigned, any fresh press writes the mapping file and
 * returns true. Each call also queues the current list for StringManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace KeyConfig
{
    static class KeyConfigManager
    {
        /// <summary>
        /// The array order is the order in which actions are assigned. There are six buttons for
        /// five actions, so one button stays unused.
        /// </summary>
        static string[] Action = { "Attack", "Jump", "Dash", "ChangePositive", "ChangeNegative" };
        static Buttons[] UserInput = { Buttons.A,Buttons.B,Buttons.X,Buttons.Y,Buttons.RightShoulder,Buttons.LeftShoulder};

        /// <summary>
        /// Frames each button has been held, reset to 0 on release; 1 means it was pressed this
        /// frame.
        /// </summary>
        static Dictionary<Buttons, int> KeyState = new Dictionary<Buttons, int>();
        /// <summary>
        /// Count also serves as the index of the next action to assign.
        /// </summary>
        static Dictionary<string, Buttons> SelectedKey = new Dictionary<string, Buttons>();
        //押しているキーを記録
        public static void Init()
        {
            for (int i = 0; i < UserInput.Count(); i++)
            {
                KeyState.Add(UserInput[i], 0);
            }
        }
        public static bool Rootine()
        {
            //キーを押しているとカウントされる
            GamePadState state = GamePad.GetState(PlayerIndex.One);
            for (int i = 0; i < UserInput.Count(); i++)
            {
                if (state.IsButtonDown(UserInput[i]))
                {
                    // The cap keeps a long hold from overflowing the counter while leaving it
                    // above 1.
                    if(KeyState[UserInput[i]] < 10000)
                        KeyState[UserInput[i]]++;
                }
                else
                {
                    KeyState[UserInput[i]] = 0;
                }
            }
            //すべてのキーを設定_ファイル出力
            if (SelectedKey.Count == Action.Count())
            {
                //キーを押したときファイルを出力
                foreach (KeyValuePair<Buttons, int> key in KeyState)
                {
                    // The button that completes the mapping is already at 2 on the next frame, so
                    // it does not trigger an immediate exit.
                    if (key.Value == 1)
                    {
                        // The path is relative to the working directory, and StreamWriter throws
                        // if that directory does not exist.
                        StreamWriter sw = new StreamWriter("../script/keyconfig_pad.txt");
                        foreach (KeyValuePair<string, Buttons> selectedkey in SelectedKey)
                        {
                            // Each line is the first letter of the button name and then the
                            // action, e.g. "R ChangePositive" or "A Attack".
                            sw.WriteLine(selectedkey.Value.ToString().Substring(0,1) + " " + selectedkey.Key);
                        }
                        sw.Close();
                        return true;
                    }
                }
            }
            else
            {
                //押されたキーを1フレームだけ読み込む。すでに選択されたキーは追加しない
                for (int i = 0; i < UserInput.Count(); i++)
                {
                    // Buttons that are already assigned are ignored. The break allows one
                    // assignment per frame, so if A and B go down together, only A is taken.
                    if (KeyState[UserInput[i]] == 1 && !SelectedKey.ContainsValue(UserInput[i]))
                    {
                        // For example, after two assignments Action[2] gives "Dash".
                        SelectedKey.Add(Action[SelectedKey.Count], UserInput[i]);
                        break;
                    }
                }
            }
            //画面に文字列を描画
            int row=1,col=1;
            foreach (KeyValuePair<string, Buttons> selectkey in SelectedKey)
            {
                StringManager.SetDrawQueue(col, row, selectkey.Key + " : " + selectkey.Value.ToString());
                row++;
            }
            // Actions not yet assigned are listed with an empty value below the assigned ones.
            for (int i = SelectedKey.Count; i < Action.Count(); i++)
            {
                StringManager.SetDrawQueue(col, row, Action[i] + " : ");
                row++;
            }
            if (SelectedKey.Count == Action.Count())
            {
                // Leaves a blank row before the exit prompt.
                row++;
                StringManager.SetDrawQueue(col+3, row, "Press Any Button To Exit");
                row++;
            }
            return false;
        }
    }
}

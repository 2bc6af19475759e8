/*
 * Interprets tokenized event scripts. Each script maps an event ID to a list of command lines, and
 * each running event is an EventQueue holding its ID, a line cursor and a GoSign run flag. Callers
 * queue events with InputQueue or resume them with GoSign, then call ProcessEvent. For every queue
 * whose flag is set, ProcessEvent runs lines through ReadLine until a command suspends the queue,
 * a "return" or the last line finishes it, or a "loadevent" is read. Commands ending in WAIT hand
 * the queue to the object doing the work and clear its flag, so it stays idle until GoSign is set
 * again. A loadevent swaps in the named script merged with the PRESET events, runs its INIT at
 * once and places the player beside the arrival trigger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework;

using GALVOTEC.Resource;
using GALVOTEC.Token;
using GALVOTEC.Input;

namespace GALVOTEC
{
    static class EventManager
    {
        /// <summary>
        /// Script whose EventDict every queue indexes by its own ID. It is replaced by LoadScript
        /// and is null until LoadScript first runs, so no queue may run before then.
        /// </summary>
        private static EventScript CurrentScript;
        /// <summary>
        /// Events currently running or waiting, in the order they were added. ProcessEvent visits
        /// them in that order on each call, so within one call an earlier queue's lines run before
        /// a later one's.
        /// </summary>
        private static LinkedList<EventQueue> QueueList;
        /// <summary>
        /// Starts with empty queue lists and no pending map change. No script is loaded here.
        /// </summary>
        static EventManager()
        {
            QueueList = new LinkedList<EventQueue>();
            InternalQueueList = new LinkedList<EventQueue>();
            LoadEventQueue = null;
        }

        /// <summary>
        /// Name of the loaded script. The lostparts command compares it to decide on the
        /// opening-only jump. Reading it before any LoadScript throws, because CurrentScript is
        /// still null.
        /// </summary>
        public static string CurrentEventScriptName
        {
            get{return CurrentScript.Name;}
        }
        /// <summary>
        /// Starts an event by appending a new queue for that ID. Do not call this from inside
        /// ReadLine: ProcessEvent is then enumerating QueueList, and changing a LinkedList during
        /// foreach throws InvalidOperationException. Script commands use InputInternalQueue
        /// instead.
        /// </summary>
        public static void InputQueue(string id)
        {
            QueueList.AddLast(new EventQueue(id));
        }

        /// <summary>
        /// Holds events requested while ProcessEvent is walking QueueList. They are appended to
        /// QueueList at the end of ProcessEvent, so they first run on the following call.
        /// </summary>
        private static LinkedList<EventQueue> InternalQueueList;
        public static void InputInternalQueue(string id)
        {
            InternalQueueList.AddLast(new EventQueue(id));
        }
        /// <summary>
        /// Resumes a suspended event by setting the flag on the first queue with that ID only. If
        /// two queues share an ID, the later one is left as it is, and an unknown ID changes
        /// nothing.
        /// </summary>
        public static void GoSign(string id)
        {
            foreach (var each in QueueList)
            {
                if (each.ID == id)
                {
                    each.GoSign = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Replaces the current script, adds the PRESET events to it and queues its INIT event.
        /// Queues already in QueueList keep their IDs and cursors, which would then index the new
        /// script; ProcessEvent clears QueueList before calling this during a map change.
        /// </summary>
        public static void LoadScript(string name)
        {
            CurrentScript = new EventScript(name);

            LoadPresetScript();

            // INIT is queued for every loaded script, so each script needs an INIT event by the
            // time ProcessEvent runs.
            InputQueue("INIT");
        }
        /// <summary>
        /// Copies every event of the PRESET script into the current script under the same ID, so
        /// preset events can be queued from whichever script is loaded.
        /// </summary>
        private static void LoadPresetScript()
        {
            EventScript PresetScript = new EventScript("PRESET");
            foreach(var each in PresetScript.EventDict)
            {
                CurrentScript.EventDict.Add(each.Key, each.Value);
            }
        }
        /// <summary>
        /// Runs one step of the event system. For each queue with GoSign set, it runs lines until
        /// ReadLine returns false, the queue finishes, or a loadevent is pending. Finished queues
        /// are collected and removed only after the loop, because QueueList cannot change while it
        /// is being enumerated. A pending loadevent then performs the map change, and queues
        /// requested during the step are appended last.
        /// </summary>
        public static void ProcessEvent()
        {
            LinkedList<EventQueue> ReleaseList = new LinkedList<EventQueue>();

            foreach (var each in QueueList)
            {
                while (each.GoSign)
                {
                    // ReadLine gets a copy of the cursor by ref so that if, else and fileexist can
                    // jump it. The jump is stored only if no loadevent was read.
                    int index = each.Index;
                    // A false result suspends the queue after this line. The cursor is still
                    // advanced below, so the waiting command is not run again when the queue
                    // resumes.
                    each.GoSign = ReadLine(CurrentScript, each, ref index);

                    if (LoadEventQueue != null)
                    {
                        // The cursor is left untouched because this queue is discarded with the
                        // rest of QueueList during the map change.
                        break;
                    }

                    each.Index = index;

                    // The pre-increment advances the cursor to the next line and tests the new
                    // value, so a "return" line or the end of the event's lines releases the queue.
                    if (CurrentScript.EventDict[each.ID][each.Index][0] == "return" || ++each.Index >=  CurrentScript.EventDict[each.ID].Count)
                    {
                        // INIT is exempt because the map change runs the new script's INIT inside
                        // a nested ProcessEvent before placing the player. Clearing the distance
                        // there would lose the offset the placement uses.
                        if (each.ID != "INIT")
                        {
                            LoadEventDistance = new Vector2(0, 0);
                        }
                        ReleaseList.AddLast(each);
                        break;
                    }

                }
                // No other queue runs a line on the old map once a "loadevent" has been read.
                if (LoadEventQueue != null)
                {
                    break;
                }
            }
            if (LoadEventQueue != null)
            {
                // Every running event belongs to the old script, so all of them and their pending
                // releases are dropped at once rather than removed one by one.
                QueueList.Clear();
                ReleaseList.Clear();

                PrepareFloorChange();
                // LoadEventQueue[1] names the next script. After the clear above, LoadScript
                // leaves INIT as the only entry in QueueList.
                LoadScript(LoadEventQueue[1]);

                //position
                string newEventID = LoadEventQueue[2];
                // side records which edge of the departure trigger the player crossed. A trigger
                // wider than tall compares Y, otherwise X. It stays "e" when no trigger has the
                // issuing queue's ID.
                string side = "e";
                // The side is found only when a trigger's ID equals the ID of the event that
                // issued loadevent.
                foreach (var each in TokenManager.TriggerList)
                {
                    if (each.ID == LoadEventQueue[0])
                    {
                        if (each.Size.X > each.Size.Y)
                        {
                            // Pos.Y minus half the player's height, compared with the trigger's Y.
                            // For example, a player at Y 300 with height 40 against a trigger at Y
                            // 250 gives 280 > 250, so "n"; with the trigger at Y 290, it gives
                            // "s".
                            if (TokenManager.Player.Pos.Y - TokenManager.Player.Size.Y / 2 > each.Pos.Y)
                            {
                                side = "n";
                            }
                            else
                            {
                                side = "s";
                            }

                        }
                        else
                        {
                            // A tall trigger compares X only: a player X greater than the
                            // trigger's X gives "w", and an equal or smaller X gives "e".
                            if (TokenManager.Player.Pos.X > each.Pos.X)
                            {
                                side = "w";
                            }
                            else
                            {
                                side = "e";
                            }
                        }
                        break;
                    }
                }

                // LoadEventQueue[0] holds the ID of the queue that issued loadevent, so only a
                // change issued by the GAMESTART event frees the opening textures.
                if (LoadEventQueue[0] == "GAMESTART")
                {
                    DisposeOpeningResources();
                }

                // Cleared before recursing so the nested ProcessEvent does not treat the old
                // request as a new map change. The nested call runs the new script's INIT lines
                // right away, so the player is placed afterwards against the triggers present once
                // INIT has run.
                LoadEventQueue = null;
                ProcessEvent();

                // Finds the arrival trigger named by LoadEventQueue[2]. If none has that ID, the
                // player is not moved and LoadEventDistance keeps its value.
                foreach (var each in TokenManager.TriggerList)
                {
                    if (each.ID == newEventID)
                    {
                        // Starts at the arrival trigger's Pos. "n" and "s" add
                        // LoadEventDistance.X, "e" and "w" add its Y, and the other axis moves by
                        // the player's size. For example, with the trigger at (100, 200), player
                        // size (32, 48) and distance (10, 0), "s" gives (110, 248) and "w" gives
                        // (84, 200).
                        Vector2 newPlayerPos = each.Pos;
                        switch (side)
                        {
                            case "n":
                                newPlayerPos += new Vector2(LoadEventDistance.X, 0);
                                break;
                            case "s":
                                newPlayerPos += new Vector2(LoadEventDistance.X, TokenManager.Player.Size.Y);
                                break;
                            case "e":
                                newPlayerPos += new Vector2(TokenManager.Player.Size.X / 2, LoadEventDistance.Y);
                                break;
                            case "w":
                                newPlayerPos += new Vector2(-TokenManager.Player.Size.X / 2, LoadEventDistance.Y);
                                break;
                        }
                        TokenManager.Player.SetPosByEventScript(newPlayerPos.X, newPlayerPos.Y);

                        // Arriving from "n" adds a jump unless the player is in water.
                        if (side == "n" && TokenManager.Player.IsInWater == false)
                        {
                            TokenManager.Player.JumpByEvent();
                        }
                        // Recreates the charge effect while a charge is still in progress, and
                        // calls ReturnOfRocketPunch while the player is waiting for one.
                        if (TokenManager.Player.IsCharging && TokenManager.Player.IsChargeCompleted == false)
                        {
                            TokenManager.Player.CreateChargeEffect();
                        }

                        if (TokenManager.Player.IsWaitingForReturnOfRocketPunch)
                        {
                            TokenManager.Player.ReturnOfRocketPunch();
                        }

                        // Reset only after use, so the next map change starts from zero.
                        LoadEventDistance = new Vector2();
                        break;
                    }
                }
            }


            // Deferred removal of finished queues. After a map change ReleaseList was cleared, so
            // nothing is removed here.
            foreach (var each in ReleaseList)
            {
                QueueList.Remove(each);
            }

            // Queues added through InputInternalQueue join QueueList here and first run on the
            // next call. After a nested ProcessEvent this list is already empty.
            foreach (var each in InternalQueueList)
            {
                QueueList.AddLast(each);
            }
            InternalQueueList.Clear();
        }

        /// <summary>
        /// Frees the textures that only the opening uses. It runs when the GAMESTART event changes
        /// script, so no later drawing may use these images.
        /// </summary>
        private static void DisposeOpeningResources()
        {
            ImgManager.DisposeTexture(ImgName.titlelogo);
            ImgManager.DisposeTexture(ImgName.logo);
            ImgManager.DisposeTexture(ImgName.op_house);
            ImgManager.DisposeTexture(ImgName.op_tree);
            ImgManager.DisposeTexture(ImgName.op_rain);
            ImgManager.DisposeTexture(ImgName.op_thunder);
            ImgManager.DisposeTexture(ImgName.op_grass);
            ImgManager.DisposeTexture(ImgName.op_croud);
            ImgManager.DisposeTexture(ImgName.op_raindrop);
            ImgManager.DisposeTexture(ImgName.op_dullahan_stay);
            ImgManager.DisposeTexture(ImgName.op_dullahan_stand);
            ImgManager.DisposeTexture(ImgName.op_tower);

            ImgManager.DisposeTexture(ImgName.op_righthand);
            ImgManager.DisposeTexture(ImgName.op_lefthand);
            ImgManager.DisposeTexture(ImgName.op_rightfoot);
            ImgManager.DisposeTexture(ImgName.op_leftfoot);
            ImgManager.DisposeTexture(ImgName.op_body);
            ImgManager.DisposeTexture(ImgName.op_head);

            ImgManager.DisposeTexture(ImgName.op_ase);
            ImgManager.DisposeTexture(ImgName.op_ex);
            ImgManager.DisposeTexture(ImgName.op_press);
        }

        /// <summary>
        /// Offset of the player along the arrival edge, read by the placement in ProcessEvent. It
        /// is zeroed after placement and whenever a non-INIT event finishes. Every assignment in
        /// this class sets it to zero.
        /// </summary>
        public static Vector2 LoadEventDistance;
        /// <summary>
        /// The pending loadevent line, or null when no map change is pending. Element 0 is the
        /// issuing queue's ID, 1 the next script's name and 2 the arrival trigger's ID.
        /// </summary>
        private static string[] LoadEventQueue;
        /// <summary>
        /// Resets map-bound state before a new script loads. Dropping Dark and Thunder makes
        /// getdark and thunder build new instances on the next map.
        /// </summary>
        public static void PrepareFloorChange()
        {
            TokenManager.Dark = null;
            TokenManager.Thunder = null;
            TokenManager.Camera.ResetEventOrder();
            TokenManager.Player.PrepareFloorChange();
        }

        /// <summary>
        /// Runs the command at queue.Index and returns whether the queue should go straight on to
        /// its next line. Commands with a WAIT token pass the queue to the object doing the work
        /// and return false; without WAIT they pass null and the queue continues. Unknown words,
        /// endif included, do nothing and return true.
        /// </summary>
        private static bool ReadLine(EventScript script, EventQueue queue, ref int index)
        {
            // Command[0] is the command word and the rest are its arguments. Numbers are parsed
            // with Convert, so a malformed or out-of-range value throws.
            string[] Command = script.EventDict[queue.ID][queue.Index];
            switch (Command[0])
            {
                #region 基本

                // return and end do nothing here. ProcessEvent releases a queue on a return line,
                // while end just continues to the next line.
                case "return":
                    break;

                case "end":
                    break;

                // Always suspends. The WaitEventCounter receives the queue and the Int16 count
                // from Command[1].
                case "wait":
                    {
                        TokenManager.ActuatorList.AddLast(new WaitEventCounter(queue, Convert.ToInt16(Command[1])));
                        return false;
                    }

                // Command is the script's own array, so element 0 is overwritten in place with the
                // issuing queue's ID, which ProcessEvent uses to find the departure trigger.
                // Returning true does not advance the cursor, because ProcessEvent stops as soon
                // as LoadEventQueue is set.
                case "loadevent":
                    {
                        LoadEventQueue = Command;
                        LoadEventQueue[0] = queue.ID;
                    }
                    break;

                case "loadmap":
                    {
                        // Clears the current map's tokens before loading the map named by
                        // Command[1].
                        TokenManager.ClearForMoveMap();

                        MapLoader.Load(Command[1]);
                        break;
                    }

                case "flagon":
                    {
                        Flags.FlagDict[Command[1]] = true;
                        break;
                    }

                case "flagoff":
                    {
                        Flags.FlagDict[Command[1]] = false;
                        break;
                    }

                // All three branch commands only adjust the cursor; CalcNewIndex decides whether
                // lines are skipped.
                case "if":
                    {
                        CalcNewIndex(script, queue, ref index);
                        break;
                    }

                case "else":
                    {
                        CalcNewIndex(script, queue, ref index);
                        break;
                    }

                case "fileexist":
                    {
                        CalcNewIndex(script, queue, ref index);
                        break;
                    }

                // Only the first actuator with a matching ID is run. With WAIT as the third token
                // it receives the queue and the queue suspends. If nothing matches, the line does
                // nothing and the queue goes on.
                case "run":
                    {
                        foreach (var each in TokenManager.ActuatorList)
                        {
                            if (each.ID == Command[1])
                            {
                                if (Command.Count() == 3 && Command[2] == "WAIT")
                                {
                                    each.Run(queue);
                                    return false;
                                }
                                each.Run(null);
                                break;
                            }
                        }
                        break;
                    }

                case "inputlock":
                    {
                        KeyManager.InputLock();
                        break;
                    }

                case "inputunlock":
                    {
                        KeyManager.InputUnlock();
                        break;
                    }

                case "waitstartbutton":
                    {
                        KeyManager.InputUnlockForStart(Command[1]);
                        break;
                    }

                case "camlock":
                    {
                        TokenManager.Camera.Lock();
                        break;
                    }

                case "camunlock":
                    {
                        TokenManager.Camera.Unlock();
                        break;
                    }

                // WAIT must be exactly the fifth token. Any other fifth token or token count
                // passes null and leaves the queue running.
                case "cammove":
                    {
                        EventQueue Queue;
                        if (Command.Count() == 5 && Command[4] == "WAIT")
                        {
                            Queue = queue;
                        }
                        else
                        {
                            Queue = null;
                        }

                        TokenManager.Camera.SetTargetPos(Queue, new Vector2(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2])), Convert.ToSingle(Command[3]));

                        if (Queue != null)
                        {
                            return false;
                        }
                        break;
                    }

                case "bgm":
                    {
                        SoundManager.PlayBGM(Command[1], Convert.ToInt16(Command[2]));
                        break;
                    }

                case "bgmoff":
                    {
                        SoundManager.StopBGM(Convert.ToInt16(Command[1]));
                        break;
                    }

                case "se":
                    {
                        SoundManager.PlaySE(Command[1]);
                        break;
                    }

                #endregion

                #region TOKEN GENERATOR
                // Searches the player, then triggers, enemies, items and particles, in that order.
                // Only the first token with ID Command[1] gets the animation order. WAIT is the
                // fifth token.
                case "anime":
                    {
                        LinkedList<Token.Token> deck = new LinkedList<Token.Token>();
                        deck.AddLast(TokenManager.Player);
                        foreach (var each in TokenManager.TriggerList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.EnemyList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ItemList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ParticleList)
                        {
                            deck.AddLast(each);
                        }

                        foreach (var each in deck)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 5 && Command[4] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetAnimeOrder(Queue, Command[2], Convert.ToInt16(Command[3]));

                                if (Queue != null)
                                {
                                    return false;
                                }
                                break;
                            }
                        }
                        break;
                    }

                // Runs the effect of the first item whose ID matches; later items with the same ID
                // are left alone.
                case "get":
                    {
                        foreach (var each in TokenManager.ItemList)
                        {
                            if (each.ID == Command[1])
                            {
                                each.RunEffect();
                                break;
                            }
                        }
                        break;
                    }

                // move searches enemies, items and particles only, so the player and triggers are
                // never moved by it. WAIT is the sixth token, after the ID and three numbers.
                case "move":
                    {
                        LinkedList<Token.Token> deck = new LinkedList<Token.Token>();
                        foreach (var each in TokenManager.EnemyList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ItemList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ParticleList)
                        {
                            deck.AddLast(each);
                        }

                        foreach (var each in deck)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 6 && Command[5] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetMoveOrder(Queue, new Vector2(Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3])), Convert.ToSingle(Command[4]));

                                if (Queue != null)
                                {
                                    return false;
                                }
                                break;
                            }
                        }
                        break;
                    }

                // Same lookup lists and WAIT rule as move, but calls SetAbsMoveOrder on the first
                // match.
                case "absmove":
                    {
                        LinkedList<Token.Token> deck = new LinkedList<Token.Token>();
                        foreach (var each in TokenManager.EnemyList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ItemList)
                        {
                            deck.AddLast(each);
                        }
                        foreach (var each in TokenManager.ParticleList)
                        {
                            deck.AddLast(each);
                        }

                        foreach (var each in deck)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 6 && Command[5] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetAbsMoveOrder(Queue, new Vector2(Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3])), Convert.ToSingle(Command[4]));

                                if (Queue != null)
                                {
                                    return false;
                                }
                                break;
                            }
                        }
                        break;
                    }

                // walk searches the player first, then enemies. Command[4] is passed as a string,
                // and WAIT is the sixth token.
                case "walk":
                    {
                        LinkedList<Token.Actor> deck = new LinkedList<Token.Actor>();
                        deck.AddLast(TokenManager.Player);
                        foreach (var each in TokenManager.EnemyList)
                        {
                            deck.AddLast(each);
                        }

                        foreach (var each in deck)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 6 && Command[5] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetWalkOrder(Queue, Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4]);

                                if (Queue != null)
                                {
                                    return false;
                                }
                                break;
                            }
                        }
                        break;
                    }

                    
                // Only six- or seven-token lines create a particle; any other count adds nothing
                // and the queue goes on.
                case "particle":
                    {
                        //ParticleListに大量の引数を渡してParticleをadd

                        if (Command.Count() == 6)
                        {
                            TokenManager.ParticleList.AddLast(new Particle(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5]));
                        }
                        else if (Command.Count() == 7)
                        {
                            TokenManager.ParticleList.AddLast(new Particle(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5], Command[6]));
                        }
                        break;

                    }
                // The absolute variants pass true after the two string arguments. The eleven-token
                // form adds three floats and two Int16 values. Any count other than six, seven or
                // eleven adds nothing.
                case "absparticle":
                    {
                        //ParticleListに大量の引数を渡してParticleをadd

                        if (Command.Count() == 6)
                        {
                            TokenManager.ParticleList.AddLast(new Particle(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5], true));
                        }
                        else if (Command.Count() == 7)
                        {
                            TokenManager.ParticleList.AddLast(new Particle(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5], true, Command[6]));
                        }
                        else if (Command.Count() == 11)
                        {
                            TokenManager.ParticleList.AddLast(new Particle(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5], true, Convert.ToSingle(Command[6]), Convert.ToSingle(Command[7]), Convert.ToSingle(Command[8]), Convert.ToInt16(Command[9]), Convert.ToInt16(Command[10])));
                        }
                        break;

                    }


                // Calls Die on every particle with the ID, not just the first.
                case "delete":
                    {
                        foreach (var each in TokenManager.ParticleList)
                        {
                            if (each.ID == Command[1])
                            {
                                each.Die();
                            }
                        }
                        break;

                    }

                // Expects seven tokens: three floats, two strings and an Int16.
                case "grass":
                    {
                        TokenManager.ParticleList.AddLast(new Grass(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), Command[4], Command[5], Convert.ToInt16(Command[6])));
                        break;
                    }

                #endregion

                #region その他
                // When data.txt is absent, it is built from flag.txt by writing the second
                // comma-separated field of each line, one per line; for example, a line "A,B"
                // writes "B". A line with no comma throws IndexOutOfRangeException. After the
                // flags load, the player is rebuilt at (0, 0) and revived.
                case "loaddata":
                    {
                        if (!File.Exists("script/data.txt"))
                        {
                            StreamWriter sw = new StreamWriter("script/data.txt");
                            StreamReader sr = new StreamReader("script/flag.txt");
                            String line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] fields = line.Split(',');

                                sw.WriteLine(fields[1]);
                            }
                            sr.Close();
                            sw.Close();
                        }

                        Flags.LoadSaveData("script/data.txt", "script/flag.txt");
                        TokenManager.Player = new Player(0f, 0f);
                        TokenManager.Player.Revive();
                        break;
                    }

                case "savedata":
                    {
                        // Uses the same two paths that loaddata reads.
                        Flags.SaveData("script/data.txt", "script/flag.txt");
                        break;
                    }

                case "gaugeon":
                    {
                        Game1.DrawGauge = true;
                        break;
                    }

                case "gaugeoff":
                    {
                        Game1.DrawGauge = false;
                        break;
                    }

                #endregion

                #region 黒背景
                // fadein and fadeout each add a new Fade actuator, differing only in the boolean.
                // WAIT is the third token.
                case "fadein":
                    {
                        EventQueue Queue;
                        if (Command.Count() == 3 && Command[2] == "WAIT")
                        {
                            Queue = queue;
                        }
                        else
                        {
                            Queue = null;
                        }

                        TokenManager.ActuatorList.AddLast(new Fade(Queue, Convert.ToInt16(Command[1]), true));

                        if (Queue != null)
                        {
                            return false;
                        }
                        break;
                    }

                case "fadeout":
                    {
                        EventQueue Queue;
                        if (Command.Count() == 3 && Command[2] == "WAIT")
                        {
                            Queue = queue;
                        }
                        else
                        {
                            Queue = null;
                        }

                        TokenManager.ActuatorList.AddLast(new Fade(Queue, Convert.ToInt16(Command[1]), false));

                        if (Queue != null)
                        {
                            return false;
                        }
                        break;
                    }

                // A single Dark is created on first use on a map and reused afterwards;
                // PrepareFloorChange drops it.
                case "getdark":
                    {
                        if (TokenManager.Dark == null)
                        {
                            TokenManager.Dark = new Dark();
                        }
                        TokenManager.ActuatorList.AddLast(TokenManager.Dark);

                        EventQueue Queue;
                        if (Command.Count() == 3 && Command[2] == "WAIT")
                        {
                            Queue = queue;
                        }
                        else
                        {
                            Queue = null;
                        }

                        // The same Dark is appended to ActuatorList on every getdark line before
                        // its order is given. This passes true, and getlight passes false.
                        TokenManager.Dark.Order(Queue, Convert.ToInt16(Command[1]), true);

                        if (Queue != null)
                        {
                            return false;
                        }
                        break;
                    }

                // Precondition: getdark must have run since the last PrepareFloorChange, because
                // TokenManager.Dark is used here without a null check.
                case "getlight":
                    {
                        EventQueue Queue;
                        if (Command.Count() == 3 && Command[2] == "WAIT")
                        {
                            Queue = queue;
                        }
                        else
                        {
                            Queue = null;
                        }

                        TokenManager.Dark.Order(Queue, Convert.ToInt16(Command[1]), false);

                        if (Queue != null)
                        {
                            return false;
                        }
                        break;
                    }

                #endregion

                #region トラップ
                // Every trigger with that ID is cast to Hole, so the ID must name only Hole
                // triggers or the cast throws InvalidCastException.
                case "hole":
                    {
                        foreach (var each in TokenManager.TriggerList)
                        {
                            if (each.ID == Command[1])
                            {
                                Hole hole = (Hole)each;
                                hole.RunByEvent();
                            }
                        }
                        break;
                    }
                #endregion

                case "revive":
                    {
                        TokenManager.Player.Revive();
                        break;
                    }

                #region 天気
                case "rain":
                    {
                        TokenManager.ParticleList.AddLast(new Rain());
                        break;
                    }

                case "rainstop":
                    {
                        // Calls Die on every Rain particle, whatever its ID.
                        foreach (var each in TokenManager.ParticleList)
                        {
                            if (each is Rain)
                            {
                                each.Die();
                            }
                        }
                        break;
                    }

                // Only one Thunder exists per map. It is created and added to ParticleList the
                // first time, and each later thunder line only calls Flash on it.
                case "thunder":
                    {
                        if (TokenManager.Thunder == null)
                        {
                            TokenManager.Thunder = new Thunder();
                            TokenManager.ParticleList.AddLast(TokenManager.Thunder);
                        }
                        TokenManager.Thunder.Flash();
                        break;

                    }
                #endregion

                // Every particle with the ID gets the fade order. With WAIT as the fourth token,
                // the method returns at the first match, so later matches get no order.
                case "fadeparticle":
                    {
                        foreach (var each in TokenManager.ParticleList)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 4 && Command[3] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetFade(Queue, Convert.ToInt16(Command[2]), true);

                                if (Queue != null)
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }

                #region BOSS
                // Turns off five part flags, leaves RIGHTHAND as it was, and sets the HandOnly
                // state. The fixed jump by (-12, -30) happens only when the loaded script is
                // OPENING.
                case "lostparts":
                    {
                        Flags.FlagDict["HEAD"] = false;
                        Flags.FlagDict["BODY"] = false;
                        Flags.FlagDict["LEFTHAND"] = false;
                        Flags.FlagDict["LEFTFOOT"] = false;
                        Flags.FlagDict["RIGHTFOOT"] = false;
                        TokenManager.Player.SetState(PlayerState.HandOnly);

                        if (CurrentEventScriptName == "OPENING")
                        {
                            TokenManager.Player.JumpByEvent(new Vector2(-12, -30));
                        }
                        break;
                    }

                case "bgmresume":
                    {
                        SoundManager.ResumeBGM();
                        break;
                    }

                case "bgmpause":
                    {
                        SoundManager.PauseBGM();
                        break;
                    }

                // Command[1] picks the boss: 0 adds a Tara and 1 adds a Dulla, passing Command[2]
                // and Command[3] as floats. Any other number adds nothing.
                case "boss":
                    {
                        switch (Convert.ToInt16(Command[1]))
                        {
                            case 0:
                                TokenManager.EnemyList.AddLast(new Tara(Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), false));
                                break;
                            case 1:
                                TokenManager.EnemyList.AddLast(new Dulla(Convert.ToSingle(Command[2]), Convert.ToSingle(Command[3]), false));
                                break;
                        }
                        break;

                    }
                #endregion

                // Builds a fresh player at the PLAYER_X and PLAYER_Y constants, turns all six part
                // flags on, sets the All state and resets the gauge.
                case "init_player":
                    {
                        TokenManager.Player = new Player(Constants.ConstDict["PLAYER_X"], Constants.ConstDict["PLAYER_Y"]);
                        Flags.FlagDict["RIGHTHAND"] = true;
                        Flags.FlagDict["LEFTHAND"] = true;
                        Flags.FlagDict["RIGHTFOOT"] = true;
                        Flags.FlagDict["LEFTFOOT"] = true;
                        Flags.FlagDict["BODY"] = true;
                        Flags.FlagDict["HEAD"] = true;
                        TokenManager.Player.SetState(PlayerState.All);

                        Gauge.Initialize();
                        break;
                    }

                // Disposes the textures of every Tara in EnemyList; the enemies themselves stay in
                // the list.
                case "disposeTara":
                    {
                        foreach (var each in TokenManager.EnemyList)
                        {
                            if (each is Tara)
                            {
                                Tara tara = (Tara)each;
                                tara.DisposeTexture();
                            }
                        }
                        break;
                    }

                case "setdepth":
                    {
                        // Applies the depth to every water token with the ID.
                        foreach (var each in TokenManager.WaterList)
                        {
                            if (each.ID == Command[1])
                            {
                                each.SetDepth(Convert.ToInt16(Command[2]));
                            }
                        }
                        break;
                    }

                // Like fadeparticle: every matching water token gets the order, unless WAIT is the
                // fifth token, in which case the method returns at the first match.
                case "adddepth":
                    {
                        foreach (var each in TokenManager.WaterList)
                        {
                            if (each.ID == Command[1])
                            {
                                EventQueue Queue;
                                if (Command.Count() == 5 && Command[4] == "WAIT")
                                {
                                    Queue = queue;
                                }
                                else
                                {
                                    Queue = null;
                                }

                                each.SetChangeDepthOrder(Queue, Convert.ToInt16(Command[2]), Convert.ToSingle(Command[3]));

                                if (Queue != null)
                                {
                                    return false;
                                }
                            }
                        }
                        break;
                    }

                // Toggles every water flow with the ID.
                case "toggleflow":
                    {
                        foreach (var each in TokenManager.WaterFlowList)
                        {
                            if (each.ID == Command[1])
                            {
                                each.Toggle();
                            }
                        }
                        break;
                    }

                case "keyevent":
                    {
                        int firstCount = 0;
                        int secondCount = 0;
                        // Counts true flags whose keys contain each substring. firstCount counts
                        // matches of Command[1] and secondCount counts matches of Command[2].
                        foreach (var each in Flags.FlagDict)
                        {
                            if (each.Key.Contains(Command[1]))
                            {

                                if (each.Value)
                                {
                                    firstCount++;
                                }
                            }
                            if (each.Key.Contains(Command[2]))
                            {
                                if (each.Value)
                                {
                                    secondCount++;
                                }
                            }
                        }
                        // With 4 tokens, the event Command[3] is queued when fewer than 3
                        // Command[1] flags are on and secondCount exceeds firstCount. With 5 tokens,
                        // firstCount must equal Command[4]-1 instead. For example, Command[4]=2
                        // needs exactly one Command[1] flag on and at least two Command[2] flags.
                        if (Command.Count() == 4)
                        {
                            if (firstCount < 3 && secondCount > firstCount)
                            {
                                // Uses InputInternalQueue rather than InputQueue because
                                // ProcessEvent is enumerating QueueList while this runs.
                                InputInternalQueue(Command[3]);
                            }
                        }
                        else
                        {
                            if (firstCount == Convert.ToInt16(Command[4]) - 1 && secondCount > firstCount)
                            {
                                InputInternalQueue(Command[3]);
                            }
                        }
                        break;
                    }

                case "dulla_start":
                    {
                        // Starts battle mode on every Dulla in EnemyList.
                        foreach (var each in TokenManager.EnemyList)
                        {
                            if (each is Dulla)
                            {
                                (each as Dulla).StartBatleMode();
                            }
                        }
                        break;
                    }

                case "tree_event":
                    {
                        TokenManager.ParticleList.AddLast(new TreeEventController(Convert.ToSingle(Command[1]), Convert.ToSingle(Command[2])));
                        break;
                    }
            }

            // Reached by every command that does not suspend, unknown words included.
            return true;
        }

        /// <summary>
        /// Moves index for if, else and fileexist lines. Take script lines at indexes 5 to 9: if A,
        /// flagon X, else, flagoff X, endif. With A off, index stops at 7 and ProcessEvent steps to
        /// 8. With A on, index 6 runs, the else at 7 skips to 9, and the queue continues at 10.
        /// </summary>
        private static void CalcNewIndex(EventScript script, EventQueue queue, ref int index)
        {
            string[] Command = script.EventDict[queue.ID][queue.Index];

            // The arguments after the command word, copied only by the branches that read them.
            string[] clone = new string[Command.Count() - 1];
            switch (Command[0])
            {
                case ("if"):
                    {
                        // Tokens are joined with no separator, so a condition split across tokens
                        // such as "A", "&&", "!B" becomes "A&&!B". A true result returns with
                        // index unchanged, so the next line runs.
                        Array.Copy(Command, 1, clone, 0, Command.Count() - 1);
                        if (EvaluateIfStatement(string.Concat(clone)))
                        {
                            return;
                        }
                        break;
                    }

                case ("else"):
                    {
                        // An else is reached only by running to the end of its if branch, so it
                        // always skips to the endif.
                        break;
                    }

                case ("fileexist"):
                    {
                        Array.Copy(Command, 1, clone, 0, Command.Count() - 1);
                        // The name in Command[1] is looked up under the script folder; if the file
                        // exists, the following lines run.
                        if (File.Exists("script/" + Command[1]))
                        {
                            return;
                        }
                        break;
                    }
            }


            // Skip forward to the matching branch point: depth counts open if/fileexist blocks, nested
            // ones raise it, endif lowers it, and an else ends the skip only at depth 1 (the else
            // of this block). On return index points at that else or endif, and ProcessEvent's
            // increment steps past it. Running off the list without a match throws.
            int depth = 1;
            while (depth != 0)
            {
                index++;
                switch (script.EventDict[queue.ID][index][0])
                {
                    case "if":
                        {
                            depth++;
                            break;
                        }
                    case "fileexist":
                        {
                            depth++;
                            break;
                        }
                    case "else":
                        {
                            // An else inside a nested block leaves depth unchanged; only endif
                            // closes nested levels.
                            if (depth == 1)
                            {
                                depth--;
                            }
                            break;
                        }
                    case "endif":
                        {
                            depth--;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Evaluates a condition built from flag names, !, parentheses, &amp;&amp; and ||. It
        /// splits at the first &amp;&amp; or || outside parentheses and evaluates both sides
        /// recursively, with no precedence between the two: "A||B&amp;&amp;C" acts as
        /// A||(B&amp;&amp;C), and "A&amp;&amp;B||C" as A&amp;&amp;(B||C). Without a top-level
        /// operator, it strips outer parentheses, applies a leading !, or reads a single flag.
        /// </summary>
        private static bool EvaluateIfStatement(string statement)
        {
            //statementの最初と最後に()があったら外す
            //もう一回EVALUATEに渡して判定する。

            int position = 0;
            int depth = 0;
            // depth counts the parentheses still open at the current character. Only operators
            // seen at depth 0 split the statement.
            for (int i = 0; i < statement.Length; i++)
            {
                char c = statement[i];
                switch (c)
                {
                    case '(':
                        {
                            depth++;
                            break;
                        }
                    case ')':
                        {
                            depth--;
                            break;
                        }
                }


                if (depth == 0)
                {
                    // The character must be doubled, so a single & or | never splits; in "A&&B"
                    // the split is at index 1.
                    if (statement[i] == '&' && statement[i + 1] == statement[i])
                    {
                        position = i;
                        break;
                    }
                    else if (statement[i] == '|' && statement[i + 1] == statement[i])
                    {
                        position = i;
                        break;
                    }
                }
            }
            // position keeps 0 when no top-level operator was found.
            if (position == 0)
            {
                // Outer parentheses are removed only here, where no top-level operator was found,
                // so "(A)&&(B)" is split at its operator and "(A&&B)" is evaluated as "A&&B".
                if (statement[0] == '(' && statement[statement.Length - 1] == ')')
                {
                    return EvaluateIfStatement(statement.Substring(1, statement.Length - 2));
                }
                // A leading ! with no top-level operator negates the rest, so "!(A||B)" is true
                // only when both flags are off.
                if (statement[0] == '!')
                {
                    return !EvaluateIfStatement(statement.Substring(1));
                }

                // By this point the statement does not start with !, so a bare name yields its
                // flag's value from Flags.FlagDict.
                if (Flags.FlagDict[statement.Trim('!')] && statement[0] != '!' || Flags.FlagDict[statement.Trim('!')] == false && statement[0] == '!')
                {
                    return true;
                }

                return false;
            }
            else
            {
                switch (statement[position])
                {
                    case ('&'):
                        {
                            // C# && and || short-circuit, so the right side and its flag lookups
                            // are skipped when the left side already decides the result.
                            if (EvaluateIfStatement(statement.Substring(0, position)) && EvaluateIfStatement(statement.Substring(position + 2)))
                            {
                                return true;
                            }
                            break;
                        }

                    case ('|'):
                        {
                            if (EvaluateIfStatement(statement.Substring(0, position)) || EvaluateIfStatement(statement.Substring(position + 2)))
                            {
                                return true;
                            }
                            break;
                        }
                }
            }
            // Reached when the chosen operator's test fails.
            return false;
        }
    }

}

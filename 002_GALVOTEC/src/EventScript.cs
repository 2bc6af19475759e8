/*
 * Loads an event script from script/event/<name>.txt into a dictionary that maps each label to its
 * command lines, each split on single spaces into a string array. A trimmed line ending in ':'
 * opens a new label, and every following non-empty line goes to that label until the next one.
 * EventQueue pairs an ID with a go flag and an Index, starting at true and 0.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GALVOTEC
{
    class EventQueue
    {
        public string ID;
        public bool GoSign
        {
            get
            {
                return mGoSign;
            }
            set
            {
                mGoSign = value;
            }
        }
        public int Index; // event script index
        private bool mGoSign;

        public EventQueue(string id)
        {
            ID = id;
            GoSign = true;
            Index = 0;
        }
    }

    class EventScript
    {
        private string mName;
        private Dictionary<string, List<string[]>> mEventDict;

        public string Name
        {
            get
            {
                return mName;
            }
            private set
            {
                mName = value;
            }
        }

        // event labeled line list
        public Dictionary<string, List<string[]>> EventDict
        {
            get
            {
                return mEventDict;
            }
        }

        /// <summary>
        /// Lines are trimmed of tabs and spaces first, so "move 10 20" becomes {"move","10","20"},
        /// while two spaces in a row yield an empty token. A repeated label makes Dictionary.Add
        /// throw, and a content line must come after some label, because the starting key is never
        /// added.
        /// </summary>
        public EventScript(string name)
        {

            string temp_event = "";
            mEventDict = new Dictionary<string, List<string[]>>();

            // set path
            String Path = "script/event/" + name + ".txt";

            // read script
            StreamReader sr = new StreamReader(Path);
            string eventLine;

            Name = name;

            while ((eventLine = sr.ReadLine()) != null)
            {
                eventLine = eventLine.Trim(new Char[] { '\t', ' ' });
                
                // event label
                if (eventLine.EndsWith(":"))
                {
                    // stop if script is over
                    if (sr.EndOfStream) break;

                    // register eventLine-list to dict
                    mEventDict.Add(temp_event = eventLine.TrimEnd(new Char[] { ':' }), new List<string[]>());
                    continue;
                }

                // given null/empty line
                if (eventLine == "" || eventLine == null) continue;
                
                // add line
                mEventDict[temp_event].Add(eventLine.Split(' '));

                // break if script is over
                if (sr.EndOfStream) break;
            }
            sr.Close();
        }
    }
}

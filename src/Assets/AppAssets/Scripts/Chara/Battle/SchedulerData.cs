/*
 * In-memory form of a scheduler script: an ordered list of commands, each with a frame number, a
 * type, a value string and string options, plus typed accessors for those options. Frame numbers
 * convert to seconds at a fixed 30 frames per second. Scheduler runs commands in list order and
 * only checks the head, so the list is expected in ascending frame order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chara {

    public class SchedulerData {
        /// <summary>
        /// Frames per second used by FrameTime. For example, frame 45 becomes 1.5 s.
        /// </summary>
        private static int FrameCount = 30;

        /// <summary>
        /// Exposes the live list rather than a copy. SchedulerAsset fills it through this property,
        /// and Scheduler copies it into a queue.
        /// </summary>
        public IList<Command> Commands {
            get {
                return this.commands_;
            }
        }

        public SchedulerData() {
        }


        protected List<Command> commands_ = new List<Command> ();

        public class Command {

            /// <summary>
            /// SchedulerAsset maps names to these members by declaration index, so their implicit
            /// values must stay 0 to n-1.
            /// </summary>
            public enum CommandType {
                Anim,
                Effect,
                Sound,
                SoundRandom,
                Call,
                Tween,
                Color,
                Name,
                Yield,
                End
            }

            public int Frame {
                get;
                set;
            }

            public CommandType Type {
                get;
                set;
            }

            public string Value {
                get;
                set;
            }

            public float FrameTime {
                get {
                    return (float)Frame / (float)FrameCount;
                }
            }


            public void AddOption(string key, string value) {
                this.options_.Add(key, value);
            }


            public bool HasOptionKey(string key) {
                return this.options_.ContainsKey(key);
            }


            /// <summary>
            /// Logs and then still indexes the dictionary, so a missing key throws
            /// KeyNotFoundException. Callers check HasOptionKey first.
            /// </summary>
            public string GetOptionValue(string key) {
                if (!options_.ContainsKey(key)) {
                    Common.Debug.LogError("The Option does not have the key");
                }
                return options_[key];
            }

            /// <summary>
            /// On a failed parse, the result after logging is false. The Int and Float variants
            /// return 0, and all three throw on a missing key.
            /// </summary>
            public bool GetOptionValueB(string key) {
                bool result;
                if (!Boolean.TryParse(options_[key], out result)) {
                    Common.Debug.LogError("Option value cannot convert to Bool");
                }
                return result;
            }


            public int GetOptionValueI(string key) {
                int result;
                if (!Int32.TryParse(options_[key], out result)) {
                    Common.Debug.LogError("Option value cannot convert to Int");
                }
                return result;
            }

            /// <summary>
            /// Parses in invariant culture, so 0.5 is read with a dot whatever the device locale.
            /// </summary>
            public float GetOptionValueF(string key) {
                float result;
                if (!float.TryParse(options_[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result)) {
                    Common.Debug.LogError("Option value cannot convert to Float");
                }
                return result;
            }

            /// <summary>
            /// Needs at least three comma-separated parts; extra parts are ignored. The parts are
            /// parsed with the current culture, and fewer than three leave the zero vector after
            /// logging.
            /// </summary>
            public Vector3 GetOptionValueV3(string key) {
                Vector3 result = new Vector3(0f, 0f, 0f);
                string[] values = options_[key].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (values.Length > 2) {
                    result.x = float.Parse(values[0]);
                    result.y = float.Parse(values[1]);
                    result.z = float.Parse(values[2]);
                } else {
                    Common.Debug.LogError("Option value cannot convert to Vector3");
                }
                return result;
            }

            /// <summary>
            /// Keys are unique, so adding the same key twice throws from Dictionary.Add.
            /// </summary>
            protected Dictionary<string, string> options_ = new Dictionary<string, string>();
        }
    }
}

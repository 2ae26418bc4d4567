/*
 * Plays a timed command script for one unit. Begin copies the SchedulerData commands into a queue.
 * Each Update adds deltaTime to the clock and runs, in queue order, every command whose FrameTime
 * has been reached. Animation, colour, tween and sound commands act on the parent unit or the
 * sound manager directly. Function calls, effects, names, yields and ends are reported to
 * listeners through SchedulerMsgEvent with string options. A listener must be attached before
 * Begin, because Yield, Call, Effect and Name raise the event without a null check, and End
 * refuses to finish without one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Common;

namespace Chara {

    /// <summary>
    /// One instance per script run. Type is only read for the log lines built in Update.
    /// </summary>
    public class Scheduler : IManageTarget {

        public enum SchedulerType {
            Unknown = -1,
            Attack,
            Damage,
            Heal,
            Support,
            Protect,
            Skill,
            Dead,
            Appear,
            Disappear,
            Appeal,
            Escape,
            Recover,
            Revive,
            Poison,
            Empty,
        }

        public enum EffectRootType {
            Center,
            Self,
            Target,
            SelfField,
            TargetField
        }

        /// <summary>
        /// Abort is not raised by any code in this class.
        /// </summary>
        public enum SchedulerMsgType {
            CallFunc,
            Yield,
            Effect,
            Name,
            End,
            Abort
        }

        /// <summary>
        /// The meaning of the option array depends on the message type; see each place that raises
        /// it.
        /// </summary>
        public delegate void SchedulerMsgDelegate(Scheduler sender, SchedulerMsgType type, string[] option);

        public SchedulerType Type {
            get;
            set;
        }

        public event SchedulerMsgDelegate SchedulerMsgEvent;

        /// <summary>
        /// Leaves parent and data null. Begin needs data, and the animation, tween and colour
        /// commands need parent.
        /// </summary>
        public Scheduler(): this (null, null) {
        }

        public Scheduler(UnitController parent_, SchedulerData data_) {
            this.parent = parent_;
            this.data = data_;
            isActive = false;
            isPaused = false;
        }

        /// <summary>
        /// Clears the clock, queue, pending command and pause flag, but not isActive, which Begin
        /// and End manage themselves.
        /// </summary>
        public void Reset() {
            currentTime = 0;
            if (commandQueue != null) {
                commandQueue.Clear();
                commandQueue = null;
            }
            nextCommand = null;
            isPaused = false;
        }

        /// <summary>
        /// Always restarts from time 0 with a fresh copy of the command list, so the SchedulerData
        /// itself is never consumed.
        /// </summary>
        public void Begin() {
            Reset();
            commandQueue = new System.Collections.Generic.Queue<SchedulerData.Command>(data.Commands);
            if (commandQueue.Count == 0) {
                // Marking the run active first lets End pass its guard, so an empty script still
                // raises the End message immediately.
                isActive = true;
                End();
                return;
            }
            nextCommand = commandQueue.Dequeue();
            isActive = true;
        }

        public void Pause() {
            isPaused = true;
        }

        public void Resume() {
            isPaused = false;
        }

        /// <summary>
        /// The isActive guard makes repeated calls harmless, so the End message fires at most once
        /// per Begin. Without a listener, it logs and returns before clearing isActive.
        /// </summary>
        public void End() {
            if (isActive) {
                Reset();
                if (SchedulerMsgEvent == null) {
                    Debug.LogError("SchedulerMsgEvent is null");
                    return;
                }

                isActive = false;
                SchedulerMsgEvent(this, SchedulerMsgType.End, new string[0]);
            }
        }

        /// <summary>
        /// While paused, the clock stops. Otherwise every due command runs in the same frame. For
        /// example, with commands at frames 0, 15 and 30 and 0.6 s elapsed, frames 0 and 15 (0.5 s)
        /// run, and frame 30 (1.0 s) waits.
        /// </summary>
        public void Update() {
            if (isPaused) {
                return;
            }

            currentTime += UnityEngine.Time.deltaTime;
            // After Reset or End, nextCommand is null, so an idle scheduler only advances its
            // clock.
            if (nextCommand != null)
                while (nextCommand.FrameTime <= currentTime) {
                    if (DebugConfig.Instance.ShowSchedulerLog) {
                        string str = string.Format("Scheduler:{0} Type:{1} F:{2} Cmd:{3} Val:{4}",
                            this.parent.gameObject.name, this.Type.ToString(), nextCommand.Frame.ToString(), nextCommand.Type.ToString(), nextCommand.Value);
                        Debug.Log(str);
                    }
                    
                    if (Define.EnableActionLog) {
                        // Appends one tab-separated line per executed command, opening and closing
                        // the file each time.
                        using (StreamWriter w1 = new StreamWriter(Define.ActionLogPath, true)) {
                            string str = string.Format("{0}\tT:{1}\tF:{2}\tC:{3}\tV:{4}",
                                this.parent.gameObject.name, this.Type.ToString(), nextCommand.Frame.ToString(), nextCommand.Type.ToString(), nextCommand.Value);
                            w1.Write(str + Environment.NewLine);
                        }
                    }
                    
                    OnCommand(nextCommand);
                    // The command, or a listener reacting to it, may have called End, which nulls
                    // the queue. Stopping here keeps the loop away from that queue.
                    if (!this.isActive) {
                        break;
                    }

                    // Once the last command has run, End fires in the same frame rather than
                    // waiting for more time.
                    if (commandQueue.Count == 0) {
                        End();
                        return;
                    } else {
                        nextCommand = commandQueue.Dequeue();
                    }
                }
        }

        protected float currentTime;
        protected SchedulerData data;
        protected System.Collections.Generic.Queue<SchedulerData.Command> commandQueue;
        protected SchedulerData.Command nextCommand;
        protected UnitController parent;
        protected bool isActive;
        protected bool isPaused;

        protected void OnCommand(SchedulerData.Command command) {
            switch (command.Type) {
                case SchedulerData.Command.CommandType.Anim:
                    SetAnim(command);
                    break;

                case SchedulerData.Command.CommandType.Call:
                    CallFunc(command);
                    break;

                case SchedulerData.Command.CommandType.Effect:
                    ShowEffect(command);
                    break;

                case SchedulerData.Command.CommandType.Sound:
                    PlaySound(command);
                    break;

                case SchedulerData.Command.CommandType.SoundRandom:
                    PlaySoundRandom(command);
                    break;

                case SchedulerData.Command.CommandType.Tween:
                    SetTween(command);
                    break;

                case SchedulerData.Command.CommandType.Color:
                    SetColor(command);
                    break;

                case SchedulerData.Command.CommandType.Name:
                    ShowName(command);
                    break;

                case SchedulerData.Command.CommandType.Yield:
                    // This is only a notification; the scheduler keeps running unless a listener
                    // calls Pause.
                    SchedulerMsgEvent(this, SchedulerMsgType.Yield, new string[0]);
                    break;

                case SchedulerData.Command.CommandType.End:
                    End();
                    break;
            }
        }

        protected void SetAnim(SchedulerData.Command command) {
            if (command.Value.Length == 0) {
                Debug.LogError("Animation name was empty");
                return;
            }

            // Looping is the default when the command has no loop option.
            bool loop = true;
            if (command.HasOptionKey("loop")) {
                loop = command.GetOptionValueB("loop");
            }
            this.parent.SetAnimationLoop(loop);
            this.parent.SetAnimation(command.Value);
        }

        /// <summary>
        /// Sends [value, func option, frame number as text]. The func option is required, because a
        /// missing key makes GetOptionValue throw after logging.
        /// </summary>
        protected void CallFunc(SchedulerData.Command command) {
            SchedulerMsgEvent(this, SchedulerMsgType.CallFunc, new string[]{command.Value,
                command.GetOptionValue("func"), command.Frame.ToString() } );
        }

        /// <summary>
        /// Sends the raw strings [effect name, root, offset, rotate, scale, zflip], filling the
        /// defaults Center, 0,0,0, 0,0,0, 1,1,1 and true for absent options. Parsing is left to the
        /// listener.
        /// </summary>
        protected void ShowEffect(SchedulerData.Command command) {
            string center = "Center"; 
            if (command.HasOptionKey("root")) {
                center = command.GetOptionValue("root");
            }

            string offset = "0,0,0";
            if (command.HasOptionKey("offset")) {
                offset = command.GetOptionValue("offset");
            }

            string rotate = "0,0,0";
            if (command.HasOptionKey("rotate")) {
                rotate = command.GetOptionValue("rotate");
            }

            string scale = "1,1,1";
            if (command.HasOptionKey("scale")) {
                scale = command.GetOptionValue("scale");
            }
            
            string flip = "true";
            if (command.HasOptionKey("zflip")) {
                flip = command.GetOptionValue("zflip");
            }
            
            SchedulerMsgEvent(this, SchedulerMsgType.Effect, new string[]{command.Value,
                center, offset, rotate, scale, flip});
        }

        protected void ShowName(SchedulerData.Command command) {
            // Display time defaults to the text 2.0 and is passed on unparsed.
            string display = "2.0";
            if (command.HasOptionKey("time")) {
                display = command.GetOptionValue("time");
            }

            SchedulerMsgEvent(this, SchedulerMsgType.Name, new string[] {command.Value, display});
        }

        protected void PlaySound(SchedulerData.Command command) {
            Sound.SoundManager.PlaySE(command.Value);
        }

        protected void PlaySoundRandom(SchedulerData.Command command) {
            // Splits on commas and spaces, dropping empty pieces. Random.Range with int bounds
            // excludes the upper bound, so each listed name is equally likely.
            string[] seNames = command.Value.Split(", ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            Sound.SoundManager.PlaySE(seNames[UnityEngine.Random.Range(0, seNames.Length)]);
        }

        /// <summary>
        /// Only MoveTo has an effect, and only when obj is Self or Target. Target means the first
        /// entry of parent.Targets. The pos option chooses the destination in the same way, and
        /// stays at the world origin when absent or unrecognised. Time defaults to 1 second.
        /// </summary>
        protected void SetTween(SchedulerData.Command command) {
            UnityEngine.GameObject target = null;
            if (command.HasOptionKey("obj")) {
                string strTarget = command.GetOptionValue("obj");
                if (strTarget == "Self") {
                    target = parent.gameObject;
                } else if (strTarget == "Target")
                    target = parent.Targets[0].gameObject;
            }

            float time = 1f; 
            if (command.HasOptionKey("time")) {
                time = command.GetOptionValueF ("time");
            }

            if (target != null && command.Value == "MoveTo") {
                UnityEngine.Vector3 vTarget = UnityEngine.Vector3.zero;
                if (command.HasOptionKey("pos")) {
                    string strPos = command.GetOptionValue("pos");
                    if (strPos == "Self") {
                        vTarget = parent.transform.position;
                    } else if (strPos == "Target") { 
                        vTarget = parent.Targets[0].transform.position;
                    } else {
                        Debug.LogWarning("Not implemented yet.");
                    }
                }
                
                iTween.MoveTo (target, iTween.Hash(
                    "position", vTarget,
                    "time", time,
                    "islocal", false));
            }
        }

        protected void SetColor(SchedulerData.Command command) {
            if (command.Value.Length == 0) {
                Debug.LogError("Color value was empty");
                return;
            }

            UnityEngine.Color color = GetColor(command.Value);
            this.parent.SetColor(color);
        }

        /// <summary>
        /// Reads up to four comma-separated floats as r, g, b, a in invariant culture, and missing
        /// components stay 1. For example, 1,0,0 gives opaque red, and 0.5 gives (0.5, 1, 1, 1).
        /// </summary>
        protected UnityEngine.Color GetColor(string str) {
            UnityEngine.Color color = new UnityEngine.Color(1.0f, 1.0f, 1.0f, 1.0f);
            string[] values = str.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            if (values.Length > 0) {
                color.r = float.Parse(values[0], CultureInfo.InvariantCulture);
            }
            if (values.Length > 1) {
                color.g = float.Parse(values[1], CultureInfo.InvariantCulture);
            }
            if (values.Length > 2) {
                color.b = float.Parse(values[2], CultureInfo.InvariantCulture);
            }
            if (values.Length > 3) {
                color.a = float.Parse(values[3], CultureInfo.InvariantCulture);
            }
            return color;
        }
    }
}

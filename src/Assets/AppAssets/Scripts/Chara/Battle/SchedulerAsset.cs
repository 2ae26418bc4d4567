/*
 * Holds a text scheduler script and parses it into SchedulerData. Each line carries tab-separated
 * fields: frame, command name, an optional value, then key:value options. Lines whose trimmed text
 * starts with // are skipped. Blank lines and lines that fail to parse are dropped, the parse
 * failures with a logged error that includes the whole script text.
 */
using System;
using System.IO;
using UnityEngine;

using Common;

namespace Chara {
    public class SchedulerAsset : ScriptableObject {

        public UnityEngine.TextAsset schedulerFile;

        public SchedulerData GetSchedulerData() {
            if (schedulerFile == null) {
                Common.Debug.LogError("Scheduler file was not set.", this);
                return null;
            }

            var schedulerData = new SchedulerData();

            using (StringReader reader = new StringReader (schedulerFile.text)) {
                string line = string.Empty;
                // Comment lines skip the increment, so reported line numbers count only
                // non-comment lines.
                int lineNo = 1;
                while ((line = reader.ReadLine()) != null) {
                    if (line.Trim().StartsWith("//")) {
                        continue;
                    }

                    SchedulerData.Command command = ReadCommand (line, lineNo);
                    if (command != null) {
                        schedulerData.Commands.Add (command);
                    }

                    lineNo++;
                }
            }

            return schedulerData;
        }

        protected SchedulerData.Command ReadCommand (string line, int lineNo) {
            // Empty fields are removed, so consecutive tabs act as one separator and a blank line
            // yields null without logging.
            string[] values = line.Split ("\t".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
            if (values.Length == 0) {
                return null;
            }

            var command = new SchedulerData.Command ();

            // Frame
            int frame = 0;
            if (!int.TryParse (values[0], out frame) || frame < 0) {
                Common.Debug.LogError ("Invalid frame count : line:" + lineNo.ToString () + Environment.NewLine + schedulerFile.text);
                return null;
            }
            command.Frame = frame;

            // Command
            if (values.Length < 2) {
                Common.Debug.LogError ("Command name not found : line:" + lineNo.ToString () + Environment.NewLine + schedulerFile.text);
                return null;
            }

            // Matches by position, which relies on CommandType having implicit 0-based values. For
            // example, Sound maps to 2. An unrecognised name leaves Type at its default, Anim.
            string[] commandNames = Enum.GetNames(typeof(SchedulerData.Command.CommandType));
            for (int i = 0; i < commandNames.Length; i++) {
                if (values[1].Equals(commandNames[i])) {
                    command.Type = (SchedulerData.Command.CommandType)i;
                    break;
                }
            }

            // Value
            if (values.Length > 2) {
                command.Value = values[2];
            }

            for (int i=3; i < values.Length; i++) {
                // Only the first two colon-separated pieces are used, so root:Target stores
                // root=Target, and a:b:c stores a=b. A key repeated on one line makes AddOption
                // throw.
                string[] splitedStr = values[i].Split (":".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
                if (splitedStr.Length < 2) {
                    continue;
                }
                command.AddOption (splitedStr[0], splitedStr[1]);
            }

            return command;
        }
    }
}

/*
 * Reads a set-up file in PFS text line by line and copies a few known keys into Simulation,
 * SimulationBasin and CatchmentList. Load keeps a stack of open section names and treats each
 * trimmed line as a section header, an EndSect or a key/value line. ReadValue strips quotes or a
 * trailing // comment, and SetValue routes the value by the innermost section, or for catchments
 * by its parent. A catchment object is created when its header opens, so SetValue writes to the
 * last one added. Unmatched keys are ignored, and a value that does not parse throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LANNOLOR.MHydro.Data
{
    /// <summary>
    /// Root of the MIKE HYDRO data model, read from a set-up file in PFS text:
    /// [Section] ... EndSect nesting, Key = value lines, strings in single quotes, // comments.
    /// </summary>
    public class RootPfs
    {
        public UndoMgr UndoMgr { get; } = new UndoMgr();
        public SimulationPfs Simulation { get; } = new SimulationPfs();
        public SimulationBasinPfs SimulationBasin { get; } = new SimulationBasinPfs();
        /// <summary>
        /// Load adds to this list and never clears it, so loading two files into one object keeps
        /// the first file's catchments too.
        /// </summary>
        public List<CatchmentPfs> CatchmentList { get; } = new List<CatchmentPfs>();

        /// <summary>
        /// Load a set-up file. Keys that the model does not hold are passed over;
        /// a value that does not parse throws.
        /// </summary>
        /// <param name="fileName"></param>
        public void Load(string fileName)
        {
            // Open section names with the innermost last; inside [MIKEHYDRO] then [MH_SimSpec] it
            // holds those two names in that order.
            List<string> sections = new List<string>();
            foreach (string fileLine in File.ReadAllLines(fileName))
            {
                string line = fileLine.Trim();
                if (line.StartsWith("["))
                {
                    //Each section directly inside [MH_Catchment] is one catchment
                    if (sections.Count > 0 && sections[sections.Count - 1] == "MH_Catchment")
                    {
                        // A catchment is added when its header is read, before any of its keys, so
                        // SetValue can write to the last entry. A deeper header such as [NAM]
                        // inside [Catchment] adds nothing, because the top name is then Catchment.
                        CatchmentList.Add(new CatchmentPfs());
                    }
                    // The name is the text between '[' and the first ']', so "[MH_SimSpec]" gives
                    // "MH_SimSpec"; a header with no ']' makes Substring throw.
                    sections.Add(line.Substring(1, line.IndexOf(']') - 1));
                }
                else if (line.StartsWith("EndSect"))
                {
                    // Text after EndSect, such as a trailing comment, is ignored; an EndSect with
                    // no open section makes RemoveAt(-1) throw.
                    sections.RemoveAt(sections.Count - 1);
                }
                else if (line.Contains("=") && sections.Count > 0)
                {
                    int eq = line.IndexOf('=');
                    // Splits at the first '=', so a quoted value may itself contain '='. A line
                    // with '=' outside any section never gets here.
                    SetValue(sections, line.Substring(0, eq).Trim(), ReadValue(line.Substring(eq + 1)));
                }
            }
        }

        /// <summary>
        /// Chooses by the innermost section name; a key with no matching case is dropped.
        /// </summary>
        private void SetValue(List<string> sections, string key, string value)
        {
            string section = sections[sections.Count - 1];
            if (section == "MH_SimSpec" && key == "SimulationType")
            {
                // Enum.Parse throws on an unknown name, but it accepts a number string, so "7"
                // becomes an undefined EnumSimulationType instead of an error.
                Simulation.Type = (EnumSimulationType)Enum.Parse(typeof(EnumSimulationType), value);
            }
            else if (section == "MH_SimSpec_Modules_MB")
            {
                switch (key)
                {
                    // bool.Parse accepts only true or false, in any letter case, and throws
                    // FormatException on anything else.
                    case "ExecuteEngine_MB": SimulationBasin.ExecuteEngine_MB = bool.Parse(value); break;
                    case "ExecuteEngine_MB_Sim": SimulationBasin.ExecuteEngine_MB_Sim = bool.Parse(value); break;
                    case "ExecuteEngine_RR": SimulationBasin.ExecuteEngine_RR = bool.Parse(value); break;
                    case "ExecuteEngine_RR_Sim": SimulationBasin.ExecuteEngine_RR_Sim = bool.Parse(value); break;
                }
            }
            else if (key == "RainfallRunoffModel" && sections.Count > 1 && sections[sections.Count - 2] == "MH_Catchment")
            {
                // This is reached only when the key sits directly inside a section whose parent is
                // MH_Catchment. The value goes to the catchment added when that section opened.
                CatchmentList[CatchmentList.Count - 1].RainfallRunoffModel =
                    (EnumRainfallRunoffModelType)Enum.Parse(typeof(EnumRainfallRunoffModelType), value);
            }
        }

        /// <summary>
        /// For "'RR_MB'  // x" it returns "RR_MB" and drops all text after the closing quote; for "
        /// true  // MB" it returns "true".
        /// </summary>
        private static string ReadValue(string text)
        {
            text = text.Trim();
            if (text.StartsWith("'"))
            {
                // With no closing quote, IndexOf returns -1 and Substring throws; '' gives an
                // empty string.
                return text.Substring(1, text.IndexOf('\'', 1) - 1);
            }
            int comment = text.IndexOf("//");
            return (comment < 0 ? text : text.Substring(0, comment)).Trim();
        }
    }
}

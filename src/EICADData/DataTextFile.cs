/*
 * Reads line-based data files and is the base for turning their content into a LinearComplex.
 * ReadFileLines is static: it returns each line trimmed, then cut at its first '#' and at its
 * first ';'. SplitStringToArray then breaks such a line into fields separated by spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Bentley.CifNET.LinearGeometry;

namespace LORDEVEL.PublicFunc.EICADData
{
    public class DataTextFile
    {
        protected string m_fileName;

        public string m_roadName;

        private double m_startStation;

        public double StartStation{ get { return m_startStation; } set { m_startStation = value; } }

        public DataTextFile(string fileName) { m_fileName = fileName; }

        /// <summary>
        /// Returns null here; only an override produces an alignment.
        /// </summary>
        public virtual LinearComplex ConvertAlignmentToPC()
        {
            return null;
        }

        protected string[] SplitStringToArray(string str) //取所有子串
        {
            char[] separator = { ' ' };
            // RemoveEmptyEntries collapses runs of spaces, so "K1  100" gives two fields; tabs are
            // not separators.
            return str.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public static List<string> ReadFileLines(string filename, bool nullIncldue = false)
        {
            // A missing file gives an empty list, with no message shown.
            if (!File.Exists(filename))
            {
                return new List<string>();
            }

            List<string> lines = new List<string> { };
            try
            {
                using (StreamReader sr = new StreamReader(filename, Encoding.Default))
                {
                    string line = "";
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        // Trimming runs before the cut, so "a 1 # note" ends as "a 1 " and keeps
                        // its trailing space.
                        line = line.Trim();
                        if (line.Contains("#"))
                            line = line.Substring(0, line.IndexOf("#"));
                        if (line.Contains(";"))
                            line = line.Substring(0, line.IndexOf(";"));
                        // With nullIncldue true, blank and comment-only lines stay as empty
                        // strings, so list positions line up with file lines.
                        if (nullIncldue)
                            lines.Add(line);
                        else if (!string.IsNullOrEmpty(line))
                            lines.Add(line);
                    }
                    sr.Close();
                }
            }
            catch (Exception exc)
            {
                // On a read error the user sees a message box, and the lines read so far are still
                // returned.
                System.Windows.Forms.MessageBox.Show("Failed to read pcl file [" + filename + "], caught exception:\n" + exc.ToString(),
                   "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            return lines;
        }
    }
}

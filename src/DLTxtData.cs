/*
 * Reads a whitespace-separated text file of station pairs and applies them to an alignment as
 * station equations through LordevelDl. The constructor parses the file once; SetStation then
 * writes the equations.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.GeometryNET;
using Bentley.CifNET.Objects;
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LORDEVEL.PublicFunc.Util;

namespace LORDEVEL.PublicFunc
{
    public class DLTxtData
    {
        Dictionary<int, string[]> mDLdatas;
        public DLTxtData(string filePath)
        {
            mDLdatas = OpenDLFile(filePath);
        }
        /// <summary>
        /// Lines starting with "//" in column 0 are skipped. Every other line, even a blank one, is
        /// kept under its source line index, so the keys can have gaps. "  100.0   95.5" becomes
        /// ["100.0","95.5"], and a missing file gives an empty dictionary.
        /// </summary>
        public Dictionary<int, string[]> OpenDLFile(string filePath)
        {

            if (!File.Exists(filePath))
            {

                return mDLdatas = new Dictionary<int, string[]>();
            }

            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
            {
                Dictionary<int, string[]> datas = new Dictionary<int, string[]>();
                string[] datalists = File.ReadAllLines(filePath);

                for (int j = 0; j < datalists.Length; j++)
                {
                    if (!datalists[j].StartsWith("//"))
                    {
                        string[] stringarray = Regex.Split(datalists[j], "\\s+");
                        stringarray = stringarray.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                        datas.Add(j, stringarray);
                    }
                }
                return datas;
            }

        }

        public void SetStation(IObjectSpace objectSpace, LinearEntity2dInPlan line)
        {
            if (mDLdatas == null || line == null)
            {
                return;
            }
            LordevelDl lordevelDl = new LordevelDl(line, objectSpace);
            foreach (var key in mDLdatas.Keys)
            {
                var datas = mDLdatas[key];
                if (datas.Length == 2)
                {
                    var sta = Convert.ToDouble(datas[0]);
                    var dis = Convert.ToDouble(datas[1]);
                    LordevelDl.LordevelDlData item = new LordevelDl.LordevelDlData(sta, dis, "", "");
                    lordevelDl.AddEquation(item);
                }
            }
            lordevelDl.SetEquation(true, false);
        }
    }
}

/*
 * Builds the three output file paths that a road export uses for one alignment. Each path is named
 * after the alignment, placed in the given folder and joined with a backslash, with the extension
 * chosen by the target program.
 */
using System;
using System.Collections.Generic;

using Bentley.CifNET.GeometryModel;
using LORDEVEL.PublicData;

namespace LORDEVEL.PublicFunc
{
    public class ExportFilePathList
    {

        #region 获取导出文件路径
        /// <summary>
        ///  获取导出文件路径
        /// </summary>
        /// <param name="dirpath">文件夹路径</param>
        /// <param name="line">线路</param>
        /// <param name="Type">导出类型</param>
        /// <returns></returns>
        public static List<string> getFilePathList(string dirpath, LinearEntity2dInPlan line, LORDEVELRoadEnum1 Type)
        {
            List<string> filepaths = new List<string>();
            // Each handled type adds three paths in a fixed order, the second being the .dl or
            // DL.xlsx break file. JinSiLu and any other type fall through and return an empty
            // list. For example, dirpath C:\Out with a line named K1 under BM gives C:\Out\K1.pmx,
            // C:\Out\K1.dl and C:\Out\K1.zdm.
            switch (Type)
            {
                case LORDEVELRoadEnum1.BM:
                    filepaths.Add(dirpath + @"\" + line.Name + ".pmx");
                    filepaths.Add(dirpath + @"\" + line.Name + ".dl");
                    filepaths.Add(dirpath + @"\" + line.Name + ".zdm");
                    break;
                case LORDEVELRoadEnum1.DICAD:
                    filepaths.Add(dirpath + @"\" + line.Name + "ICD.xlsx");
                    filepaths.Add(dirpath + @"\" + line.Name + "DL.xlsx");
                    filepaths.Add(dirpath + @"\" + line.Name + "SQX.xlsx");
                    break;
                case LORDEVELRoadEnum1.EICAD:
                    filepaths.Add(dirpath + @"\" + line.Name + ".ICD");
                    filepaths.Add(dirpath + @"\" + line.Name + ".dl");
                    filepaths.Add(dirpath + @"\" + line.Name + ".SQX" );
                    break;
                case LORDEVELRoadEnum1.HintCAD:
                    filepaths.Add(dirpath + @"\" + line.Name + ".pm");
                    filepaths.Add(dirpath + @"\" + line.Name + ".dl");
                    filepaths.Add(dirpath + @"\" + line.Name + ".ZDM");
                    break;
            }
            return filepaths;
        } 
        #endregion


    }
}

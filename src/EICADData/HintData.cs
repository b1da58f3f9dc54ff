/*
 * Imports road alignments from a folder of text files grouped by base name: a plan file, a project
 * file holding settings and station equations, and a profile file. The constructor builds the
 * groups. Create first imports the main road, which GetZhuXian picks from the project type
 * setting. For every other group it builds the plan entity against the main center line, reads
 * equations and the profile inside transient mode, optionally runs the rule update, and persists.
 * A progress bar is started before the loop, advanced per group and ended afterwards.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LORDEVEL.PublicFunc.EICADData
{
    public class HintData
    {
        String mdir;
        List<FilePath> filePaths = new List<FilePath>();
        /// <summary>
        /// Files are matched by name without extension, so a .prj or .zdm file attaches only to a
        /// .pm file listed earlier (by name); a later .pm file gets no project or profile path.
        /// </summary>
        public HintData(String dir)
        {
            mdir = dir;
            if (!Directory.Exists(dir))
            {
                return;
            }
            DirectoryInfo folder = new DirectoryInfo(dir);

            // Listed by name, as Windows lists them, so each .pm comes before its .prj and .zdm.
            foreach (FileInfo file in System.Linq.Enumerable.OrderBy(folder.GetFiles(), f => f.Name, StringComparer.OrdinalIgnoreCase))
            {
                // A new record is made for each file, but only plan files add theirs to the list;
                // project and profile files only update matching plan records.
                FilePath filePath = new FilePath();

                string extension = Path.GetExtension(file.FullName);
                extension = extension.ToLower();
                string name = Path.GetFileNameWithoutExtension(file.FullName);
                // Extensions are tested with Contains after lower-casing, in this order, so the
                // first matching branch wins.
                if (extension.Contains("pm"))
                {
                    filePath.pmPath = file.FullName;
                    filePaths.Add(filePath);
                }
                else if (extension.Contains("prj"))
                {
                    filePath.pmPath = file.FullName;
                    IniUtil iniUtil = new IniUtil(file.FullName);
                    // The road name is read from the project file's settings section.
                    string roadName = iniUtil.GetPrivateProfileString("项目设置", "201项目名");

                    foreach (FilePath item in filePaths)
                    {
                        string item_name = Path.GetFileNameWithoutExtension(item.pmPath);
                        // Name matching uses ordinal, case-sensitive equality, although the sort
                        // ignores case.
                        if (name == item_name)
                        {
                            item.dlPath = file.FullName;
                            item.roadName = roadName;
                        }
                    }
                }
                else if (extension.Contains("zdm"))
                {
                    filePath.pmPath = file.FullName;
                    foreach (FilePath item in filePaths)
                    {
                        string item_name = Path.GetFileNameWithoutExtension(item.pmPath);
                        if (name == item_name)
                        {
                            item.zdPath = file.FullName;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Uses the given list as is, without scanning a folder.
        /// </summary>
        public HintData(List<FilePath> datas)
        {
            this.filePaths = datas;
        }

        public void Create(GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace,
                    PlanSpace planSpace)
        {
            FilePath mainRoad = this.GetZhuXian();
            LinearEntity2dInPlan centerLine = null;
            PrograssTools.StartProgressBar("正在导入", 0, this.filePaths.Count);
            int currentIndex = 0;
            string mainRoad_roadname = "";
            if (mainRoad != null)
            {
                centerLine = ImportPMX.ImportPMXToPC(mainRoad, geometricModel, featureFactory, objectSpace, LORDEVELRoadEnum1.HintCAD, planSpace);
                PrograssTools.UpdateProgressBar(currentIndex++, "");
                mainRoad_roadname = mainRoad.roadName;
            }

            foreach (FilePath filepath in this.filePaths)
            {
                // Groups sharing the main road's name are skipped because that road was imported
                // above. With no main road the name is empty, so only groups whose name is exactly
                // empty are skipped.
                if (filepath.roadName == mainRoad_roadname)
                {
                    PrograssTools.UpdateProgressBar(currentIndex++, "");
                    continue;
                }

                LinearEntity2dInPlan line = null;
                // A missing name or plan path only shows a message; the group is still processed.
                if (String.IsNullOrEmpty(filepath.roadName))
                {
                    MessageBox.Show("路线名称不能为空");
                }
                if (String.IsNullOrEmpty(filepath.pmPath))
                {
                    MessageBox.Show("文件路径不能为空");
                }

                string pmPath = filepath.pmPath;
                // Only a path ending in "pm" produces the entity; otherwise line stays null and
                // the later steps receive null.
                if (pmPath != null && pmPath.EndsWith("pm", StringComparison.OrdinalIgnoreCase))
                {
                    HintTextData.AlignmentHintFile alignmentHint = new HintTextData.AlignmentHintFile(pmPath);
                    // The plan is converted relative to the main center line, which is null when
                    // no main road was found.
                    Bentley.CifNET.LinearGeometry.LinearElement linearElement = alignmentHint.ConvertAlignmentToPC1(centerLine);
                    double startStation = alignmentHint.StartStation;

                    line = RoadUtil.CovertToLinearOfPC(filepath.roadName, startStation, linearElement, geometricModel, featureFactory, objectSpace);
                }
                string dlPath = filepath.dlPath;
                if (!string.IsNullOrEmpty(filepath.dlPath))
                {
                    // Equations are read in transient mode and written by PersistTransients.
                    objectSpace.StartTransientMode();

                    HintTextData.DLHintFile dldHint = new HintTextData.DLHintFile(dlPath);
                    if (dlPath.EndsWith("prj", StringComparison.OrdinalIgnoreCase))
                    {
                        dldHint.ReadDLFile(objectSpace, line);
                    }

                    objectSpace.PersistTransients();
                }

                if (string.IsNullOrEmpty(filepath.zdPath))
                {
                    MessageBox.Show(filepath.roadName + ".zdm文件路径为空");
                }
                if (!string.IsNullOrEmpty(filepath.zdPath))
                {
                    objectSpace.StartTransientMode();

                    string profilePath = filepath.zdPath;
                    if (profilePath != null)
                    {
                        HintTextData.ProfileHintZDMFile zdmHintFile = new HintTextData.ProfileHintZDMFile(profilePath);
                        Bentley.CifNET.LinearGeometry.ProfileElement profileElement = zdmHintFile.ConvertProfileToORD(line);

                        // The profile is attached only when both the profile element and the
                        // entity exist.
                        if (profileElement != null && line != null)
                        {
                            LongSectionSpace longSetctionSpace = line.LongSectionSpace;
                            if (longSetctionSpace == null)
                            {
                                longSetctionSpace = LongSectionSpace.CreateInstance(objectSpace, line);
                            }
                            RoadUtil.SetProfileLinear(line, profileElement, longSetctionSpace, featureFactory, objectSpace);
                            objectSpace.PersistChanges(line);
                        }
                    }
                    // A failure while persisting is shown as an equation-error message, and the
                    // loop continues with the next group.
                    try
                    {
                        objectSpace.PersistTransients();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("断链有误");
                    }
                }

                if (line != null && line.BaseGeometry != null)
                {
                    // CreatePreRuledData fills the comparison list by ref before ruling, so
                    // CompareRuledAgainstPreruledElements can compare the results afterwards.
                    if (filepath.IsApplyRules)
                    {
                        List<Bentley.CifNET.LinearGeometry.LinearElement> comparisionElements = null;
                        LORDEVEL.SDK.CivilSystem.Util.LORDEVELCifUpdater.CreatePreRuledData(line, ref comparisionElements);
                        LORDEVEL.SDK.CivilSystem.Util.LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace,
                        line, Bentley.CifNET.GeometryModel.Tool.GeometryCommand.Settings.CommandRuleActivation, false);
                        LORDEVEL.SDK.CivilSystem.Util.LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(line, comparisionElements);
                    }
                }


                if (line != null)
                {
                    objectSpace.PersistChanges(line);
                }
                PrograssTools.UpdateProgressBar(currentIndex++, "");

            }
            PrograssTools.EndProgressBar();
        }

        /// <summary>
        /// 获取主线中线数据
        /// </summary>
        FilePath GetZhuXian()
        {
            // Returns the first group whose project file exists and whose project type setting
            // contains "102", or null. File.Exists is false for a null path, so groups without a
            // project file are passed over.
            for (int i = 0; i < filePaths.Count; i++)
            {
                if (File.Exists(filePaths[i].dlPath))
                {
                    DataTextFile.ReadFileLines(filePaths[i].dlPath, false);
                    IniUtil iniUtil = new IniUtil(filePaths[i].dlPath);
                    string roadType = iniUtil.GetPrivateProfileString("项目设置", "202项目类型");
                    if (roadType.Contains("102"))
                    {
                        return filePaths[i];
                    }
                }
            }
            return null;
        }
    }
}

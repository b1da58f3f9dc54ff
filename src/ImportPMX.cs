/*
 * Imports a road centreline from an external design file set into the civil model, choosing a
 * reader by format type. Each import checks the road name and main file path, reads a start
 * station and plan geometry, and builds a plan linear entity with RoadUtil.CovertToLinearOfPC.
 * Break (断链) data and a vertical profile are then applied to that entity, and the rule pass runs
 * when requested. Finally the entity is persisted through the object space. The entity must exist
 * before the later steps, because the break and profile readers all take it as an argument. The
 * object space is shared state: several paths switch it into transient mode before writing and
 * then persist transients or changes.
 */
using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc.EICADData;
using LORDEVEL.PublicFunc.Util;
using LORDEVEL.SDK.CivilSystem.Util;
using System.Windows.Forms;

namespace LORDEVEL.PublicFunc
{
    /// <summary>
    /// 导入pmx文件
    /// </summary>
    public class ImportPMX
    {
        /// <summary>
        /// VC6主路线导入
        /// </summary>
        /// <param name="Type">pmx类型</param>
        /// <returns></returns>
        public static LinearEntity2dInPlan ImportPMXToPC(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, LORDEVELRoadEnum1 Type, PlanSpace planSpace)    //导入外部pmx做主线 方案比较也可用
        {
            // Dispatch on the format type; every branch passes the same model, factory, object
            // space and plan space. Any enum value without a case falls to default and yields
            // null, so a null result can mean an unsupported type as well as failed input.
            switch (Type)
            {
                case LORDEVELRoadEnum1.BM:       //宝马
                    return ImportPMX.ImportBMPMX(path, geometricModel, featureFactory, objectSpace, planSpace);        //导入PMX宝马主线
                case LORDEVELRoadEnum1.DICAD:    //迪特CAD
                    return ImportPMX.ImportDIPMX(path, geometricModel, featureFactory, objectSpace, planSpace);        //导入PMX迪特CAD主线
                case LORDEVELRoadEnum1.EICAD:    //中交tgl
                    return ImportPMX.ImportEIICD(path, geometricModel, featureFactory, objectSpace, planSpace);        //导入PMX中交主线
                case LORDEVELRoadEnum1.HintCAD:  //海迪
                    return ImportPMX.ImportHintPM(path, geometricModel, featureFactory, objectSpace, planSpace);       //导入海迪主线
                case LORDEVELRoadEnum1.TSCDY:  //天诗沧笛
                    return ImportPMX.ImportTSCDYPM(path, geometricModel, featureFactory, objectSpace, planSpace);       //导入天诗沧笛主线
                case LORDEVELRoadEnum1.JinSiLu:  //金思路
                    return ImportPMX.ImportJinSiLuPM(path, geometricModel, featureFactory, objectSpace, planSpace);       //导入金思路主线
                default:
                    return null;
            }
        }
        /// <summary>
        /// 导入宝马工程主线
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param>
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        /// <returns></returns>
        private static LinearEntity2dInPlan ImportBMPMX(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, PlanSpace planSpace)
        {
            // The entity stays null until the plan geometry is converted; the early returns below
            // hand back null without touching the object space.
            LinearEntity2dInPlan lEP = null;
            // Missing input is reported with a message box and a null return rather than an
            // exception, so callers must test the result for null.
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            if (string.IsNullOrEmpty(path.pmPath)) { MessageBox.Show("文件路径不能为空"); return null; }
            // The main file path carries the plan curve data; the reader object supplies both the
            // start station and the converted complex geometry.
            AlignmentBMFile alignmentMassofBM = new AlignmentBMFile(path.pmPath);         //宝马平曲文件
            double sta = alignmentMassofBM.StartStation;
            LinearComplex ldNew = alignmentMassofBM.ConvertAlignmentToPC();   //转换成微机数据
            // The start station read from the file becomes the entity's starting station, so
            // stations along the created line begin at the file's value rather than at zero.
            lEP = RoadUtil.CovertToLinearOfPC(path.roadName, sta, ldNew, geometricModel, featureFactory, objectSpace);

            string dlPath = path.dlPath;
            // Transient mode is switched on before any break data is written against the entity.
            objectSpace.StartTransientMode();
            // The break file is optional; both null and empty paths skip it.
            if (dlPath != null && dlPath != "")
            {
                DLBMFile dLBMFile = new DLBMFile(dlPath);
                dLBMFile.ReadDLFile(objectSpace, lEP);
            }
            /***********读入纵断面pmx文件*********************************/
            string zdPath = path.zdPath;
            // Only null skips the profile step here, so an empty zdPath string still reaches the
            // profile reader.
            if (zdPath != null)
            {
                ProfileZDMFile profileZDMFile = new ProfileZDMFile(zdPath);
                ProfileElement profileele = profileZDMFile.ConvertProfileToPC(lEP);
                LongSectionSpace lsSpace = lEP.LongSectionSpace;
                // A profile needs a long section space. The one already attached to the entity is
                // reused when present; otherwise a new one is created for the entity.
                if (lsSpace == null)
                {
                    lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
                }
                RoadUtil.SetProfileLinear(lEP, profileele, lsSpace, featureFactory, objectSpace);
            }
            #region 规则化
            LinearComplex baseGeom = lEP.BaseGeometry;  //平面线线形
            // The rule pass runs only when the caller asks for it. The pre-ruled list is filled
            // through ref before RuleLinearEntity changes the entity, and it is compared
            // afterwards. The three calls must therefore stay in this order, or the comparison
            // would see already ruled elements.
            if (path.IsApplyRules)
            {
                List<LinearElement> ruledlinearelements = null;
                LORDEVELCifUpdater.CreatePreRuledData(lEP, ref ruledlinearelements);
                LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace, lEP, GeometryCommand.Settings.CommandRuleActivation, false); // 对线性进行规则化
                LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(lEP, ruledlinearelements);
            }
            #endregion
            // PersistChanges writes the finished entity, with any profile and ruling, to the
            // object space.
            if (lEP!=null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }
        /// <summary>
        /// 导入迪特CAD路线工程
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param>
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        /// <returns></returns>
        private static LinearEntity2dInPlan ImportDIPMX(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, PlanSpace planSpace)
        {
            LinearEntity2dInPlan lEP = null;
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            // This format is driven by dpfPath instead of pmPath. The one data object supplies the
            // start station, plan line, station settings and profile, so there are no separate
            // break or profile paths.
            if (string.IsNullOrEmpty(path.dpfPath)) { MessageBox.Show("DPF文件路径不能为空"); return null; }
            DICADtxtData.DPFTxtData dataFiles = new DICADtxtData.DPFTxtData(path.dpfPath);//读取V7格式的pmx文件
            double sta = dataFiles.StartStation;//读取路线起始里程
            LinearElement element = dataFiles.DPFDataToORDLine();//创建平面线
            lEP = RoadUtil.CovertToLinearOfPC(path.roadName,sta,element,geometricModel,featureFactory,objectSpace);

            // Stations are set on the entity right after it is created and before the profile is
            // read. This lets the profile conversion work against the entity's final stationing.
            dataFiles.SetStation(objectSpace, lEP);
            /***********读入纵面pmx文件----DICAD**********************/
            ProfileElement profileele = dataFiles.SQXDataToORDLine(lEP);//读取纵横面数据到纵面形
            // The long section space is reused if the entity has one, else created, before the
            // profile is attached.
            LongSectionSpace lsSpace = lEP.LongSectionSpace;
            if (lsSpace == null)
            {
                lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
            }
            RoadUtil.SetProfileLinear(lEP, profileele, lsSpace, featureFactory, objectSpace);  //将纵断面形放置到线形中
            // Same snapshot, rule, compare sequence as the other importers; the pre-ruled list
            // must be captured before ruling.
            if (path.IsApplyRules)
            {
               List<LinearElement> ruledlinearelements = null;
                LORDEVELCifUpdater.CreatePreRuledData(lEP, ref ruledlinearelements);
                LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace, lEP, GeometryCommand.Settings.CommandRuleActivation, false); // 对线性进行规则化
                LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(lEP, ruledlinearelements);
            }
            if (lEP!=null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }
        /// <summary>
        /// 导入中交CAD路线工程
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param>
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        /// <returns></returns>
        private static LinearEntity2dInPlan ImportEIICD(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, PlanSpace planSpace)
        {
            LinearEntity2dInPlan lEP = null;
            #region 路线名称判断及文件选择
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            if (string.IsNullOrEmpty(path.pmPath)) { MessageBox.Show("文件路径不能为空"); return null; }
            #endregion
            #region 读入中交PMX文件
            // The main file is parsed once; the start station and the plan element both come from
            // the same parsed data.
            ICDTxtData icdData = new ICDTxtData(path.pmPath);//读取中交PMX文件
            double sta = icdData.StartStation;  //平曲线起点桩号
            LinearElement ldNew = icdData.ICDDataToORDLine();//转换成微机数据
            #endregion
            #region 构造线实体
            lEP = RoadUtil.CovertToLinearOfPC(path.roadName, sta, ldNew, geometricModel, featureFactory, objectSpace);
            #endregion
            #region 读入DLPJ2文件
            string delPath = path.dlPath;
            // Only a null break path skips this step; an empty string is passed on to the break
            // reader.
            if (delPath != null)
            {
                DLTxtData d = new DLTxtData(delPath);//读入断链数据
                d.SetStation(objectSpace, lEP);
            }
            #endregion
            #region 读入ZDMPJ2文件
            string zdPath = path.zdPath;
            if (zdPath != null)
            {
                // The profile reader is given the entity at construction, so it can relate profile
                // stations to the plan line already built.
                SQXTxtData sqx = new SQXTxtData(zdPath, lEP);//读入道的纵断面数据
                ProfileElement sqxProfile = sqx.SQXDataToORDLine();
                // Reuse or create the long section space before the profile is attached.
                LongSectionSpace lsSpace = lEP.LongSectionSpace;
                if (lsSpace == null)
                {
                    lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
                }
                RoadUtil.SetProfileLinear(lEP, sqxProfile, lsSpace, featureFactory, objectSpace);  //将纵断面形放置到线形中
            }
            #endregion
            LinearComplex baseGeom = lEP.BaseGeometry;  //平面线线形
            // The optional rule pass uses the same ordered snapshot, rule and compare calls.
            if (path.IsApplyRules)
            {
                List<LinearElement> ruledlinearelements = null;
                LORDEVELCifUpdater.CreatePreRuledData(lEP, ref ruledlinearelements);
                LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace, lEP, GeometryCommand.Settings.CommandRuleActivation, false); // 对线性进行规则化
                LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(lEP, ruledlinearelements);
            }
            if (lEP!=null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }
        /// <summary>
        /// 导入海迪CAD路线工程
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param> 
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        /// <returns></returns>
        private static LinearEntity2dInPlan ImportHintPM(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, PlanSpace planSpace)
        {
            // A null path object returns at once; every other importer reads path members without
            // this check.
            if (path == null)
            {
                return null;
            }
            LinearEntity2dInPlan lEP=null;
            #region 路线名称判断
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            if (string.IsNullOrEmpty(path.pmPath)) { MessageBox.Show("文件路径不能为空"); return null; }
            #endregion
            string dlPath;
            // The main file's ending picks the reader, ignoring case. For example, "line.PM" or
            // "line.pm" goes to the text plan reader, while "line.xlsx" or any other ending goes
            // to the Excel reader.
            if (path.pmPath.EndsWith("pm", StringComparison.OrdinalIgnoreCase))
            {
                #region 读入平面数据（非GIS）
                HintTextData.AlignmentHintFile alignmentMassofHint = new HintTextData.AlignmentHintFile(path.pmPath);//平曲文件
                // The text reader converts the plan data to a linear element; null is passed as
                // its only argument.
                LinearElement ldNew = alignmentMassofHint.ConvertAlignmentToPC1(null);//转换成微机数据
                double staM = alignmentMassofHint.StartStation;//起始桩号，这里默认为0

                lEP = RoadUtil.CovertToLinearOfPC(path.roadName, staM, ldNew, geometricModel, featureFactory, objectSpace);
                #endregion
            }
            else//Excel方式读入线形和超高数据
            {
                #region 读入平面数据（GIS）
                string tempPath = path.pmPath;
                // The Excel route gets its start station and plan element from calls that again
                // take the same path.
                HintTextData hintTextData = new HintTextData(tempPath);//Excel形式
                double startStation = hintTextData.GetStartStation(tempPath); //控制桩号起始位置
                LinearElement element = hintTextData.CreatePMX(tempPath);//创建平面数据
                lEP = RoadUtil.CovertToLinearOfPC(path.roadName, startStation, element, geometricModel, featureFactory, objectSpace);
                #endregion
            }
            #region 对平曲线数据进行断链修正
            dlPath = path.dlPath;
            // Break data is applied only for a non-empty path. It is wrapped in transient mode and
            // committed with PersistTransients, so those writes are saved before the profile step
            // starts.
            if (!string.IsNullOrEmpty(path.dlPath))
            {
                objectSpace.StartTransientMode();//设置空间状态为不立即存储
                HintTextData.DLHintFile dlHint = new HintTextData.DLHintFile(dlPath);//读入断链数据
                // A break file ending in "prj" (any case) goes through the text reader; any other
                // ending goes through the Excel reader.
                if(dlPath.EndsWith("prj", StringComparison.OrdinalIgnoreCase))
                {
                    dlHint.ReadDLFile(objectSpace, lEP);
                }
                else
                {
                    dlHint.ReadDLExcelFile(objectSpace, lEP);
                }
                objectSpace.PersistTransients();//保存数据
            }
            #endregion
            // A missing profile path only shows a warning naming the road. The import continues,
            // and the entity is returned without a profile.
            if(string.IsNullOrEmpty(path.zdPath))
            {
                MessageBox.Show(path.roadName+"zdm文件路径为空");
            }            
            if (!string.IsNullOrEmpty(path.zdPath))
            {
                #region 纵断面按Excel格式存储
                // The extension test ignores case, as the plan and chainage break tests do.
                if (path.zdPath.EndsWith("xls", StringComparison.OrdinalIgnoreCase) || path.zdPath.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                {
                    objectSpace.StartTransientMode();//设置空间状态为不立即存储
                    string zdmPath = path.zdPath;
                    if (zdmPath != null)
                    {
                        HintTextData.ProfileHintZDMFile profileHintZDM = new HintTextData.ProfileHintZDMFile(zdmPath);
                        // The Excel profile is converted against the entity, so its stations are
                        // read in the entity's stationing after the break data above.
                        ProfileElement profile = profileHintZDM.ConvertProfileExcelToORD(lEP);
                        LongSectionSpace lsSpace = lEP.LongSectionSpace;
                        if (lsSpace == null)
                        {
                            lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
                        }
                        RoadUtil.SetProfileLinear(lEP, profile, lsSpace, featureFactory, objectSpace);  //将纵断面形放置到线形中
                    }
                    // Entity changes are persisted before the transient objects are committed.
                    objectSpace.PersistChanges(lEP);
                    objectSpace.PersistTransients();//保存数据
                }                
                #endregion
                #region 纵断面按DAT格式存储
                else
                {
                    // Any profile path that does not end in "xls" or "xlsx" is treated as the DAT
                    // text format.
                    objectSpace.StartTransientMode();//设置空间状态为不立即存储
                    string zdmPath = path.zdPath;
                    if (zdmPath != null)
                    {
                        HintTextData.ProfileHintZDMFile profileHintZDM = new HintTextData.ProfileHintZDMFile(zdmPath);
                        ProfileElement profile = profileHintZDM.ConvertProfileToORD(lEP);
                        // When the DAT conversion gives null, nothing is attached and the entity
                        // keeps no profile from this step.
                        if (profile!=null)
                        {
                            LongSectionSpace lsSpace = lEP.LongSectionSpace;
                            if (lsSpace == null)
                            {
                                lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
                            }
                            RoadUtil.SetProfileLinear(lEP, profile, lsSpace, featureFactory, objectSpace);  //将纵断面形放置到线形中
                            objectSpace.PersistChanges(lEP);
                        }
                    }
                    // An exception while committing transients is caught and reported as a break
                    // data error message. The import then goes on to the rule pass and returns the
                    // entity.
                    try
                    {
                        objectSpace.PersistTransients();//保存数据
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("断链有误");
                    }
                }
#endregion

            }
            // The rule pass needs both an entity and its base geometry; if either is missing,
            // ruling is skipped even when requested.
            if (lEP != null && lEP.BaseGeometry != null)
            {
                if (path.IsApplyRules)
                {
                    // The snapshot list is filled through ref before ruling and compared after it,
                    // so the order of the three calls matters.
                    List<LinearElement> ruledlinearelements = null;
                    LORDEVELCifUpdater.CreatePreRuledData(lEP, ref ruledlinearelements);
                    LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace, lEP, GeometryCommand.Settings.CommandRuleActivation, false); // 对线性进行规则化
                    LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(lEP, ruledlinearelements);
                }
            }
            // A final PersistChanges runs here as well, even though the profile branches above
            // already persisted the entity.
            if (lEP!=null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }
        /// <summary>
        /// 导入天诗沧笛主线
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param>
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        private static LinearEntity2dInPlan ImportTSCDYPM(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace , PlanSpace planSpace)
        {
       
            LinearEntity2dInPlan lEP = null;
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            if (string.IsNullOrEmpty(path.pmPath)) { MessageBox.Show("文件路径不能为空"); return null; }

            // The start station and plan element are both read from the main file path passed
            // again to the reader's methods.
            string tempPath = path.pmPath;
            TSPMTextData TsPmData = new TSPMTextData(tempPath);
            double startStation = TsPmData.GetStartStation(tempPath); //控制桩号起始位置
            LinearElement element = TsPmData.CreatePMX(tempPath);//创建平面数据
            lEP = RoadUtil.CovertToLinearOfPC(path.roadName, startStation, element, geometricModel, featureFactory, objectSpace);

            string dlPath = path.dlPath;
            // Only null skips the break step. The break reader also receives path.Nei together
            // with the break file path.
            if (dlPath != null)
            {
                objectSpace.StartTransientMode();
                // Break data is written against the entity after transient mode is switched on.
                TSPMTextData.DlTSCDYZDMFile dlTSCDYZDMFile = new TSPMTextData.DlTSCDYZDMFile(dlPath, path.Nei);
                dlTSCDYZDMFile.ReadDLFile(objectSpace, lEP);
                objectSpace.StartTransientMode();
            }
            /***********读入纵断面pmx文件*********************************/
            string zdPath = path.zdPath;
            // Only a null profile path skips the profile step.
            if (zdPath != null)
            {
                TSPMTextData.ProfileTSCDYZDMFile profileZDMFile = new TSPMTextData.ProfileTSCDYZDMFile(zdPath);
                ProfileElement profileele = profileZDMFile.ConvertProfileToORD(lEP);
                // Reuse or create the long section space before attaching the profile.
                LongSectionSpace lsSpace = lEP.LongSectionSpace;
                if (lsSpace == null)
                {
                    lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
                }
                RoadUtil.SetProfileLinear(lEP, profileele, lsSpace, featureFactory, objectSpace);
            }
            // This importer has no rule pass, so IsApplyRules has no effect on its result. The
            // entity is persisted as read.
            if (lEP != null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }

        /// <summary>
        /// 导入金思路主线
        /// </summary>
        /// <param name="path">文件路径类数据</param>
        /// <param name="geometricModel">几何模型</param>
        /// <param name="featureFactory">特征工厂</param>
        /// <param name="objectSpace">实体空间</param>
        /// <param name="planSpace">平模型规则空间</param>
        /// <returns></returns>
        private static LinearEntity2dInPlan ImportJinSiLuPM(FilePath path, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace, PlanSpace planSpace)
        {
            LinearEntity2dInPlan lEP = null;
            if (string.IsNullOrEmpty(path.roadName)) { MessageBox.Show("路线名称不能为空"); return null; }
            // Like the DPF importer, this format reads everything from dpfPath; pmPath, dlPath and
            // zdPath are not used.
            if (string.IsNullOrEmpty(path.dpfPath)) { MessageBox.Show("DPF文件路径不能为空"); return null; }

            // One data object supplies the start station, the plan line, the stationing and the
            // profile, in that order.
            JinSiLuData.BrfTxtData dataFiles = new JinSiLuData.BrfTxtData(path.dpfPath);//读取brd格式的文件
            double sta = dataFiles.StartStation;//读取路线起始里程
            LinearElement element = dataFiles.DPFDataToORDLine();//创建平面线
            lEP = RoadUtil.CovertToLinearOfPC(path.roadName, sta, element, geometricModel, featureFactory, objectSpace);

            // Stations are applied to the entity before the profile is read, so the profile
            // conversion sees the final stationing.
            dataFiles.SetStation(objectSpace, lEP);  //格式统一
            /***********读入纵面数据**********************/       
            ProfileElement profileele = dataFiles.SQXDataToORDLine(lEP);
            // The profile is always read here. The long section space is reused when present,
            // otherwise created for the entity.
            LongSectionSpace lsSpace = lEP.LongSectionSpace;
            if (lsSpace == null)
            {
                lsSpace = LongSectionSpace.CreateInstance(objectSpace, lEP);
            }
            RoadUtil.SetProfileLinear(lEP, profileele, lsSpace, featureFactory, objectSpace);
            // The optional rule pass uses the same snapshot, rule and compare order as the other
            // importers.
            if (path.IsApplyRules)
            {
                List<LinearElement> ruledlinearelements = null;
                LORDEVELCifUpdater.CreatePreRuledData(lEP, ref ruledlinearelements);
                LORDEVELCifUpdater.RuleLinearEntity(objectSpace, geometricModel, planSpace, lEP, GeometryCommand.Settings.CommandRuleActivation, false); // 对线性进行规则化
                LORDEVELCifUpdater.CompareRuledAgainstPreruledElements(lEP, ruledlinearelements);
            }
            // The entity is persisted after profile and ruling, so one PersistChanges covers all
            // changes made above.
            if (lEP != null)
            {
                objectSpace.PersistChanges(lEP);
            }
            return lEP;
        }
    }
}

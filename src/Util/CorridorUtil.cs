/*
 * Creates road corridors in a civil geometry model and attaches templates and parametric ramps to
 * them. CreateCorridor uses GetCorridor to find a corridor by road name and corridor name, or adds
 * a new main roadway corridor on the road's plan alignment, and then drops an .itl template over a
 * station range on the corridor's base rule. AddParameterControl uses the same lookup to add
 * linear ramp constraints to a corridor that already exists. Edited objects are handed to the
 * object space's PersistChanges. GetNextAvailableBridgeName picks a numbered name that no corridor
 * in the model already has.
 */
using System;
using System.Collections.Generic;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;

namespace LORDEVEL.PublicFunc.Util
{
    public class CorridorUtil
    {
        /// <summary>
        /// 创建走廊
        /// </summary>
        /// <param name="roadName">路线名名称</param>
        /// <param name="corridorName">走廊名称,注意一定不能重名</param>
        /// <param name="startDis">开始桩号</param>
        /// <param name="endDis">结束桩号</param>
        /// <param name="itlPath">模板文件路径</param>
        /// <param name="tempaltePath">具体的模板名称</param>
        /// <param name="model">model名称</param>
        /// <param name="space">space对象</param>
        public static void CreateCorridor(string roadName,string corridorName,double startDis, double endDis,string itlPath,string tempaltePath, GeometricModel model,IObjectSpace space)
        {
            Bentley.CifNET.GeometryModel.RoadwayDesigner.BaseCorridorRule BCR = null;
            // An existing corridor with the same road and corridor names is reused, so a second
            // call adds another template drop to it rather than a second corridor.
            Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor corridor= GetCorridor(roadName, corridorName, model, space);
            if(corridor ==null)
            {
                BCR = null;
            }
            else
            {
                BCR = corridor.BaseRule;
            }

            if (BCR==null)
            {
                // The road's plan entity becomes the new corridor's base horizontal; when it is
                // not found, the method returns without creating or changing anything.
                LinearEntity roadCenter = RoadUtil.GetPlanEntityOfRoadFromAllModel(model, roadName);
                if (roadCenter == null)
                {
                    return  ;
                }
                Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor corridor1 = model.AddCorridor(corridorName, roadCenter, Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor.CorridorType.Roadway, Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor.CorridorSubType.MainCorridor);

                BCR = corridor1.BaseRule;
                // The model and the new corridor are persisted before the template drop is added
                // to the corridor's base rule.
                space.PersistChanges(model);
                space.PersistChanges(corridor1);
            }
            LinearEntity BaseHorizontal = BCR.BaseHorizontal;
            // This is a direct cast, so a base horizontal that is not a LinearEntity2dInPlan
            // throws InvalidCastException here.
            LinearEntity2dInPlan BaseHorizontal2 = (Bentley.CifNET.GeometryModel.LinearEntity2dInPlan)BaseHorizontal;
            double startStation = new double();
            if (BaseHorizontal2.StationingEntity != null)
            {
                startStation = BaseHorizontal2.StationingEntity.StartStation;
            }

               double startSta= startDis;
               double stopSta= endDis;
            // The start and end distances are wrapped as station entries in the SE_K_PlusNNN
            // format and combined into the range that the template drop covers.
            DistanceAlongEntry startDistEntry = Bentley.CifNET.GeometryModel.DistanceAlongEntry.CreateForUI(startSta);
            startDistEntry.Format = AlignmentStationFormat.SE_K_PlusNNN;
            DistanceAlongEntry distEty = Bentley.CifNET.GeometryModel.DistanceAlongEntry.CreateForUI(stopSta);
            distEty.Format = AlignmentStationFormat.SE_K_PlusNNN;
            DistanceDefinition Distance = new Bentley.CifNET.GeometryModel.DistanceDefinition(startDistEntry, distEty);

            string ItlPath = itlPath;
            string tempName = tempaltePath;//当前模板名称
            // When the path is empty or names no existing file, the default template library is
            // used instead, and the same template name is then looked up in that library.
            if (string.IsNullOrEmpty(ItlPath) || !System.IO.File.Exists(ItlPath))
            {
                ItlPath = TemplateHelpers.GetDefaultTemplateLibraryPath();
            }

            bool IsInstance = true;
            // GetTemplateXml sets IsInstance, which is passed straight to the Template
            // constructor; LibraryPath records the library that was actually used.
            Bentley.CifNET.GeometryModel.RoadwayDesigner.Template template = new Bentley.CifNET.GeometryModel.RoadwayDesigner.Template(TemplateHelpers.GetTemplateXml(ItlPath, tempName, out IsInstance), IsInstance);
            template.LibraryPath = ItlPath;

            // The base rule is used as a CorridorRule to add the drop; afterwards the template,
            // the drop and the base horizontal are each persisted.
            TemplateDrop templateDrop = (BCR as Bentley.CifNET.GeometryModel.RoadwayDesigner.CorridorRule).AddTemplateDrop(Distance, DistanceEntry.CreateForUI( 25 ), template, DistanceEntry.CreateForUI( 0), DistanceEntry.CreateForUI( 0), space,"1");
            space.PersistChanges(template);
            space.PersistChanges(templateDrop);
            space.PersistChanges(BaseHorizontal);
        }

        public static Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor GetCorridor(string roadName, string corridorName,GeometricModel model, IObjectSpace space)
        {
            Bentley.CifNET.GeometryModel.LinearEntity RoadOrigin = null;
            // Corridors are searched in collection order. The first one whose base horizontal is
            // named roadName and whose own name is corridorName is returned, both compared exactly
            // and case-sensitively; null means no corridor matched.
            foreach (Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor corridor in model.CorridorSet.Corridors)
            {
                RoadOrigin = corridor.BaseRule.BaseHorizontal;
                if (roadName == RoadOrigin.Name && corridorName==corridor.Name)
                {
                    return corridor;
                }
            }
            return null;
        }

        /// <summary>
        /// 为走廊添加参数控件
        /// </summary>
        /// <param name="roadName"></param>
        /// <param name="corridorName"></param>
        /// <param name="startDis"></param>
        /// <param name="endDis"></param>
        /// <param name="model"></param>
        /// <param name="space"></param>
        public void AddParameterControl(string roadName, string corridorName, double startDis, double endDis, List<string> labels, List<double> startValues, List<double> stopValues, GeometricModel model, IObjectSpace space)
        {
            Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor corridor = GetCorridor(roadName, corridorName, model, space);
            // Nothing is added when no corridor matches both names.
            if (corridor == null)
            {
                return;
            }
            Bentley.CifNET.GeometryModel.RoadwayDesigner.BaseCorridorRule BCR = corridor.BaseRule;
            LinearEntity2dInPlan BaseHorizontal2 = BCR.BaseHorizontal as Bentley.CifNET.GeometryModel.LinearEntity2dInPlan;
            double startStation = new double();
            if (BaseHorizontal2.StationingEntity != null)
            {
                startStation = BaseHorizontal2.StationingEntity.StartStation;
            }
            DistanceDefinition Distance = new Bentley.CifNET.GeometryModel.DistanceDefinition(Bentley.CifNET.GeometryModel.DistanceAlongEntry.CreateForUI(startDis), Bentley.CifNET.GeometryModel.DistanceAlongEntry.CreateForUI(endDis));
            // Each label gets one LinearRampValue constraint over the same range, from
            // startValues[index] to stopValues[index], so both lists need at least as many entries
            // as labels. Example: label "W" with 3.5 and 4.0 over 1000 to 1200 ramps W from 3.5 to
            // 4.0.
            for(int index=0;index<labels.Count;index++)
            {
                BCR.AddParametricConstraint(Distance, labels[index], Bentley.CifNET.GeometryModel.RoadwayDesigner.ParametricConstraint.ParametricConstraintType.LinearRampValue, startValues[index], stopValues[index]);
            }
            
            // The base rule and the corridor are persisted once, after all the constraints have
            // been added.
            space.PersistChanges(BCR);
            space.PersistChanges(corridor);
        }


        /// <summary>
        /// 获取下一个可用的桥名
        /// </summary>
        /// <param name="prefix">带前缀的名称</param>
        /// <param name="model">model对象</param>
        /// <returns>下一个可用名称</returns>
        public static string GetNextAvailableBridgeName(string prefix, Bentley.CifNET.GeometryModel.GeometricModel model)
        {
            if (model == null)
            {
                // Without a model, the bare prefix is returned with no number appended.
                return prefix;
            }
            // Numbering starts at 1. When the model has no corridor set, this first candidate is
            // returned without being checked.
            var nextName = prefix + "1";
            var corridorSet = model.CorridorSet;
            if (corridorSet != null)
            {
                int id = 1;
                List<string> names = new List<string>();
                foreach (Bentley.CifNET.GeometryModel.RoadwayDesigner.Corridor c in corridorSet.Corridors)
                {
                    // Names are gathered once; Contains compares them exactly and
                    // case-sensitively, so an existing "bridge1" does not block "Bridge1".
                    names.Add(c.Name);
                }
                // prefix1, prefix2 and so on are tried in turn, and the first name that no corridor
                // has is returned. Example: with corridors "C1" and "Bridge1" and prefix "Bridge",
                // the result is "Bridge2".
                while (names.Contains(nextName))
                {
                    id++;
                    nextName = prefix + id.ToString();
                }
            }
            return nextName;
        }

    }
}

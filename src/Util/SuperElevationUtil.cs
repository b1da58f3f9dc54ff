/*
 * Creates and links superelevation data for a plan alignment in a civil geometric model. Section
 * creation first resolves the alignment to a horizontal linear entity that already drives a
 * superelevation section through a start-end distance rule. If there is none, it builds such a
 * rule and uses its target, and sections are added to that entity over absolute distance ranges.
 * Lanes are then added to a section, and transitions for lanes whose names are already in the
 * section can be read from a delimited text file. Assigning a section to a corridor maps pivot
 * changes per lane name, then adds superelevation point controls for lanes named L and R and
 * persists each new object through the object space.
 */
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Formatting;
using Bentley.CifNET.Geometry;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.ContentManagement;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.GeometryModel.SuperElevation;
using Bentley.CifNET.Graphics;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.DgnPlatformNET;

using System;
using System.Collections.Generic;
using System.IO;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// A set of static helpers with no state of their own; each method works only on the model
    /// objects, files and object space passed in, and relies on the model's own add and persist
    /// calls.
    /// </summary>
    public class SuperElevationUtil
    {

        /// <summary>
        /// Returns the horizontal linear entity that sections should be placed on. If the first
        /// start-end distance rule referenced by road targets a Horizontal entity, and another rule
        /// that targets a SuperElevation entity with a section rule also references that entity,
        /// the Horizontal target is returned. Otherwise a new start-end distance rule is built over
        /// road's full plan length and persisted, and CopyStationEquations is called on it. Its
        /// target is then marked Horizontal and returned.
        /// CreateSingerSuperElevationSectionNamedEntity repeats this search inline.
        /// </summary>
        public static LinearEntity2dInPlan CreateLineRule(LinearEntity2dInPlan road, IObjectSpace activeObjectSpace, GeometricModel model)
        {
            road.AdjustDistanceAlongThisToDistanceAlongBase(0);
            road.AdjustDistanceAlongThisToDistanceAlongBase(road.BaseGeometry.Length);
            LinElemToLinElemStartEndDistanceRule lxrule = null;
            if (road != null)
            {
                foreach (LinElemToLinElemStartEndDistanceRule rule in road.GetRuleReferences<LinElemToLinElemStartEndDistanceRule>())
                {
                    // A rule counts only when its target exists and is classed Horizontal; the
                    // inner search then looks at the rules that refer to that target.
                    if (rule != null && rule.TargetLinearEntity != null && rule.TargetLinearEntity.GeometryClass == GeometryClass.Horizontal)
                    {
                        foreach (LinElemToLinElemStartEndDistanceRule mlxrule in rule.TargetLinearEntity.GetRuleReferences<LinElemToLinElemStartEndDistanceRule>())
                        {
                            // Skips the rule already in hand (mlxrule != rule) and keeps only
                            // rules whose target is classed SuperElevation.
                            if (mlxrule != null && mlxrule != rule && mlxrule.TargetLinearEntity != null && mlxrule.TargetLinearEntity.GeometryClass == GeometryClass.SuperElevation)
                            {
                                // Entering this loop body at all means the superelevation entity
                                // has at least one section rule; the first one found is enough to
                                // accept the outer rule.
                                foreach (SuperElevationSectionNamedEntityRule lxsrule in mlxrule.TargetLinearEntity.GetRuleReferences<SuperElevationSectionNamedEntityRule>())
                                {
                                    lxrule = rule;
                                    break;
                                }
                                // Stops scanning the horizontal entity's rules as soon as one
                                // qualifying superelevation link is found.
                                if (lxrule != null)
                                {
                                    break;
                                }

                            }

                        }
                        if (lxrule != null)
                        {
                            // Switches to the horizontal target, so sections get added to the
                            // entity that already carries superelevation instead of the input
                            // alignment.
                            road = lxrule.TargetLinearEntity as LinearEntity2dInPlan;
                        }
                    }
                    // Leaves the loop after the first rule reference whatever its outcome, so only
                    // that one reference is ever checked.
                    break;
                }
            }
            // Reached when road has no rule references, when its first rule fails the Horizontal
            // test, or when no qualifying superelevation link was found; in each case road still
            // refers to the input entity here.
            if (lxrule == null)
            {
                LinearEntity2dInPlan newr = road;
                if (newr != null)
                {
                    // The new rule spans the whole plan length, from 0 to PlanGeometry.Length,
                    // with the default distance definition method at both ends.
                    double newend = newr.PlanGeometry.Length;
                    DistanceAlongEntry newstart = DistanceAlongEntry.CreateForUI(0);
                    DistanceAlongEntry newstop = DistanceAlongEntry.CreateForUI(newend);
                    DistanceDefinitionMethod definitionMethod = default(DistanceDefinitionMethod);
                    DistanceDefinition newDistanceDefinition = new DistanceDefinition(default(DistanceDefinitionMethod), newstart, definitionMethod, newstop);
                    // The civil model is fetched or created first, so this also works in an object
                    // space that has none yet; the rule is placed in the plan space of the passed
                    // model.
                    lxrule = new LinElemToLinElemStartEndDistanceRule(CivilModel.GetCivilModelAndCreateIfDontExist(activeObjectSpace), model.PlanSpace, newr, newDistanceDefinition, newr, false, false, true);
                    activeObjectSpace.PersistChanges(lxrule);
                    // Makes sure the geometric model has its 3D space before station equations are
                    // copied and the rule's target is read back.
                    Helpers.CreateThreeDSpaceIfNotExistAndPersist(GeometricModel.GetGeometricModelAndCreateIfDontExist(activeObjectSpace), activeObjectSpace);
                    lxrule.CopyStationEquations();
                    road = lxrule.TargetLinearEntity as LinearEntity2dInPlan;
                    // Tags the new target Horizontal, the same class the search above requires of
                    // a rule target, and persists that change.
                    road.GeometryClass = GeometryClass.Horizontal;
                    activeObjectSpace.PersistChanges(road);
                }
            }
            return road;
        }

        /// <summary>
        /// Adds one section covering startDis to endDis on road, as absolute distances at both ends
        /// formatted to four decimals. The name gets "-1" appended, so "A" becomes "A-1". road is
        /// used as given; CreateMultiSuperElevationSectionNamedEntity passes the entity from
        /// CreateLineRule. A null result from the model is returned without symbology or
        /// persistence.
        /// </summary>
        public static SuperElevationSectionNamedEntity CreateSuperElevationSectionNamedEntity(LinearEntity2dInPlan road
            , String superElevationName
            , double startDis
            , double endDis
            , Bentley.CifNET.Model.IFeatureFactory factory
            , IObjectSpace activeObjectSpace
            , GeometricModel model)
        {

            DistanceAlongEntry p_StartDistance = DistanceAlongEntry.CreateForUI(startDis);
            p_StartDistance.Format = Bentley.CifNET.Formatting.CommonFormat.Real4;
            DistanceAlongEntry p_EndDistance = DistanceAlongEntry.CreateForUI(endDis);
            p_EndDistance.Format = Bentley.CifNET.Formatting.CommonFormat.Real4;
            // Both ends use AbsoluteDistance, so startDis and endDis are read as absolute
            // distances along road.
            DistanceDefinition p_LinearEntityDistanceDefinition = new DistanceDefinition(DistanceDefinitionMethod.AbsoluteDistance, p_StartDistance, DistanceDefinitionMethod.AbsoluteDistance, p_EndDistance);
            SuperElevationSectionNamedEntity m = model.AddSuperElevationSection(superElevationName + "-1", road, p_LinearEntityDistanceDefinition, factory);
            if (m != null)
            {
                // Attaches the plan template named in the section rule's settings, when there is
                // one, before the section is persisted.
                SetSymbologyProxy(m, activeObjectSpace);
                activeObjectSpace.PersistChanges(m);
            }
            return m;
        }

        /// <summary>
        /// Combines the rule search of CreateLineRule with CreateSuperElevationSectionNamedEntity.
        /// road is first replaced by the horizontal entity already linked to superelevation, or by
        /// the target of a newly built full-length rule. Then one section named superElevationName
        /// plus "-1" is added over startDis to endDis. A null road skips both the search and the
        /// rule creation and goes straight to AddSuperElevationSection.
        /// </summary>
        public static SuperElevationSectionNamedEntity CreateSingerSuperElevationSectionNamedEntity(LinearEntity2dInPlan road
            , string superElevationName
            , double startDis
            , double endDis
            , IFeatureFactory factory
            , IObjectSpace activeObjectSpace
            , GeometricModel model
            )
        {
            LinElemToLinElemStartEndDistanceRule lxrule = null;
            if (road != null)
            {
                foreach (LinElemToLinElemStartEndDistanceRule rule in road.GetRuleReferences<LinElemToLinElemStartEndDistanceRule>())
                {
                    if (rule != null && rule.TargetLinearEntity != null && rule.TargetLinearEntity.GeometryClass == GeometryClass.Horizontal)
                    {
                        foreach (LinElemToLinElemStartEndDistanceRule mlxrule in rule.TargetLinearEntity.GetRuleReferences<LinElemToLinElemStartEndDistanceRule>())
                        {
                            if (mlxrule != null && mlxrule != rule && mlxrule.TargetLinearEntity != null && mlxrule.TargetLinearEntity.GeometryClass == GeometryClass.SuperElevation)
                            {
                                foreach (SuperElevationSectionNamedEntityRule lxsrule in mlxrule.TargetLinearEntity.GetRuleReferences<SuperElevationSectionNamedEntityRule>())
                                {
                                    lxrule = rule;
                                    break;
                                }
                                if (lxrule != null)
                                {
                                    break;
                                }

                            }

                        }
                        if (lxrule != null)
                        {
                            road = lxrule.TargetLinearEntity as LinearEntity2dInPlan;
                        }
                    }
                    // As in CreateLineRule, only the first rule reference is ever examined.
                    break;
                }
            }
            // Same fallback as CreateLineRule: a full-length rule from 0 to PlanGeometry.Length is
            // created and persisted, and its target, tagged Horizontal, replaces road.
            if (lxrule == null)
            {
                LinearEntity2dInPlan newr = road;
                if (newr != null)
                {
                    double newend = newr.PlanGeometry.Length;
                    DistanceAlongEntry newstart = DistanceAlongEntry.CreateForUI(0);
                    DistanceAlongEntry newstop = DistanceAlongEntry.CreateForUI(newend);
                    DistanceDefinitionMethod definitionMethod = default(DistanceDefinitionMethod);
                    DistanceDefinition newDistanceDefinition = new DistanceDefinition(default(DistanceDefinitionMethod), newstart, definitionMethod, newstop);
                    lxrule = new LinElemToLinElemStartEndDistanceRule(CivilModel.GetCivilModelAndCreateIfDontExist(activeObjectSpace), model.PlanSpace, newr, newDistanceDefinition, newr, false, false, true);
                    activeObjectSpace.PersistChanges(lxrule);
                    Helpers.CreateThreeDSpaceIfNotExistAndPersist(GeometricModel.GetGeometricModelAndCreateIfDontExist(activeObjectSpace), activeObjectSpace);
                    lxrule.CopyStationEquations();
                    road = lxrule.TargetLinearEntity as LinearEntity2dInPlan;
                    road.GeometryClass = GeometryClass.Horizontal;
                    activeObjectSpace.PersistChanges(road);

                }

            }

            DistanceAlongEntry p_StartDistance = DistanceAlongEntry.CreateForUI(startDis);
            p_StartDistance.Format = Bentley.CifNET.Formatting.CommonFormat.Real4;
            DistanceAlongEntry p_EndDistance = DistanceAlongEntry.CreateForUI(endDis);
            p_EndDistance.Format = Bentley.CifNET.Formatting.CommonFormat.Real4;
            DistanceDefinition p_LinearEntityDistanceDefinition = new DistanceDefinition(DistanceDefinitionMethod.AbsoluteDistance, p_StartDistance, DistanceDefinitionMethod.AbsoluteDistance, p_EndDistance);
            // The section name always ends in "-1", whichever branch supplied road.
            SuperElevationSectionNamedEntity m = model.AddSuperElevationSection(superElevationName + "-1", road, p_LinearEntityDistanceDefinition, factory);
            if (m != null)
            {
                SetSymbologyProxy(m, activeObjectSpace);
                activeObjectSpace.PersistChanges(m);
            }
            return m;
        }

        /// <summary>
        /// Splits startDis to endDis into sections, cutting at the middle of each stretch between
        /// neighbouring horizontal curves that lies strictly inside the range. It then adds one
        /// section per piece on the entity returned by CreateLineRule. Example: range 0 to 1000
        /// with one curve stopping at 300 and the next starting at 500 gives stations 0, 400 and
        /// 1000, and sections mSect0-1 (0 to 400) and mSect1-1 (400 to 1000). With fewer than two
        /// curves the whole range becomes a single section.
        /// </summary>
        public static List<SuperElevationSectionNamedEntity> CreateMultiSuperElevationSectionNamedEntity(LinearEntity2dInPlan road
            , String superElevationName
            , double startDis
            , double endDis
            , Bentley.CifNET.Model.IFeatureFactory factory
            , IObjectSpace activeObjectSpace
            , GeometricModel model)
        {
            List<double> allsta = new List<double>();
            List<SuperElevationSectionNamedEntity> sups = new List<SuperElevationSectionNamedEntity>();
            allsta.Add(startDis);
            allsta.Add(endDis);
            // Curve distances are along road and are converted to base distances below before
            // being compared with startDis and endDis.
            List<SuperElevationHelpers.CurveInfo> curves = SuperElevationHelpers.GetCurveSets(road.PlanGeometry);

            if (curves != null && curves.Count > 1)
            {
                // Each pair of neighbouring curves, i-1 and i, bounds one stretch from the stop of
                // curve i-1 to the start of curve i.
                for (int i = 1; i < curves.Count; i++)
                {

                    double end = road.AdjustDistanceAlongThisToDistanceAlongBase(curves[i].StartCurveDistance);
                    double start = road.AdjustDistanceAlongThisToDistanceAlongBase(curves[i - 1].StopCurveDistance);
                    // The stretch must lie strictly inside the requested range and have positive
                    // length; a stretch touching startDis or endDis, or one of zero or negative
                    // length, adds no cut.
                    if (startDis < start && end < endDis && end - start > 0)
                    {
                        // Cuts at the midpoint; for example, a stretch from 300 to 500 adds 400.
                        allsta.Add((end + start) / 2);
                    }
                }
            }
            // Sorting places the cuts between the two ends and also puts startDis and endDis in
            // ascending order if they were passed the other way round.
            allsta.Sort();
            // The line rule is resolved once, so every section made in this call goes onto the
            // same entity.
            LinearEntity2dInPlan newRoad = SuperElevationUtil.CreateLineRule(road, activeObjectSpace, model);
            // N stations give N-1 sections, each running from one station to the next and numbered
            // from 0.
            for (int i = 0; i < allsta.Count - 1; i++)
            {
                // A null result from CreateSuperElevationSectionNamedEntity is still added to the
                // returned list.
                sups.Add(SuperElevationUtil.CreateSuperElevationSectionNamedEntity(newRoad, "mSect" + i.ToString(), allsta[i], allsta[i + 1], factory, activeObjectSpace, model));
            }
            // The model is persisted once, after all sections have been added.
            activeObjectSpace.PersistChanges(model);
            return sups;
        }

        /// <summary>
        /// Adds one lane to section with the given description, type, side, offset, width and cross
        /// slope (slpoe), and attaches lane symbology through Helpers. When the section has a rule,
        /// the lane is added through that rule inside a compute bracket on the rule's target
        /// section, and the rule is persisted if a lane was made. Otherwise the lane is added on
        /// the section itself, and the section's rule and the lane are both persisted. Either path
        /// returns the new lane or null.
        /// </summary>
        public static SuperElevationNamedEntity CreateSuperElevationLaneNamedEntity(SuperElevationSectionNamedEntity section
            , string descrip
            , SuperElevationType type
            , Side side
            , double offset
            , double width
            , double slpoe
            , IObjectSpace activeObjectSpace)
        {

            SuperElevationSectionNamedEntityRule srule = section.Rule;
            // The application mode decides how neighbouring superelevation is treated in the block
            // below; here it is set to Default.
            SuperElevationApplication lxapp = SuperElevationApplication.Default;
            if (srule != null)
            {
                // Opens a compute bracket on the section that the rule targets; the EndCompute
                // call below closes it after the lane and any transitions have been added.
                srule.TargetSuperElevationSection.BeginCompute(true);
                SuperElevationNamedEntity lxsup = srule.AddSuperElevation(
                    descrip
                    , new OptionEntry<SuperElevationType>(type)
                    , new OptionEntry<Side>(side)
                    , DistanceEntry.CreateForUI(offset)
                    , DistanceEntry.CreateForUI(width)
                    , SlopeEntry.CreateForUI(slpoe));
                // Only modes other than Default add boundary transitions to the new lane.
                if (lxapp != SuperElevationApplication.Default)
                {
                    // The lane's adjusted start and end, formatted to four decimals, are where
                    // boundary transitions are placed.
                    DistanceAlongEntry lxstart = DistanceAlongEntry.CreateForUI(lxsup.AdjustedStartDistance);
                    DistanceAlongEntry lxstop = DistanceAlongEntry.CreateForUI(lxsup.AdjustedEndDistance);
                    lxstart.Format = CommonFormat.Real4;
                    lxstop.Format = CommonFormat.Real4;
                    SuperElevationNamedEntity before = null;
                    SuperElevationNamedEntity after = null;
                    lxsup.GetAdjacentSuperelevation(lxsup.StartDistance, ref before, ref after);
                    PivotEdgeType beforeT = PivotEdgeType.LeftPivotEdge;
                    double beforeCS = 0;
                    PivotEdgeType afterT1 = beforeT;
                    PivotEdgeType afterT2 = beforeT;
                    SuperElevationTransitionType beforeT1 = SuperElevationTransitionType.Linear;
                    SuperElevationTransitionType beforeT2 = SuperElevationTransitionType.Linear;
                    if (lxsup != null)
                    {
                        // Captures the lane's normal cross slope and the pivot and transition type
                        // already in effect at its start and end, so boundary transitions can
                        // reuse them.
                        beforeCS = lxsup.NormalCrossSlope;
                        lxsup.GetAdjacentTransitionDataAtDistance(lxstart.Value, ref afterT1, ref beforeT1);
                        lxsup.GetAdjacentTransitionDataAtDistance(lxstop.Value, ref afterT2, ref beforeT2);

                    }
                    // Remove mode: adds one transition at each end, both at the requested slope,
                    // reusing the pivot and transition type found there.
                    if (lxapp == SuperElevationApplication.RemoveAdjacentSuperelevation)
                    {
                        lxsup.AddSuperTransition(lxstart, SlopeEntry.CreateForUI(slpoe), new OptionEntry<PivotEdgeType>(afterT1), new OptionEntry<SuperElevationTransitionType>(beforeT1)
                            , new OptionEntry<RDSuperPointType>(RDSuperPointType.Undefined), 0, false);
                        lxsup.AddSuperTransition(lxstop, SlopeEntry.CreateForUI(slpoe), new OptionEntry<PivotEdgeType>(afterT2), new OptionEntry<SuperElevationTransitionType>(beforeT2)
                            , new OptionEntry<RDSuperPointType>(RDSuperPointType.Undefined), 0, false);
                    }
                    else if (lxapp == SuperElevationApplication.KeepAdjacentSuperelevation)
                    {
                        // Keep mode: the start transition holds the normal cross slope and is
                        // disconnected from the slopes on both sides.
                        SuperElevationTransitionEntity lxtran1 = lxsup.AddSuperTransition(lxstart, SlopeEntry.CreateForUI(beforeCS), new OptionEntry<PivotEdgeType>(afterT1), new OptionEntry<SuperElevationTransitionType>(beforeT1)
                            , new OptionEntry<RDSuperPointType>(RDSuperPointType.Undefined), 0, false);
                        if (lxtran1 != null)
                        {
                            lxtran1.SetSlopeConstraint(new OptionEntry<SuperElevationSlopeConstraintType>(SuperElevationSlopeConstraintType.DisconnectedToPreviousAndDisconnectedToNext), lxsup, null, null);
                        }
                        if (lxsup != null)
                        {
                            // Each existing transition within the lane's range is copied onto the
                            // lane and tied to its source: its distance is held at the adjusted
                            // station and offset, and its cross slope is computed automatically
                            // from the source.
                            foreach (SuperElevationTransitionEntity transitionEntity in lxsup.GetTransitions(lxstart.Value, lxstop.Value))
                            {
                                SuperElevationTransitionEntity lxtran = lxsup.AddSuperTransition(transitionEntity.DistanceEntry.DeepCopy() as DistanceAlongEntry, SlopeEntry.CreateForUI(transitionEntity.CrossSlope), new OptionEntry<PivotEdgeType>(transitionEntity.PivotType)
                                    , new OptionEntry<SuperElevationTransitionType>(transitionEntity.Type), new OptionEntry<RDSuperPointType>(transitionEntity.RDPointType), transitionEntity.NonLinearCurveLength, false);
                                if (lxtran != null)
                                {
                                    lxtran.SetDistanceConstraint(new OptionEntry<SuperElevationDistanceConstraintType>(SuperElevationDistanceConstraintType.MaintainAdjustedStationAndOffset), transitionEntity, null, DoubleEntry.CreateForUI(0));
                                    lxtran.SetSlopeConstraint(new OptionEntry<SuperElevationSlopeConstraintType>(SuperElevationSlopeConstraintType.ComputeCrossSlopeAutomatically), null, transitionEntity, null);
                                }

                            }
                        }
                        // The end transition mirrors the start one, with the normal cross slope
                        // and disconnected on both sides.
                        SuperElevationTransitionEntity lxtran2 = lxsup.AddSuperTransition(lxstop, SlopeEntry.CreateForUI(beforeCS), new OptionEntry<PivotEdgeType>(afterT2), new OptionEntry<SuperElevationTransitionType>(beforeT2)
                            , new OptionEntry<RDSuperPointType>(RDSuperPointType.Undefined), 0, false);
                        if (lxtran2 != null)
                        {
                            lxtran2.SetSlopeConstraint(new OptionEntry<SuperElevationSlopeConstraintType>(SuperElevationSlopeConstraintType.DisconnectedToPreviousAndDisconnectedToNext), lxsup, null, null);
                        }

                    }

                }
                // Closes the compute bracket opened before AddSuperElevation.
                srule.TargetSuperElevationSection.EndCompute();
                if (lxsup != null)
                {
                    // Symbology and persistence happen only for a lane that was actually made;
                    // here the section rule is persisted rather than the lane.
                    SetSymbologyProxy(activeObjectSpace, lxsup, section);
                    activeObjectSpace.PersistChanges(srule);
                }
                return lxsup;
            }
            // Path for a section without a rule: the lane is added on the section directly, with
            // the same arguments.
            SuperElevationNamedEntity ssup = section.AddSuperElevation(descrip,
                new OptionEntry<SuperElevationType>(type), new OptionEntry<Side>(side), DistanceEntry.CreateForUI(offset),
                DistanceEntry.CreateForUI(width), SlopeEntry.CreateForUI(slpoe));
            if (ssup != null)
            {
                SetSymbologyProxy(activeObjectSpace, ssup, section);
                activeObjectSpace.PersistChanges(section.Rule);
                activeObjectSpace.PersistChanges(ssup);

            }
            return ssup;
        }
        /// <summary>
        /// Reads transitions from the file at fullPath into the section's lanes through
        /// ImportTransitions. It then persists the rule of every lane that received a transition,
        /// followed by the section's rule. A missing file gives an empty list, so only the section
        /// rule is persisted.
        /// </summary>
        public static void ImportSuperElevation(SuperElevationSectionNamedEntity section, string fullPath, IObjectSpace activeObjectSpace)
        {
            SuperElevationSectionNamedEntityRule srule = section.Rule;
            List<SuperElevationNamedEntityRule> superElevationNamedEntityRules = ImportTransitions(section, fullPath);
            foreach (SuperElevationNamedEntityRule superElevationNamedEntityRule in superElevationNamedEntityRules)
            {
                activeObjectSpace.PersistChanges(superElevationNamedEntityRule);
            }
            activeObjectSpace.PersistChanges(srule);
        }
        /// <summary>
        /// 横断面与线路关联
        /// </summary>
        public static void AssignSuperElevation(SuperElevationSectionNamedEntity section, Corridor corridor, IObjectSpace activeObjectSpace
        , double startDis,
        double endDis,
        string SuperPoint1,
        string SuperPoint2,
        string PivotPoint1,
        string PivotPoint2)
        {
            // Runs first, inside its own compute bracket on the section, before any point control
            // is added.
            MapControlLines(section, corridor, activeObjectSpace);
            // Only lanes named exactly L and R are linked to the corridor; other lane names in the
            // section get no point control here.
            SuperElevationNamedEntity lxLSuperElevationNamedEntity = section.SuperElevationNameSet.Get("L") as SuperElevationNamedEntity;
            SuperElevationNamedEntity lxRSuperElevationNamedEntity = section.SuperElevationNameSet.Get("R") as SuperElevationNamedEntity;
            if (lxLSuperElevationNamedEntity != null)
            {
                // The lane's start and end stations are projected onto the corridor's base
                // horizontal; if either projection fails, this lane is skipped.
                LinearPoint p_StartSuperElevationLocation = lxLSuperElevationNamedEntity.ProjectSuperStationToLinearElement(lxLSuperElevationNamedEntity.StartDistance, corridor.CorridorRule.BaseHorizontal.PlanGeometry);
                LinearPoint p_EndSuperElevationLocation = lxLSuperElevationNamedEntity.ProjectSuperStationToLinearElement(lxLSuperElevationNamedEntity.EndDistance, corridor.CorridorRule.BaseHorizontal.PlanGeometry);
                if (p_StartSuperElevationLocation != null && p_EndSuperElevationLocation != null)
                {
                    // Projected distances are converted to base distances, which is the range that
                    // both the overlap test and the new point control use.
                    double adjustedStartDistance = (corridor.CorridorRule.BaseHorizontal as LinearEntity2d).AdjustDistanceAlongThisToDistanceAlongBase(p_StartSuperElevationLocation.DistanceAlong);
                    double adjustedEndDistance = (corridor.CorridorRule.BaseHorizontal as LinearEntity2d).AdjustDistanceAlongThisToDistanceAlongBase(p_EndSuperElevationLocation.DistanceAlong);
                    // Priority 1 is used both when checking for an existing control and when
                    // creating one, so repeating the call with the same super point adds nothing
                    // for an overlapping range.
                    if (!IsAssociated(lxLSuperElevationNamedEntity, corridor, activeObjectSpace, SuperPoint1, PivotPoint1, adjustedStartDistance, adjustedEndDistance, 1))
                    {
                        PointControl lxpointcontrol = AddPointControl(lxLSuperElevationNamedEntity, corridor, SuperPoint1, PivotPoint1,
                            adjustedStartDistance, adjustedEndDistance, 1);
                        if (lxpointcontrol != null)
                        {
                            // AddPointControl does not persist; the control is persisted here only
                            // when one was created.
                            activeObjectSpace.PersistChanges(lxpointcontrol);
                        }
                    }
                }
            }
            // The right lane mirrors the left one, using SuperPoint2 and PivotPoint2.
            if (lxRSuperElevationNamedEntity != null)
            {
                LinearPoint p_StartSuperElevationLocation = lxRSuperElevationNamedEntity.ProjectSuperStationToLinearElement(lxRSuperElevationNamedEntity.StartDistance, corridor.CorridorRule.BaseHorizontal.PlanGeometry);
                LinearPoint p_EndSuperElevationLocation = lxRSuperElevationNamedEntity.ProjectSuperStationToLinearElement(lxRSuperElevationNamedEntity.EndDistance, corridor.CorridorRule.BaseHorizontal.PlanGeometry);
                if (p_StartSuperElevationLocation != null && p_EndSuperElevationLocation != null)
                {
                    double adjustedStartDistance = (corridor.CorridorRule.BaseHorizontal as LinearEntity2d).AdjustDistanceAlongThisToDistanceAlongBase(p_StartSuperElevationLocation.DistanceAlong);
                    double adjustedEndDistance = (corridor.CorridorRule.BaseHorizontal as LinearEntity2d).AdjustDistanceAlongThisToDistanceAlongBase(p_EndSuperElevationLocation.DistanceAlong);
                    if (!IsAssociated(lxRSuperElevationNamedEntity, corridor, activeObjectSpace, SuperPoint2, PivotPoint2, adjustedStartDistance, adjustedEndDistance, 1))
                    {
                        PointControl lxpointcontrol = AddPointControl(lxRSuperElevationNamedEntity, corridor, SuperPoint2, PivotPoint2,
                            adjustedStartDistance, adjustedEndDistance, 1);
                        if (lxpointcontrol != null)
                        {
                            activeObjectSpace.PersistChanges(lxpointcontrol);
                        }
                    }
                }
            }

            // Forces the corridor rule to re-evaluate with the new controls before the rule is
            // persisted.
            corridor.CorridorRule.ForceEvaluate(activeObjectSpace);
            activeObjectSpace.PersistChanges(corridor.CorridorRule);
        }
        /// <summary>
        /// True when the lane already has any point control under this corridor's rule, whatever
        /// its points, range or priority. A null lane, corridor rule or object space gives false.
        /// MapControlLines uses this to decide which lanes still need linking.
        /// </summary>
        private static bool IsAssociated(SuperElevationNamedEntity super, Corridor corridor, IObjectSpace activeObjectSpace)
        {
            if (super != null && corridor.CorridorRule != null && activeObjectSpace != null)
            {
                List<PointControl> pointControls = super.GetRelatedPointControls(activeObjectSpace, corridor.CorridorRule);
                if (pointControls != null && pointControls.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when an existing point control of the lane on this corridor overlaps start to stop
        /// and matches the points. A match is either a control that drives superPoint at the same
        /// priority, or one that drives pivotPoint with superPoint as its reference. Overlap is
        /// strict: a range of 100 to 200 against a control at 200 to 300 does not overlap, because
        /// 200 &gt; 200 fails. Name comparisons are case-sensitive.
        /// </summary>
        private static bool IsAssociated(SuperElevationNamedEntity super, Corridor corridor, IObjectSpace activeObjectSpace, string superPoint,
                    string pivotPoint, double start, double stop, int priority)
        {
            if (super != null && corridor.CorridorRule != null && activeObjectSpace != null)
            {
                List<PointControl> pointControls = super.GetRelatedPointControls(activeObjectSpace, corridor.CorridorRule);
                foreach (PointControl pointControl in pointControls)
                {
                    if (start < pointControl.StopStation && stop > pointControl.StartStation)
                    {
                        // First kind of match: the control drives superPoint itself.
                        if (string.Compare(superPoint, pointControl.PointName, false) == 0)
                        {
                            // A same-name control at another priority does not count, and the
                            // search moves on to the next control.
                            if (priority != pointControl.Priority)
                            {
                                continue;
                            }
                            return true;
                        }
                        else if (string.Compare(pivotPoint, pointControl.PointName, false) == 0
                            && string.Compare(superPoint, pointControl.SuperelevationReferencePoint, false) == 0)
                        {
                            // Second kind of match: the control drives pivotPoint and names
                            // superPoint as its reference, the reverse of what AddPointControl
                            // sets up. Priority is not checked here.
                            return true;
                        }
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Creates a superelevation point control on the corridor rule for lane super, driving
        /// superPoint with pivotPoint as its reference at the given priority, over
        /// adjustedStartDistance to adjustedEndDistance. It starts from the corridor's own start
        /// and stop and overrides each end only where it differs. The control is returned
        /// unpersisted; AssignSuperElevation persists it.
        /// </summary>
        private static PointControl AddPointControl(SuperElevationNamedEntity super, Corridor corridor, String superPoint, String pivotPoint,
            double adjustedStartDistance, double adjustedEndDistance, int priority)
        {
            DistanceDefinition distanceDefinition = GetDistanceDefinition(corridor);
            // An end that nearly equals the corridor's keeps the corridor's definition method. For
            // example, a lane ending at the corridor's stop station keeps whatever method the
            // corridor uses there, while any other end becomes AbsoluteDistance.
            if (!ComparisonHelpers.DistancesNearEqual(distanceDefinition.StartDistance.Value, adjustedStartDistance))
            {
                distanceDefinition.StartDistance.Value = adjustedStartDistance;
                distanceDefinition.SetDistanceByStartDistance(distanceDefinition.StartDistance, DistanceDefinitionMethod.AbsoluteDistance);
            }
            if (!ComparisonHelpers.DistancesNearEqual(distanceDefinition.EndDistance.Value, adjustedEndDistance))
            {
                distanceDefinition.EndDistance.Value = adjustedEndDistance;
                distanceDefinition.SetDistanceByEndDistance(distanceDefinition.EndDistance, DistanceDefinitionMethod.AbsoluteDistance);
            }
            PointControl control = corridor.CorridorRule.AddPointControl(distanceDefinition);
            control.Description = string.Empty;
            // Mode is constant absolute value, and all four horizontal and vertical offsets are
            // set to zero.
            control.Mode = new OptionEntry<PointControlMode>(PointControlMode.ConstantAbsoluteValue);
            control.ControlType = PointControlType.Superelevation;
            control.Superelevation = super;
            control.PointName = superPoint;
            control.ReferenceFeature = null;
            control.UseAsSecondaryAlignment = false;
            control.Priority = priority;
            control.HorizontalStartOffset = 0.0;
            control.HorizontalStopOffset = 0.0;
            control.VerticalStartOffset = 0.0;
            control.VerticalStopOffset = 0.0;
            // The pivot point is stored as the reference point, which is the pairing that
            // IsAssociated checks first.
            control.SuperelevationReferencePoint = pivotPoint;
            return control;
        }

        /// <summary>
        /// Builds a distance definition from the corridor rule's start and stop stations and their
        /// definition methods, formatted to four decimals. The entries are created here from the
        /// station numbers, so AddPointControl can change their values before handing the
        /// definition to the corridor.
        /// </summary>
        private static DistanceDefinition GetDistanceDefinition(Corridor corridor)
        {

            DistanceAlongEntry p_StartDistance = DistanceAlongEntry.CreateForUI(corridor.CorridorRule.StartStation);
            p_StartDistance.Format = CommonFormat.Real4;
            DistanceAlongEntry p_EndDistance = DistanceAlongEntry.CreateForUI(corridor.CorridorRule.StopStation);
            p_EndDistance.Format = CommonFormat.Real4;
            DistanceDefinition p_LinearEntityDistanceDefinition = new DistanceDefinition(corridor.CorridorRule.StartDistanceDefinition, p_StartDistance, corridor.CorridorRule.EndDistanceDefinition, p_EndDistance);

            return p_LinearEntityDistanceDefinition;
        }

        /// <summary>
        /// Attaches the plan template named in the section rule's linear geometry settings to the
        /// section's symbology proxy, getting or attaching the proxy first. Nothing happens for a
        /// null section, rule or settings, for a settings aspect that is not a
        /// LinearGeometryAspect, or for an empty template path.
        /// </summary>
        private static void SetSymbologyProxy(SuperElevationSectionNamedEntity section, IObjectSpace activeObjectSpace)
        {
            if (section != null && section.Rule != null && section.Rule.Settings != null)
            {
                LinearGeometryAspect LinGeoAspect = section.Rule.Settings.LinearGeometryAspect as LinearGeometryAspect;
                if (LinGeoAspect != null && !string.IsNullOrEmpty(LinGeoAspect.PlanTemplatePath))
                {
                    ISymbologyProxy symbologyProxy = SymbologyProxyProvider.GetOrAttachObjectsSymbologyProxy(activeObjectSpace, section);
                    symbologyProxy.AttachTemplate(LinGeoAspect.PlanTemplatePath);
                }
            }
        }

        /// <summary>
        /// Lane overload: hands the lane and section to Helpers.SetSymbologyProxy and returns its
        /// result unchanged.
        /// </summary>
        public static uint SetSymbologyProxy(IObjectSpace objectSpace, SuperElevationNamedEntity superElevation, SuperElevationSectionNamedEntity section)
        {
            return Helpers.SetSymbologyProxy(objectSpace, superElevation, section);
        }

        /// <summary>
        /// Resolves a level symbology's color to an RGB value and darkens it per lane. By-level
        /// colors are looked up through the level with that name, indexed colors below 256 through
        /// the file's color map, and other values are used as they are. For currentLane 1 or more,
        /// each channel loses currentLane times half of itself divided by maxLanes - 1. For
        /// example, red 200 with maxLanes 3 drops 50 per lane, to 150 for lane 1 and 100 for lane
        /// 2. maxLanes must be at least 2 for these divisions.
        /// </summary>
        private static uint GetLaneColor(DgnFile dgnFile, LevelSymbology symb, int maxLanes, int currentLane)
        {
            uint lineColorVal = symb.Symbology.Color;
            if (lineColorVal == SymbologyValue.ColorByLevel) // Color by Level
            {
                LevelHandle lvl = dgnFile.GetLevelCache().GetLevelByName(symb.Level);
                // An invalid level leaves the by-level marker value in place.
                if (lvl.IsValid)
                {
                    LevelDefinitionColor lvlColorDef = lvl.GetByLevelColor();
                    if (lvlColorDef != null)
                    {
                        lineColorVal = lvlColorDef.Color;
                        // Takes the level color through the color map of the file that defines it;
                        // when that gives no color information, the raw level color is kept.
                        ColorInformation colorInfo = DgnColorMap.ExtractElementColorInfo(lvlColorDef.Color, lvlColorDef.GetDefinitionFile());
                        if (colorInfo != null)
                        {
                            lineColorVal = Convert.ToUInt32(colorInfo.ColorDefinition.ToInt());
                        }
                    }
                }
            }
            else if (lineColorVal < 256) // Indexed Color
            {
                lineColorVal = Convert.ToUInt32(dgnFile.GetColorMap().GetColor((int)lineColorVal).ToInt());
            }
            if (currentLane >= 1) // Get Lane Color
            {
                RgbColorDef rgb = new RgbColorDef((int)lineColorVal);
                Byte r = Convert.ToByte(rgb.R / 2);
                Byte g = Convert.ToByte(rgb.G / 2);
                Byte b = Convert.ToByte(rgb.B / 2);
                // Byte division truncates: green 100 halves to 50, which gives 25 per lane with
                // maxLanes 3, while blue 50 halves to 25, which gives 12 per lane.
                r /= Convert.ToByte(maxLanes - 1);
                g /= Convert.ToByte(maxLanes - 1);
                b /= Convert.ToByte(maxLanes - 1);
                rgb.R -= Convert.ToByte(r * currentLane);
                rgb.G -= Convert.ToByte(g * currentLane);
                rgb.B -= Convert.ToByte(b * currentLane);
                lineColorVal = Convert.ToUInt32(rgb.ToInt());
            }
            return lineColorVal;
        }

        /// <summary>
        /// Groups the section's lanes by name into control lines, keeping for each name the inside
        /// and outside edge offsets with the largest magnitude. For lanes with no point control on
        /// this corridor yet, it flags the line and records each station where the lane's pivot
        /// edge changes side, placed at the matching distance on the corridor's base horizontal.
        /// The stations are then thinned to side changes, and the lines are sorted and split into
        /// left and right lists by the sign of their outside offset.
        /// </summary>
        private static void MapControlLines(SuperElevationSectionNamedEntity section, Corridor corridor, IObjectSpace activeObjectSpace)
        {
            Dictionary<string, SuperelevationControlLine> controlLines = new Dictionary<string, SuperelevationControlLine>();
            // Lane offsets and transitions are read between BeginCompute and EndCompute on the
            // section.
            section.BeginCompute(true);

            foreach (SuperElevationNamedEntity super in section.SuperElevationNameSet.SuperElevations)
            {
                if (!controlLines.ContainsKey(super.Name))
                {
                    controlLines.Add(super.Name, new SuperelevationControlLine(super.Name));
                }
                // The largest magnitude wins and keeps its sign: offsets of -3.6 and then -7.2
                // leave -7.2.
                if (Math.Abs(controlLines[super.Name].InsideOffset) < Math.Abs(super.InsideEdgeOffset))
                {
                    controlLines[super.Name].InsideOffset = super.InsideEdgeOffset;
                }
                if (Math.Abs(controlLines[super.Name].OutsideOffset) < Math.Abs(super.OutsideEdgeOffset))
                {
                    controlLines[super.Name].OutsideOffset = super.OutsideEdgeOffset;
                }

                if (!IsAssociated(super, corridor, activeObjectSpace))
                {
                    controlLines[super.Name].NeedsAssociation = true;
                    // Pivot swaps are keyed by the lane's own stations and are projected onto the
                    // corridor's base horizontal; stations that do not project are dropped.
                    SortedList<double, Side> pivots = FindPivotSwaps(super);
                    foreach (double sta in pivots.Keys)
                    {
                        LinearPoint point = super.ProjectSuperStationToLinearElement(sta, corridor.CorridorRule.BaseHorizontal.PlanGeometry);
                        if (point != null)
                        {
                            double dist = point.DistanceAlong;
                            // A station at the same distance with the same side is a duplicate and
                            // is skipped. With the other side, the new entry is moved by 0.0001
                            // until the key is free; for example, Right at 150.0 next to an
                            // existing Left becomes 150.0001.
                            if (controlLines[super.Name].Stations.ContainsKey(dist))
                            {
                                if (controlLines[super.Name].Stations[dist] == pivots[sta])
                                {
                                    continue;
                                }
                                while (controlLines[super.Name].Stations.ContainsKey(dist))
                                {
                                    dist += .0001;
                                }
                            }
                            controlLines[super.Name].Stations.Add(dist, pivots[sta]);
                        }
                    }
                }

            }
            section.EndCompute();
            // If two stations are too close, remove one of them
            foreach (string key in controlLines.Keys)
            {
                // Walks each line's stations in distance order and drops any whose side equals the
                // one before, so only side changes remain: Left, Left, Right, Right, Left becomes
                // Left, Right, Left.
                for (int i = 1; i < controlLines[key].Stations.Count; i++)
                {
                    if (controlLines[key].Stations.Values[i - 1] == controlLines[key].Stations.Values[i])
                    {
                        // RemoveAt(i--) works with the loop's i++ so the same index is checked
                        // again against its new neighbour.
                        controlLines[key].Stations.RemoveAt(i--);
                    }
                }
            }

            //Divide into left and right
            List<SuperelevationControlLine> leftControlLines = new List<SuperelevationControlLine>();
            List<SuperelevationControlLine> rightControlLines = new List<SuperelevationControlLine>();

            // Sorted by outside offset with the most negative first, and ties broken by first
            // station, as ControlLineSorter defines.
            List<SuperelevationControlLine> tempControlLines = new List<SuperelevationControlLine>(controlLines.Values);
            tempControlLines.Sort(new SuperelevationControlLine.ControlLineSorter());
            foreach (SuperelevationControlLine controlLine in tempControlLines)
            {
                // A negative outside offset goes left; zero or positive goes right.
                if (controlLine.OutsideOffset < 0)
                {
                    leftControlLines.Add(controlLine);
                }
                else
                {
                    rightControlLines.Add(controlLine);
                }
            }
        }
        /// <summary>
        /// Reads superelevation transitions from a text file and adds them to the section's lanes,
        /// returning the rules of the lanes that changed, one per lane name. Each line is split on
        /// the current culture's list separator into lane name, station, cross slope and pivot code
        /// (LS or RS). Optional fields follow: a point type code, a transition type code, and a
        /// number passed to AddSuperTransition after the point type. Each line's station and slope
        /// start a stretch that the next line's station and slope end.
        /// </summary>
        public static List<SuperElevationNamedEntityRule> ImportTransitions(SuperElevationSectionNamedEntity sec, string filename)
        {
            // A null section, or a missing or empty path, returns an empty list and changes
            // nothing.
            if (sec == null)
            {
                return new List<SuperElevationNamedEntityRule>();
            }
            SuperElevationSectionNamedEntityRule srule = sec.Rule;
            Dictionary<string, SuperElevationNamedEntityRule> lxSuperElevationNamedEntityRules = new Dictionary<string, SuperElevationNamedEntityRule>();
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                // Opened read-only with FileShare.ReadWrite, so a file that another program still
                // has open for writing can be read.
                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        char[] seperators = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator.ToCharArray();
                        List<string> linesList = new List<string>();
                        // All lines are read and trimmed up front, so each line can look ahead to
                        // the next one.
                        while (reader.Peek() >= 0)
                        {
                            string line = reader.ReadLine().Trim();
                            linesList.Add(line);
                        }
                        for (int i = 0; i < linesList.Count; i++)
                        {
                            string line = linesList[i];
                            // The last line is paired with itself, so its start and end stations
                            // and slopes are equal.
                            string nextLine = line;
                            if (i < linesList.Count - 1)
                            {
                                nextLine = linesList[i + 1];
                            }
                            if (!string.IsNullOrEmpty(line))
                            {
                                string[] tokens = line.Split(seperators);
                                string[] tokens2 = nextLine.Split(seperators);
                                // Lines with fewer than four tokens are ignored; blank lines never
                                // reach this point.
                                if (tokens.Length > 3)
                                {
                                    // Any exception while handling a line is swallowed, and only
                                    // that line is skipped. Examples are a next line with fewer
                                    // than three tokens or a number that does not parse.
                                    // Transitions already added for that line stay in place.
                                    try
                                    {
                                        for (int j = 0; j < tokens.Length; j++)
                                        {
                                            tokens[j] = tokens[j].Trim();
                                        }
                                        string lxname = tokens[0];
                                        SuperElevationNamedEntity lxSuperElevationNamedEntity = null;
                                        // Lines naming a lane that is not in the section are
                                        // ignored.
                                        if (srule.SuperElevationNameSet.ExistName(lxname))
                                            lxSuperElevationNamedEntity = srule.SuperElevationNameSet.Get(lxname) as SuperElevationNamedEntity;
                                        if (lxSuperElevationNamedEntity != null)
                                        {
                                            // Stations are parsed as station text against the
                                            // rule's base horizontal; the end comes from the next
                                            // line, whatever lane that line names.
                                            double start = SuperElevationHelpers.GetStationUnformatted(srule.BaseHorizontal as LinearEntity2dInPlan, tokens[1]);
                                            double end = SuperElevationHelpers.GetStationUnformatted(srule.BaseHorizontal as LinearEntity2dInPlan, tokens2[1]);
                                            double startS = Convert.ToDouble(tokens[2]);
                                            double endS = Convert.ToDouble(tokens2[2]);
                                            PivotEdgeType pivot;
                                            double offset = 0;

                                            string corner = tokens[3].ToUpper();
                                            // The pivot code is required: any value other than LS
                                            // or RS, in any letter case, skips the line.
                                            switch (corner)
                                            {
                                                case "LS":
                                                    pivot = PivotEdgeType.LeftPivotEdge;
                                                    break;
                                                case "RS":
                                                    pivot = PivotEdgeType.RightPivotEdge;
                                                    break;
                                                default:
                                                    continue;
                                            }

                                            RDSuperPointType rType = RDSuperPointType.Undefined;
                                            // An unknown or empty point type code leaves
                                            // Undefined.
                                            if (tokens.Length > 4 && !string.IsNullOrEmpty(tokens[4]))
                                            {
                                                corner = tokens[4].ToUpper();
                                                switch (corner)
                                                {
                                                    case "NC":
                                                        rType = RDSuperPointType.NormalCrown;
                                                        break;
                                                    case "NCIN":
                                                        rType = RDSuperPointType.NormalCrownInsideCrossfall;
                                                        break;
                                                    case "NCOUT":
                                                        rType = RDSuperPointType.NormalCrownOutsideCrossfall;
                                                        break;
                                                    case "LC":
                                                        rType = RDSuperPointType.LeftCrown;
                                                        break;
                                                    case "RC":
                                                        rType = RDSuperPointType.ReverseCrown;
                                                        break;
                                                    case "FS":
                                                        rType = RDSuperPointType.DefineCrowned;
                                                        break;
                                                    case "RCIN":
                                                        rType = RDSuperPointType.ReverseCrownInsideCrossfall;
                                                        break;
                                                    case "LCIN":
                                                        rType = RDSuperPointType.LeftCrownInsideCrossfall;
                                                        break;
                                                    case "LCOUT":
                                                        rType = RDSuperPointType.LeftCrownOutsideCrossfall;
                                                        break;
                                                    case "RCOUT":
                                                        rType = RDSuperPointType.ReverseCrownOutsideCrossfall;
                                                        break;
                                                    case "FSIN":
                                                        rType = RDSuperPointType.DefineCrownedInsideCrossfall;
                                                        break;
                                                    case "FSOUT":
                                                        rType = RDSuperPointType.DefineCrownedOutsideCrossfall;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            SuperElevationTransitionType type = SuperElevationTransitionType.Linear;
                                            // An unknown or empty transition code leaves Linear.
                                            if (tokens.Length > 5 && !string.IsNullOrEmpty(tokens[5]))
                                            {
                                                corner = tokens[5].ToUpper();
                                                switch (corner)
                                                {
                                                    case "PC":
                                                        type = SuperElevationTransitionType.Parabolic;
                                                        break;
                                                    case "PRC":
                                                        type = SuperElevationTransitionType.ReverseParabolic;
                                                        break;
                                                    case "SRC":
                                                        type = SuperElevationTransitionType.SineHalfWave;
                                                        break;
                                                    case "BRC":
                                                        type = SuperElevationTransitionType.BiquadraticHalfWave;
                                                        break;
                                                    case "CRC":
                                                        type = SuperElevationTransitionType.CubicSineHalfWave;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            // Optional seventh token; when it is absent, the value
                                            // passed is 0.
                                            if (tokens.Length > 6 && !string.IsNullOrEmpty(tokens[6]))
                                            {
                                                offset = Convert.ToDouble(tokens[6]);
                                            }
                                            double lxstart = sec.StartDistance;
                                            double lxend = sec.EndDistance;
                                            // Start and end are passed through
                                            // DistanceAlongEntry.CreateForUI and read back before
                                            // being compared with the section range.
                                            double start1 = DistanceAlongEntry.CreateForUI(start).Value;
                                            double end1 = DistanceAlongEntry.CreateForUI(end).Value;
                                            // A section start inside the stretch gets a transition
                                            // with the slope interpolated there. For example, a
                                            // stretch from 50 to 150 with slopes -2 and 2 and a
                                            // section start of 100 gives -2 + (50 / 100) * 4 = 0.
                                            if (lxstart >= start1 && lxstart <= end1)
                                            {
                                                double addCorner = CalInterpolation(start1, end1, lxstart, startS, endS);
                                                lxSuperElevationNamedEntity.AddSuperTransition(DistanceAlongEntry.CreateForUI(lxstart), SlopeEntry.CreateForUI(addCorner),
                                                    new OptionEntry<PivotEdgeType>(pivot), new OptionEntry<SuperElevationTransitionType>(type), new OptionEntry<RDSuperPointType>(rType), offset, false);
                                                // Each lane's rule is recorded once, under the lane
                                                // name, however many transitions the file adds to
                                                // it.
                                                if (!lxSuperElevationNamedEntityRules.ContainsKey(lxSuperElevationNamedEntity.Name))
                                                {
                                                    lxSuperElevationNamedEntityRules.Add(lxSuperElevationNamedEntity.Name, lxSuperElevationNamedEntity.Rule);
                                                }
                                            }
                                            // The stretch's own start gets a transition only when
                                            // it lies more than 0.001 inside both section ends,
                                            // which keeps it apart from the boundary transitions
                                            // at lxstart and lxend.
                                            if (start1 >= lxstart + 1e-3 && start1 <= lxend - 1e-3)
                                            {
                                                lxSuperElevationNamedEntity.AddSuperTransition(DistanceAlongEntry.CreateForUI(start), SlopeEntry.CreateForUI(startS),
                                                   new OptionEntry<PivotEdgeType>(pivot), new OptionEntry<SuperElevationTransitionType>(type), new OptionEntry<RDSuperPointType>(rType), offset, false);
                                                if (!lxSuperElevationNamedEntityRules.ContainsKey(lxSuperElevationNamedEntity.Name))
                                                {
                                                    lxSuperElevationNamedEntityRules.Add(lxSuperElevationNamedEntity.Name, lxSuperElevationNamedEntity.Rule);
                                                }
                                            }

                                            // A section end inside the stretch gets an
                                            // interpolated transition, in the same way as the
                                            // section start.
                                            if (lxend >= start1 && lxend <= end1)
                                            {
                                                double removeCorner = CalInterpolation(start1, end1, lxend, startS, endS);
                                                lxSuperElevationNamedEntity.AddSuperTransition(DistanceAlongEntry.CreateForUI(lxend), SlopeEntry.CreateForUI(removeCorner),
                                                    new OptionEntry<PivotEdgeType>(pivot), new OptionEntry<SuperElevationTransitionType>(type), new OptionEntry<RDSuperPointType>(rType), offset, false);
                                                if (!lxSuperElevationNamedEntityRules.ContainsKey(lxSuperElevationNamedEntity.Name))
                                                {
                                                    lxSuperElevationNamedEntityRules.Add(lxSuperElevationNamedEntity.Name, lxSuperElevationNamedEntity.Rule);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        // Both exits return the rules collected so far; when no line reached a
                        // lane, the list is empty.
                        return new List<SuperElevationNamedEntityRule>(lxSuperElevationNamedEntityRules.Values);
                    }
                }
            }
            return new List<SuperElevationNamedEntityRule>(lxSuperElevationNamedEntityRules.Values);
        }

        /// <summary>
        /// Linear interpolation of a value at mid between start and end: valStart + (mid - start) /
        /// (end - start) * (valEnd - valStart). Spans shorter than 0.0001, including zero and
        /// reversed spans, return valStart; this also covers the last file line, which is paired
        /// with itself.
        /// </summary>
        private static double CalInterpolation(double start, double end, double mid, double valStart, double valEnd)
        {
            double distance = end - start;
            if (distance < 0.0001)
            {
                return valStart;
            }
            double tempVal = valEnd - valStart;
            return valStart + ((mid - start) / distance) * tempVal;
        }

        /// <summary>
        /// Record built by MapControlLines for one lane name. It holds the widest inside and
        /// outside edge offsets seen for that name, the pivot-side stations on the corridor's base
        /// horizontal, and whether a lane with that name still lacks a point control.
        /// </summary>
        private class SuperelevationControlLine
        {
            string m_name;
            double m_insideOffset;
            double m_outsideOffset;
            /// <summary>
            /// Keyed by distance along the corridor's base horizontal and kept in ascending order
            /// by SortedList; the value is the pivot side recorded at that station.
            /// </summary>
            SortedList<double, Side> m_stations;
            bool m_needsAssociation;
            /// <summary>
            /// Orders lines by outside offset in ascending order. When two offsets are nearly equal
            /// and both lines have stations, the line whose first station comes earlier sorts
            /// first. For example, offsets of 3.6, -7.2 and -3.6 sort as -7.2, -3.6, 3.6.
            /// </summary>
            public class ControlLineSorter : IComparer<SuperelevationControlLine>
            {
                public int Compare(SuperelevationControlLine c1, SuperelevationControlLine c2)
                {
                    if (ComparisonHelpers.DistancesNearEqual(c1.OutsideOffset, c2.OutsideOffset)
                        && c1.Stations.Count > 0 && c2.Stations.Count > 0)//outside edge at the same offset
                    {
                        return c1.Stations.Keys[0].CompareTo(c2.Stations.Keys[0]);
                    }
                    return c1.OutsideOffset.CompareTo(c2.OutsideOffset);
                }
            }
            /// <summary>
            /// Starts with zero offsets, no stations and the association flag off; MapControlLines
            /// widens the offsets from there.
            /// </summary>
            public SuperelevationControlLine(string name)
            {
                m_name = name;
                m_insideOffset = 0;
                m_outsideOffset = 0;
                m_stations = new SortedList<double, Side>();
                m_needsAssociation = false;
            }
            public string Name
            {
                get { return m_name; }
            }
            public double InsideOffset
            {
                get { return m_insideOffset; }
                set { m_insideOffset = value; }
            }
            public double OutsideOffset
            {
                get { return m_outsideOffset; }
                set { m_outsideOffset = value; }
            }
            public SortedList<double, Side> Stations
            {
                get { return m_stations; }
                set { m_stations = value; }
            }
            public bool NeedsAssociation
            {
                get { return m_needsAssociation; }
                set { m_needsAssociation = value; }
            }
        }

        /// <summary>
        /// Returns the stations where the lane's pivot edge changes, keyed by the lane's own
        /// station with the side pivoted on. The first transition is always included, and each
        /// later one only when its pivot edge differs from the one before. Example: transitions at
        /// 10 L, 50 L, 90 R, 130 R and 170 L give 10 L, 90 R and 170 L. A null lane, or one without
        /// transitions, gives an empty list.
        /// </summary>
        private static SortedList<double, Side> FindPivotSwaps(SuperElevationNamedEntity super)
        {
            SortedList<double, Side> pivots = new SortedList<double, Side>();
            if (super != null)
            {
                List<SuperElevationTransitionEntity> transitions = new List<SuperElevationTransitionEntity>(super.SuperTransitionsSortedList);
                if (transitions.Count > 0)
                {
                    // The recorded side comes from IsLeftEdgePivot, while the change test below
                    // compares PivotEdge values.
                    pivots.Add(transitions[0].Distance, transitions[0].IsLeftEdgePivot ? Side.Left : Side.Right);
                    for (int i = 1; i < transitions.Count; i++)
                    {
                        if (transitions[i - 1].PivotEdge.Value != transitions[i].PivotEdge.Value)
                        {
                            // A second swap at a distance that is already recorded is ignored,
                            // since SortedList keys must be unique.
                            if (!pivots.ContainsKey(transitions[i].Distance))
                            {
                                pivots.Add(transitions[i].Distance, transitions[i].IsLeftEdgePivot ? Side.Left : Side.Right);
                            }
                        }
                    }
                }
            }
            return pivots;
        }
    }
}

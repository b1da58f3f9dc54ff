// Stand-in for the CAD host's superelevation API (Bentley.CifNET.GeometryModel.SuperElevation): plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.ContentManagement;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;

namespace Bentley.CifNET.GeometryModel.SuperElevation
{
    public enum SuperElevationType
    {
        Lane = 0
    }

    public enum PivotEdgeType
    {
        LeftPivotEdge = 0,
        RightPivotEdge
    }

    public enum SuperElevationTransitionType
    {
        Linear = 0,
        Parabolic,
        ReverseParabolic,
        SineHalfWave,
        BiquadraticHalfWave,
        CubicSineHalfWave
    }

    public enum SuperElevationApplication
    {
        Default = 0,
        RemoveAdjacentSuperelevation,
        KeepAdjacentSuperelevation
    }

    public enum SuperElevationSlopeConstraintType
    {
        DisconnectedToPreviousAndDisconnectedToNext = 0,
        ComputeCrossSlopeAutomatically
    }

    public enum SuperElevationDistanceConstraintType
    {
        MaintainAdjustedStationAndOffset = 0
    }

    /// <summary>
    /// A superelevation section: a range of a horizontal entity that holds superelevation lanes.
    /// Distances are along the base horizontal.
    /// </summary>
    public class SuperElevationSectionNamedEntity
    {
        private int m_computeDepth;

        internal SuperElevationSectionNamedEntity(string name, LinearEntity2dInPlan baseHorizontal, LinearEntity2dInPlan superElevationEntity, double startDistance, double endDistance)
        {
            Name = name;
            StartDistance = startDistance;
            EndDistance = endDistance;
            SuperElevationNameSet = new SuperElevationNameSet();
            Rule = new SuperElevationSectionNamedEntityRule(this, baseHorizontal, superElevationEntity);
        }

        public string Name { get; set; }
        public double StartDistance { get; }
        public double EndDistance { get; }
        public SuperElevationSectionNamedEntityRule Rule { get; }
        public SuperElevationNameSet SuperElevationNameSet { get; }

        public void BeginCompute(bool suspend)
        {
            if (suspend)
            {
                m_computeDepth++;
            }
        }

        public void EndCompute()
        {
            if (m_computeDepth > 0)
            {
                m_computeDepth--;
            }
        }

        /// <summary>
        /// Adds a lane over the whole section. Offset and width are magnitudes; the side gives the
        /// sign (left negative).
        /// </summary>
        public SuperElevationNamedEntity AddSuperElevation(string name, OptionEntry<SuperElevationType> type, OptionEntry<Side> side, DistanceEntry offset, DistanceEntry width, SlopeEntry slope)
        {
            SuperElevationNamedEntity super = new SuperElevationNamedEntity(this, name, type.Value, side.Value, offset.Value, width.Value, slope.Value);
            SuperElevationNameSet.Add(super);
            return super;
        }
    }

    /// <summary>
    /// The rule of a section: ties it to its base horizontal and to the superelevation entity.
    /// </summary>
    public class SuperElevationSectionNamedEntityRule
    {
        internal SuperElevationSectionNamedEntityRule(SuperElevationSectionNamedEntity section, LinearEntity2dInPlan baseHorizontal, LinearEntity2dInPlan superElevationEntity)
        {
            TargetSuperElevationSection = section;
            BaseHorizontal = baseHorizontal;
            Settings = new SuperElevationSettings();
        }

        public SuperElevationSectionNamedEntity TargetSuperElevationSection { get; }
        public LinearEntity BaseHorizontal { get; }
        public SuperElevationSettings Settings { get; }

        public SuperElevationNameSet SuperElevationNameSet
        {
            get { return TargetSuperElevationSection.SuperElevationNameSet; }
        }

        public SuperElevationNamedEntity AddSuperElevation(string name, OptionEntry<SuperElevationType> type, OptionEntry<Side> side, DistanceEntry offset, DistanceEntry width, SlopeEntry slope)
        {
            return TargetSuperElevationSection.AddSuperElevation(name, type, side, offset, width, slope);
        }
    }

    /// <summary>
    /// Settings of a section: how its graphics are drawn.
    /// </summary>
    public class SuperElevationSettings
    {
        public LinearGeometryAspect LinearGeometryAspect { get; } = new LinearGeometryAspect();
    }

    /// <summary>
    /// The lanes of a section by name, in the order they were added.
    /// </summary>
    public class SuperElevationNameSet
    {
        private readonly List<SuperElevationNamedEntity> m_supers = new List<SuperElevationNamedEntity>();

        internal void Add(SuperElevationNamedEntity super)
        {
            m_supers.Add(super);
        }

        public IEnumerable<SuperElevationNamedEntity> SuperElevations
        {
            get { return m_supers.ToArray(); }
        }

        public bool ExistName(string name)
        {
            return m_supers.Any(s => s.Name == name);
        }

        /// <summary>The first lane with this name, or null.</summary>
        public object Get(string name)
        {
            return m_supers.FirstOrDefault(s => s.Name == name);
        }
    }

    /// <summary>
    /// The rule of a lane; it is what gets persisted when the lane's transitions change.
    /// </summary>
    public class SuperElevationNamedEntityRule
    {
        internal SuperElevationNamedEntityRule()
        {
        }
    }

    /// <summary>
    /// A superelevation lane: offsets (positive right of the base horizontal), normal cross
    /// slope, and the transitions (cross slope at a distance), kept in distance order.
    /// </summary>
    public class SuperElevationNamedEntity
    {
        private readonly List<SuperElevationTransitionEntity> m_transitions = new List<SuperElevationTransitionEntity>();

        internal SuperElevationNamedEntity(SuperElevationSectionNamedEntity section, string name, SuperElevationType type, Side side, double offset, double width, double normalCrossSlope)
        {
            Section = section;
            Name = name;
            double sign = side == Side.Left ? -1.0 : 1.0;
            InsideEdgeOffset = sign * Math.Abs(offset);
            OutsideEdgeOffset = sign * (Math.Abs(offset) + Math.Abs(width));
            NormalCrossSlope = normalCrossSlope;
            Rule = new SuperElevationNamedEntityRule();
        }

        public SuperElevationSectionNamedEntity Section { get; }
        public string Name { get; set; }
        public double InsideEdgeOffset { get; }
        public double OutsideEdgeOffset { get; }
        public double NormalCrossSlope { get; }
        public SuperElevationNamedEntityRule Rule { get; }

        /// <summary>Start of the lane along the section's base horizontal.</summary>
        public double StartDistance
        {
            get { return Section.StartDistance; }
        }

        public double EndDistance
        {
            get { return Section.EndDistance; }
        }

        private LinearEntity2d BaseHorizontal
        {
            get { return Section.Rule.BaseHorizontal as LinearEntity2d; }
        }

        /// <summary>Start distance along the entity the base horizontal was copied from.</summary>
        public double AdjustedStartDistance
        {
            get { return BaseHorizontal.AdjustDistanceAlongThisToDistanceAlongBase(StartDistance); }
        }

        public double AdjustedEndDistance
        {
            get { return BaseHorizontal.AdjustDistanceAlongThisToDistanceAlongBase(EndDistance); }
        }

        public IEnumerable<SuperElevationTransitionEntity> SuperTransitionsSortedList
        {
            get { return m_transitions.ToArray(); }
        }

        /// <summary>
        /// Adds a transition; one already at the same distance is replaced.
        /// </summary>
        public SuperElevationTransitionEntity AddSuperTransition(DistanceAlongEntry distance, SlopeEntry crossSlope, OptionEntry<PivotEdgeType> pivot, OptionEntry<SuperElevationTransitionType> type, OptionEntry<RDSuperPointType> pointType, double nonLinearCurveLength, bool locked)
        {
            SuperElevationTransitionEntity transition = new SuperElevationTransitionEntity(this, distance, crossSlope.Value, pivot, type.Value, pointType.Value, nonLinearCurveLength, locked);
            m_transitions.RemoveAll(t => ComparisonHelpers.DistancesNearEqual(t.Distance, transition.Distance));
            m_transitions.Add(transition);
            SortTransitions();
            return transition;
        }

        internal void SortTransitions()
        {
            List<SuperElevationTransitionEntity> sorted = m_transitions.OrderBy(t => t.Distance).ToList();
            m_transitions.Clear();
            m_transitions.AddRange(sorted);
        }

        /// <summary>Transitions from start to stop (both included), in distance order.</summary>
        public IEnumerable<SuperElevationTransitionEntity> GetTransitions(double start, double stop)
        {
            return m_transitions.Where(t => t.Distance >= start && t.Distance <= stop).ToList();
        }

        /// <summary>
        /// Pivot and transition type in force at the distance: those of the last transition at or
        /// before it. Left unchanged when there is none.
        /// </summary>
        public void GetAdjacentTransitionDataAtDistance(double distance, ref PivotEdgeType pivot, ref SuperElevationTransitionType type)
        {
            SuperElevationTransitionEntity last = m_transitions.LastOrDefault(t => t.Distance <= distance);
            if (last != null)
            {
                pivot = last.PivotType;
                type = last.Type;
            }
        }

        /// <summary>
        /// The same-named lanes of the section that end at or before the distance (the nearest)
        /// and start at or after it (the nearest), this lane left out.
        /// </summary>
        public void GetAdjacentSuperelevation(double distance, ref SuperElevationNamedEntity before, ref SuperElevationNamedEntity after)
        {
            foreach (SuperElevationNamedEntity super in Section.SuperElevationNameSet.SuperElevations)
            {
                if (super == this || super.Name != Name)
                {
                    continue;
                }
                if (super.EndDistance <= distance && (before == null || super.EndDistance > before.EndDistance))
                {
                    before = super;
                }
                if (super.StartDistance >= distance && (after == null || super.StartDistance < after.StartDistance))
                {
                    after = super;
                }
            }
        }

        /// <summary>
        /// Projects the point of the base horizontal at the distance onto the element; null when
        /// it falls outside the element.
        /// </summary>
        public LinearPoint ProjectSuperStationToLinearElement(double distance, LinearElement element)
        {
            LinearEntity2d baseHorizontal = BaseHorizontal;
            if (element == null || baseHorizontal == null || baseHorizontal.BaseGeometry == null)
            {
                return null;
            }
            LinearPoint onBase = baseHorizontal.BaseGeometry.GetPointAtDistanceOffset(distance, 0);
            LinearPoint projected = element.ProjectPointOnPerpendicular(onBase.Coordinates);
            if (projected == null || projected.DistanceAlong < -ComparisonHelpers.DistanceTolerance || projected.DistanceAlong > element.Length + ComparisonHelpers.DistanceTolerance)
            {
                return null;
            }
            return projected;
        }

        /// <summary>The point controls of the corridor rule that this lane drives.</summary>
        public List<PointControl> GetRelatedPointControls(IObjectSpace objectSpace, CorridorRule corridorRule)
        {
            return corridorRule.PointControls.Where(c => c.Superelevation == this).ToList();
        }
    }

    /// <summary>
    /// A cross slope at a distance of a lane, with the pivot edge and how it changes towards the
    /// next transition.
    /// </summary>
    public class SuperElevationTransitionEntity
    {
        internal SuperElevationTransitionEntity(SuperElevationNamedEntity super, DistanceAlongEntry distance, double crossSlope, OptionEntry<PivotEdgeType> pivot, SuperElevationTransitionType type, RDSuperPointType pointType, double nonLinearCurveLength, bool locked)
        {
            SuperElevation = super;
            DistanceEntry = distance;
            CrossSlope = crossSlope;
            PivotEdge = pivot;
            Type = type;
            RDPointType = pointType;
            NonLinearCurveLength = nonLinearCurveLength;
        }

        public SuperElevationNamedEntity SuperElevation { get; }
        public DistanceAlongEntry DistanceEntry { get; }
        public double CrossSlope { get; private set; }
        public OptionEntry<PivotEdgeType> PivotEdge { get; }
        public SuperElevationTransitionType Type { get; }
        public RDSuperPointType RDPointType { get; }
        public double NonLinearCurveLength { get; }

        public double Distance
        {
            get { return DistanceEntry.Value; }
        }

        public PivotEdgeType PivotType
        {
            get { return PivotEdge.Value; }
        }

        public bool IsLeftEdgePivot
        {
            get { return PivotEdge.Value == PivotEdgeType.LeftPivotEdge; }
        }

        /// <summary>
        /// Sets how the cross slope is found. Computed automatically, it is taken from the given
        /// transition; a given slope value overrides it.
        /// </summary>
        public void SetSlopeConstraint(OptionEntry<SuperElevationSlopeConstraintType> type, SuperElevationNamedEntity super, SuperElevationTransitionEntity reference, SlopeEntry slope)
        {
            if (type.Value == SuperElevationSlopeConstraintType.ComputeCrossSlopeAutomatically && reference != null)
            {
                CrossSlope = reference.CrossSlope;
            }
            if (slope != null)
            {
                CrossSlope = slope.Value;
            }
        }

        /// <summary>
        /// Sets how the distance is found: kept at the reference transition's distance plus the
        /// given offset.
        /// </summary>
        public void SetDistanceConstraint(OptionEntry<SuperElevationDistanceConstraintType> type, SuperElevationTransitionEntity reference, SuperElevationNamedEntity super, DoubleEntry offset)
        {
            if (reference != null)
            {
                DistanceEntry.Value = reference.Distance + (offset != null ? offset.Value : 0);
                SuperElevation.SortTransitions();
            }
        }
    }

    /// <summary>
    /// Helpers for superelevation work on plan geometry.
    /// </summary>
    public static class SuperElevationHelpers
    {
        /// <summary>A run of curve elements (arcs and spirals) between two tangents.</summary>
        public class CurveInfo
        {
            public double StartCurveDistance;
            public double StopCurveDistance;
        }

        /// <summary>
        /// Groups each run of consecutive non-line elements of the geometry into one curve set,
        /// with its start and stop distance along the geometry.
        /// </summary>
        public static List<CurveInfo> GetCurveSets(LinearElement geometry)
        {
            List<CurveInfo> curves = new List<CurveInfo>();
            if (geometry == null)
            {
                return curves;
            }
            LinearElement[] elements = geometry is LinearComplex ? ((LinearComplex)geometry).GetSubLinearElements() : new LinearElement[] { geometry };
            double distance = 0;
            CurveInfo current = null;
            foreach (LinearElement element in elements)
            {
                bool isLine = element is Line || element is LineString;
                if (isLine)
                {
                    current = null;
                }
                else
                {
                    if (current == null)
                    {
                        current = new CurveInfo { StartCurveDistance = distance };
                        curves.Add(current);
                    }
                    current.StopCurveDistance = distance + element.Length;
                }
                distance += element.Length;
            }
            return curves;
        }

        /// <summary>
        /// Turns station text ("K1+200.5", "1+200.5" or "1200.5") into a distance along the
        /// road, through its stationing and station equations.
        /// </summary>
        public static double GetStationUnformatted(LinearEntity2dInPlan road, string text)
        {
            string s = text.Trim().ToUpperInvariant();
            if (s.StartsWith("K"))
            {
                s = s.Substring(1);
            }
            double station;
            int plus = s.IndexOf('+');
            if (plus >= 0)
            {
                station = double.Parse(s.Substring(0, plus), System.Globalization.CultureInfo.InvariantCulture) * 1000.0
                    + double.Parse(s.Substring(plus + 1), System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                station = double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }

            StationingEntity stationing = road == null ? null : road.StationingEntity;
            if (stationing == null)
            {
                return station;
            }
            // Each stretch runs from an equation (or the start) to the next one; the station
            // belongs to the first stretch that holds it.
            double fromDistance = 0;
            double fromStation = stationing.StartStation;
            for (int i = 0; i <= stationing.StationEquationCount; i++)
            {
                double toDistance = i < stationing.StationEquationCount ? stationing.GetStationEquation(i).AbsoluteStation : double.PositiveInfinity;
                double distance = fromDistance + station - fromStation;
                if (distance >= fromDistance - ComparisonHelpers.DistanceTolerance && distance <= toDistance + ComparisonHelpers.DistanceTolerance)
                {
                    return distance;
                }
                if (i < stationing.StationEquationCount)
                {
                    fromDistance = toDistance;
                    fromStation = stationing.GetStationEquation(i).EquivalentStation;
                }
            }
            return station - stationing.StartStation;
        }
    }
}

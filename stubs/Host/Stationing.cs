// Stand-in for the CAD host's stationing and entity rules (Bentley.CifNET.GeometryModel): plain in-memory implementation for building and testing.
using System.Collections.Generic;
using Bentley.CifNET.Model;

namespace Bentley.CifNET.GeometryModel
{
    /// <summary>
    /// Stationing of a plan entity: the start station and the station equations, kept in
    /// distance order.
    /// </summary>
    public class StationingEntity
    {
        private readonly List<StationEquation> m_equations = new List<StationEquation>();

        /// <summary>Station at distance 0.</summary>
        public double StartStation { get; set; }

        public int StationEquationCount
        {
            get { return m_equations.Count; }
        }

        /// <summary>The i-th equation in distance order.</summary>
        public StationEquation GetStationEquation(int index)
        {
            return m_equations[index];
        }

        public void RemoveStationEquation(int index)
        {
            m_equations.RemoveAt(index);
        }

        /// <summary>
        /// Adds an equation at a distance along the geometry: from there on the stations run
        /// from the ahead station. An equation added at the same distance as one already there
        /// goes after it.
        /// </summary>
        public StationEquation AddStationEquation(DistanceAlongEntry distance, double aheadStation, string name)
        {
            StationEquation equation = new StationEquation(distance, aheadStation, name);
            int index = m_equations.Count;
            while (index > 0 && m_equations[index - 1].AbsoluteStation > equation.AbsoluteStation)
            {
                index--;
            }
            m_equations.Insert(index, equation);
            return equation;
        }
    }

    /// <summary>
    /// A station equation: at DistanceAlongEntryReference along the geometry the station becomes
    /// EquivalentStation (the ahead station).
    /// </summary>
    public class StationEquation
    {
        internal StationEquation(DistanceAlongEntry distance, double equivalentStation, string name)
        {
            DistanceAlongEntryReference = distance;
            EquivalentStation = equivalentStation;
            Name = name;
        }

        public DistanceAlongEntry DistanceAlongEntryReference { get; }
        public double EquivalentStation { get; }
        public string Name { get; }

        /// <summary>Distance along the geometry where the equation sits.</summary>
        public double AbsoluteStation
        {
            get { return DistanceAlongEntryReference.Value; }
        }
    }

    /// <summary>
    /// Rule that makes the target entity a copy of the source entity between a start and an end
    /// distance. The target takes the template entity's name (and, when asked, its feature).
    /// </summary>
    public class LinElemToLinElemStartEndDistanceRule
    {
        public LinElemToLinElemStartEndDistanceRule(CivilModel civilModel, PlanSpace planSpace, LinearEntity2dInPlan source, DistanceDefinition range, LinearEntity templateEntity, bool startLocked, bool endLocked, bool copyFeature)
        {
            SourceLinearEntity = source;
            StartDistance = range.StartDistance.Value;
            EndDistance = range.EndDistance.Value;

            LinearEntity2dInPlan target = new LinearEntity2dInPlan(templateEntity.Name);
            if (copyFeature)
            {
                target.FeatureName = templateEntity.FeatureName;
            }
            target.AssignGeometry(source.BaseGeometry.GetPartialByDistances(StartDistance, EndDistance));
            TargetLinearEntity = target;

            source.AddRuleReference(this);
            target.AddRuleReference(this);
        }

        public LinearEntity2dInPlan SourceLinearEntity { get; }
        public LinearEntity TargetLinearEntity { get; }
        public double StartDistance { get; }
        public double EndDistance { get; }

        /// <summary>
        /// Gives the target the source's stationing over the copied range: its start station is
        /// the source's station at the start distance, and the source's equations inside the
        /// range are copied, shifted by the start distance.
        /// </summary>
        public void CopyStationEquations()
        {
            StationingEntity source = SourceLinearEntity.StationingEntity;
            LinearEntity2dInPlan target = (LinearEntity2dInPlan)TargetLinearEntity;
            if (source == null)
            {
                return;
            }
            double startStation = source.StartStation + StartDistance;
            for (int i = 0; i < source.StationEquationCount; i++)
            {
                StationEquation equation = source.GetStationEquation(i);
                if (equation.AbsoluteStation <= StartDistance)
                {
                    startStation = equation.EquivalentStation + StartDistance - equation.AbsoluteStation;
                }
            }
            target.AddStationing(DistanceAlongEntry.CreateForUI(0), StationEntry.CreateForUI(startStation, target));
            for (int i = target.StationingEntity.StationEquationCount - 1; i >= 0; i--)
            {
                target.StationingEntity.RemoveStationEquation(i);
            }
            for (int i = 0; i < source.StationEquationCount; i++)
            {
                StationEquation equation = source.GetStationEquation(i);
                if (equation.AbsoluteStation > StartDistance && equation.AbsoluteStation <= EndDistance)
                {
                    target.StationingEntity.AddStationEquation(DistanceAlongEntry.CreateForUI(equation.AbsoluteStation - StartDistance), equation.EquivalentStation, equation.Name);
                }
            }
        }
    }
}

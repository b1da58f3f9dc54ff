// Stand-in for the CAD host's civil entities (Bentley.CifNET.GeometryModel): plain in-memory implementation for building and testing.
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.LinearGeometry;

namespace Bentley.CifNET.GeometryModel
{
    /// <summary>
    /// What an entity's geometry stands for.
    /// </summary>
    public enum GeometryClass
    {
        None = 0,
        Horizontal,
        SuperElevation
    }

    /// <summary>
    /// A named entity with linear geometry. It knows the rules that refer to it.
    /// </summary>
    public abstract class LinearEntity
    {
        private readonly List<object> m_ruleReferences = new List<object>();

        protected LinearEntity(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        /// <summary>The feature (named style) given by the feature factory.</summary>
        public string FeatureName { get; set; }
        public GeometryClass GeometryClass { get; set; }
        /// <summary>The entity's geometry; null until assigned.</summary>
        public LinearElement Geometry { get; protected set; }

        /// <summary>The geometry in plan.</summary>
        public virtual LinearElement PlanGeometry
        {
            get { return Geometry; }
        }

        /// <summary>
        /// The rules this entity takes part in, of the given kind, in the order they were made.
        /// </summary>
        public List<T> GetRuleReferences<T>() where T : class
        {
            return m_ruleReferences.OfType<T>().ToList();
        }

        internal void AddRuleReference(object rule)
        {
            if (!m_ruleReferences.Contains(rule))
            {
                m_ruleReferences.Add(rule);
            }
        }
    }

    /// <summary>
    /// An entity with 2D geometry (plan or profile).
    /// </summary>
    public abstract class LinearEntity2d : LinearEntity
    {
        protected LinearEntity2d(string name)
            : base(name)
        {
        }

        public LinearElement BaseGeometry
        {
            get { return Geometry; }
        }

        public virtual void AssignGeometry(LinearElement geometry)
        {
            Geometry = geometry;
        }

        /// <summary>
        /// Turns a distance along this entity into a distance along the entity it was copied from
        /// (by a start-end distance rule); an entity that is no copy is its own base.
        /// </summary>
        public double AdjustDistanceAlongThisToDistanceAlongBase(double distance)
        {
            foreach (LinElemToLinElemStartEndDistanceRule rule in GetRuleReferences<LinElemToLinElemStartEndDistanceRule>())
            {
                if (rule.TargetLinearEntity == this && rule.SourceLinearEntity != this)
                {
                    return rule.SourceLinearEntity.AdjustDistanceAlongThisToDistanceAlongBase(rule.StartDistance + distance);
                }
            }
            return distance;
        }
    }

    /// <summary>
    /// A plan alignment. Its geometry is always a LinearComplex (a single element is wrapped).
    /// </summary>
    public class LinearEntity2dInPlan : LinearEntity2d
    {
        internal LinearEntity2dInPlan(string name)
            : base(name)
        {
        }

        public new LinearComplex BaseGeometry
        {
            get { return Geometry as LinearComplex; }
        }

        public override LinearElement PlanGeometry
        {
            get { return BaseGeometry; }
        }

        /// <summary>Null until AddStationing.</summary>
        public StationingEntity StationingEntity { get; private set; }

        /// <summary>Null until LongSectionSpace.CreateInstance.</summary>
        public LongSectionSpace LongSectionSpace { get; internal set; }

        public ProfileEntity ActiveProfileEntity { get; private set; }

        public ProfileElement ActiveProfileGeometry
        {
            get { return ActiveProfileEntity != null ? ActiveProfileEntity.BaseProfileGeometry : null; }
        }

        public override void AssignGeometry(LinearElement geometry)
        {
            if (geometry != null && !(geometry is LinearComplex))
            {
                geometry = new LinearComplex(new LinearElement[] { geometry });
            }
            base.AssignGeometry(geometry);
        }

        /// <summary>
        /// Ties a distance along the geometry to a station; this sets the start station (the
        /// station at distance 0). Existing equations are kept.
        /// </summary>
        public void AddStationing(DistanceAlongEntry distance, StationEntry station)
        {
            if (StationingEntity == null)
            {
                StationingEntity = new StationingEntity();
            }
            StationingEntity.StartStation = station.Value - distance.Value;
        }

        /// <summary>
        /// Makes the profile the active one; the factory (when given) makes the 3D entity.
        /// </summary>
        public void SetActiveProfileEntityByFactory(ProfileEntity profileEntity, ILinearEntity3dFactory factory)
        {
            ActiveProfileEntity = profileEntity;
            if (factory != null && profileEntity != null)
            {
                factory.CreateLinearEntity3d(this, profileEntity);
            }
        }
    }

    /// <summary>
    /// A profile in a long-section space: X distance along the plan entity, Y elevation.
    /// </summary>
    public class ProfileEntity : LinearEntity2d
    {
        internal ProfileEntity(LongSectionSpace space, string name)
            : base(name)
        {
            LongSectionSpace = space;
        }

        public LongSectionSpace LongSectionSpace { get; }

        public ProfileElement BaseProfileGeometry
        {
            get { return Geometry as ProfileElement; }
        }

        /// <summary>A profile has no plan geometry of its own: it is that of its plan entity.</summary>
        public override LinearElement PlanGeometry
        {
            get { return LongSectionSpace.PlanEntity.PlanGeometry; }
        }
    }

    /// <summary>
    /// A plan entity together with its profile.
    /// </summary>
    public class LinearEntity3d
    {
        internal LinearEntity3d()
        {
        }
    }
}

// Stand-in for the CAD host's civil geometry model (Bentley.CifNET.GeometryModel): plain in-memory implementation for building and testing.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.GeometryModel.SuperElevation;
using Bentley.CifNET.Graphics;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.CifNET.TerrainModel;

namespace Bentley.CifNET.GeometryModel
{
    /// <summary>
    /// The geometric model of an object space: plan entities, the plan, long-section and 3D spaces,
    /// corridors and superelevation sections.
    /// </summary>
    public class GeometricModel
    {
        private static readonly ConditionalWeakTable<IObjectSpace, GeometricModel> s_models = new ConditionalWeakTable<IObjectSpace, GeometricModel>();
        private readonly List<GeometricModel> m_referenceModels = new List<GeometricModel>();

        private GeometricModel(IObjectSpace objectSpace)
        {
            ObjectSpace = objectSpace;
            LinearEntityNameSet = new LinearEntityNameSet();
            PlanSpace = new PlanSpace(this);
            CorridorSet = new CorridorSet();
        }

        public IObjectSpace ObjectSpace { get; }
        public LinearEntityNameSet LinearEntityNameSet { get; }
        public PlanSpace PlanSpace { get; }
        /// <summary>Null until CreateThreeDSpaceIfNotExist.</summary>
        public ThreeDSpace ThreeDSpace { get; private set; }
        public CorridorSet CorridorSet { get; }

        public static GeometricModel GetGeometricModelAndCreateIfDontExist(IObjectSpace objectSpace)
        {
            return s_models.GetValue(objectSpace, os => new GeometricModel(os));
        }

        /// <summary>
        /// Creates the 3D space; true when it was created by this call.
        /// </summary>
        public bool CreateThreeDSpaceIfNotExist()
        {
            if (ThreeDSpace != null)
            {
                return false;
            }
            ThreeDSpace = new ThreeDSpace();
            return true;
        }

        /// <summary>
        /// Attaches another model as a reference model.
        /// </summary>
        public void AddReferenceModel(GeometricModel model)
        {
            if (model != null && model != this && !m_referenceModels.Contains(model))
            {
                m_referenceModels.Add(model);
            }
        }

        public List<GeometricModel> GetReferenceModels()
        {
            return new List<GeometricModel>(m_referenceModels);
        }

        public Corridor AddCorridor(string name, LinearEntity baseHorizontal, Corridor.CorridorType type, Corridor.CorridorSubType subType)
        {
            Corridor corridor = new Corridor(name, baseHorizontal, type, subType);
            CorridorSet.Add(corridor);
            return corridor;
        }

        /// <summary>
        /// Adds a superelevation section over the given range of the road: a superelevation copy of
        /// that range is made from the road, and the section's rule ties the two together.
        /// </summary>
        public SuperElevationSectionNamedEntity AddSuperElevationSection(string name, LinearEntity2dInPlan road, DistanceDefinition range, IFeatureFactory factory)
        {
            if (road == null || road.BaseGeometry == null || range == null)
            {
                return null;
            }
            LinElemToLinElemStartEndDistanceRule copyRule = new LinElemToLinElemStartEndDistanceRule(CivilModel.GetCivilModelAndCreateIfDontExist(ObjectSpace), PlanSpace, road, range, road, false, false, true);
            LinearEntity2dInPlan superEntity = (LinearEntity2dInPlan)copyRule.TargetLinearEntity;
            superEntity.GeometryClass = GeometryClass.SuperElevation;
            superEntity.FeatureName = factory != null ? factory.FeatureName : road.FeatureName;
            copyRule.CopyStationEquations();

            SuperElevationSectionNamedEntity section = new SuperElevationSectionNamedEntity(name, road, superEntity, range.StartDistance.Value, range.EndDistance.Value);
            superEntity.AddRuleReference(section.Rule);
            return section;
        }
    }

    /// <summary>
    /// Entities by name, in the order they were added.
    /// </summary>
    public class LinearEntityNameSet
    {
        private readonly List<LinearEntity> m_entities = new List<LinearEntity>();

        internal void Add(LinearEntity entity)
        {
            if (!m_entities.Contains(entity))
            {
                m_entities.Add(entity);
            }
        }

        /// <summary>The first entity with this exact name, or null.</summary>
        public LinearEntity Get(string name)
        {
            return m_entities.FirstOrDefault(e => e.Name == name);
        }

        public IEnumerable<LinearEntity> GetEntities()
        {
            return m_entities.ToArray();
        }
    }

    /// <summary>
    /// The plan view of the model: makes plan entities.
    /// </summary>
    public class PlanSpace
    {
        internal PlanSpace(GeometricModel model)
        {
            Model = model;
        }

        public GeometricModel Model { get; }

        public FeaturizedLinearEntity2dInPlanFactory GetFeaturizedLinearEntity2dInPlanFactory(string name, IFeatureFactory featureFactory)
        {
            return new FeaturizedLinearEntity2dInPlanFactory(this, name, featureFactory);
        }
    }

    /// <summary>
    /// Makes a named plan entity with the factory's feature and adds it to the model's name set.
    /// </summary>
    public class FeaturizedLinearEntity2dInPlanFactory
    {
        private readonly PlanSpace m_space;
        private readonly string m_name;
        private readonly IFeatureFactory m_featureFactory;

        internal FeaturizedLinearEntity2dInPlanFactory(PlanSpace space, string name, IFeatureFactory featureFactory)
        {
            m_space = space;
            m_name = name;
            m_featureFactory = featureFactory;
        }

        public LinearEntity2d CreateLinearEntity2d(LinearElement geometry)
        {
            LinearEntity2dInPlan entity = new LinearEntity2dInPlan(m_name);
            entity.FeatureName = m_featureFactory != null ? m_featureFactory.FeatureName : "";
            entity.AssignGeometry(geometry);
            m_space.Model.LinearEntityNameSet.Add(entity);
            return entity;
        }
    }

    /// <summary>
    /// The long-section (profile) view of one plan entity: X distance along, Y elevation.
    /// </summary>
    public class LongSectionSpace
    {
        private LongSectionSpace(LinearEntity2dInPlan planEntity)
        {
            PlanEntity = planEntity;
            ProfileEntityNameSet = new LinearEntityNameSet();
        }

        public LinearEntity2dInPlan PlanEntity { get; }
        public LinearEntityNameSet ProfileEntityNameSet { get; }

        /// <summary>
        /// Makes the long-section space of the plan entity (or hands back the one it has).
        /// </summary>
        public static LongSectionSpace CreateInstance(IObjectSpace objectSpace, LinearEntity2dInPlan planEntity)
        {
            if (planEntity.LongSectionSpace == null)
            {
                planEntity.LongSectionSpace = new LongSectionSpace(planEntity);
                objectSpace?.PersistChanges(planEntity.LongSectionSpace);
            }
            return planEntity.LongSectionSpace;
        }

        public FeaturizedProfileEntityFactory GetFeaturizedProfileEntityFactory(string name, IFeatureFactory featureFactory)
        {
            return new FeaturizedProfileEntityFactory(this, name, featureFactory);
        }
    }

    /// <summary>
    /// Makes a named profile entity in a long-section space.
    /// </summary>
    public class FeaturizedProfileEntityFactory
    {
        private readonly LongSectionSpace m_space;
        private readonly string m_name;
        private readonly IFeatureFactory m_featureFactory;

        internal FeaturizedProfileEntityFactory(LongSectionSpace space, string name, IFeatureFactory featureFactory)
        {
            m_space = space;
            m_name = name;
            m_featureFactory = featureFactory;
        }

        public ProfileEntity CreateProfileEntity(ProfileElement geometry)
        {
            ProfileEntity entity = new ProfileEntity(m_space, m_name);
            entity.FeatureName = m_featureFactory != null ? m_featureFactory.FeatureName : "";
            entity.AssignGeometry(geometry);
            m_space.ProfileEntityNameSet.Add(entity);
            return entity;
        }
    }

    /// <summary>
    /// Makes 3D entities (a plan entity with its active profile).
    /// </summary>
    public interface ILinearEntity3dFactory
    {
        LinearEntity3d CreateLinearEntity3d(LinearEntity2dInPlan planEntity, ProfileEntity profileEntity);
    }

    /// <summary>
    /// The 3D view of the model: keeps the 3D entities and the default terrain.
    /// </summary>
    public class ThreeDSpace : ILinearEntity3dFactory
    {
        internal ThreeDSpace()
        {
        }

        /// <summary>The active terrain surface, or null.</summary>
        public SurfaceEntity DefaultDTMEntity { get; set; }

        public ILinearEntity3dFactory GetLinearEntity3dFactory()
        {
            return this;
        }

        /// <summary>The 3D entity of a plan entity.</summary>
        public LinearEntity3d CreateLinearEntity3d(LinearEntity2dInPlan planEntity, ProfileEntity profileEntity)
        {
            return new LinearEntity3d();
        }
    }

    public static class Helpers
    {
        public static void CreateThreeDSpaceIfNotExistAndPersist(GeometricModel model, IObjectSpace objectSpace)
        {
            if (model.CreateThreeDSpaceIfNotExist())
            {
                objectSpace.PersistChanges(model);
            }
        }

        /// <summary>
        /// Gives the lane the section's plan template; returns the lane's symbology proxy id.
        /// </summary>
        public static uint SetSymbologyProxy(IObjectSpace objectSpace, SuperElevationNamedEntity superElevation, SuperElevationSectionNamedEntity section)
        {
            ISymbologyProxy proxy = SymbologyProxyProvider.GetOrAttachObjectsSymbologyProxy(objectSpace, superElevation);
            string templatePath = section.Rule.Settings.LinearGeometryAspect != null ? section.Rule.Settings.LinearGeometryAspect.PlanTemplatePath : null;
            if (!string.IsNullOrEmpty(templatePath))
            {
                proxy.AttachTemplate(templatePath);
            }
            return proxy.Id;
        }
    }
}

/*
 * Turns plan and profile geometry into named civil entities and finds plan entities by name. Each
 * conversion reuses an existing entity of the right type with that name by reassigning its
 * geometry, or creates one through a featurized factory. SetProfileLinear makes a new profile the
 * active profile of a plan entity and creates the 3D space if needed. The point helpers take XY
 * from the plan geometry at a distance and offset, and Z from the active profile, or 0 when there
 * is none.
 */
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using Bentley.GeometryNET;

namespace LORDEVEL.PublicFunc.Util
{
    public class RoadUtil
    {
        /// <summary>
        /// 将一个alignmentComplement转换为L2lwp
        /// </summary>
        /// <param name="roadName"></param>
        /// <param name="startStation"></param>
        /// <param name="alignmentComplex"></param>
        public static LinearEntity2dInPlan CovertToLinearOfPC(string roadName, double startStation, LinearElement alignmentComplex, GeometricModel geometricModel, IFeatureFactory featureFactory, IObjectSpace objectSpace)
        {
            LinearEntity linear = null;
            // With a null or empty name no lookup happens, so a new entity is always created, and
            // the factory receives that name.
            if (!string.IsNullOrEmpty(roadName))
            {
                linear = geometricModel.LinearEntityNameSet.Get(roadName);
            }

            LinearEntity2dInPlan l2lwp = null;
            // An entity of another type under the same name is not reused, so a second entity is
            // created.
            if (linear != null && linear is LinearEntity2dInPlan)
            {
                l2lwp = linear as LinearEntity2dInPlan;
            }
            // With null geometry, an existing entity only gets stationing, and a missing one leads
            // to a null result.
            if (alignmentComplex != null)
            {
                if (l2lwp != null)
                {
                    l2lwp.AssignGeometry(alignmentComplex);
                }
                else
                {
                    // The as-cast gives null if the factory returns another type. Stationing and
                    // persisting are then skipped.
                    l2lwp = geometricModel.PlanSpace.GetFeaturizedLinearEntity2dInPlanFactory(roadName, featureFactory).CreateLinearEntity2d(alignmentComplex) as LinearEntity2dInPlan;
                }
            }

            if (l2lwp != null)
            {
                // Assigns startStation at distance 0. With startStation 1000, the alignment start
                // reads as station 1000.
                l2lwp.AddStationing(DistanceAlongEntry.CreateForUI(0), StationEntry.CreateForUI(startStation, l2lwp));

                // Only the plan conversion persists here. The profile conversion below never calls
                // PersistChanges.
                objectSpace.PersistChanges(l2lwp);
            }
            return l2lwp;
        }

        /// <summary>
        /// 将一个ProfileElement转换为面道路的长断面
        /// </summary>
        /// <param name="roadName"></param>
        /// <param name="alignmentComplex"></param>
        /// <param name="longSectionSpace"></param>
        /// <param name="objectSpace"></param>
        public static ProfileEntity CovertToProfileLinearOfPC(string roadName, ProfileElement alignmentComplex, LongSectionSpace longSectionSpace, IFeatureFactory featureFactory, IObjectSpace objectSpace)
        {
            // Unlike the plan conversion, the name is looked up without an empty check.
            LinearEntity linear = longSectionSpace.ProfileEntityNameSet.Get(roadName);

            ProfileEntity proEnt = null;
            if (linear != null && linear is ProfileEntity)
            {
                proEnt = linear as ProfileEntity;
            }
            if (alignmentComplex != null)
            {
                if (proEnt != null)
                {
                    proEnt.AssignGeometry(alignmentComplex);
                }
                else
                {
                    proEnt = longSectionSpace.GetFeaturizedProfileEntityFactory(roadName, featureFactory).CreateProfileEntity(alignmentComplex);
                }
            }
            return proEnt;
        }

        /// <summary>
        /// 将面中线关联地面线
        /// </summary>
        /// <param name="road">面中线</param>
        /// <param name="alignmentComplex">地面纵断面</param>
        /// <param name="longSectionSpace"></param>
        /// <param name="objectSpace"></param>
        public static void SetProfileLinear(LinearEntity2dInPlan road, ProfileElement alignmentComplex, LongSectionSpace longSectionSpace, IFeatureFactory featureFactory, IObjectSpace objectSpace)
        {
            // Gets the geometric model for objectSpace, creating it when absent.
            GeometricModel geometricModel = GeometricModel.GetGeometricModelAndCreateIfDontExist(objectSpace);

            ProfileEntity gndProfileEnt = null;
            if (alignmentComplex != null)
            {
                //根据纵断面线几何创建纵断面线实体
                gndProfileEnt = longSectionSpace.GetFeaturizedProfileEntityFactory(road.Name, featureFactory).CreateProfileEntity(alignmentComplex);
                //如果三维空间不存在则创建三维空间
                if (geometricModel.CreateThreeDSpaceIfNotExist())
                {
                    // Persists the model only when CreateThreeDSpaceIfNotExist reports that it
                    // created the space.
                    objectSpace.PersistChanges(geometricModel);
                }
                //获取三维空间中的线路实体工厂
                ILinearEntity3dFactory linearEntity3dFactory = geometricModel.ThreeDSpace.GetLinearEntity3dFactory();
                //将纵断面线设置为此线路的当前纵断面线
                if (linearEntity3dFactory != null)
                {
                    // If no 3D factory is available, the new profile entity exists but is not made
                    // active. Null geometry skips everything.
                    road.SetActiveProfileEntityByFactory(gndProfileEnt, linearEntity3dFactory);
                }

            }
        }

        /// <summary>
        /// 从模型集合查找基准线
        /// </summary>
        /// <param name="name"></param>
        /// <param name="model"></param>
        /// <param name="space"></param>
        /// <returns></returns>
        public static LinearEntity GetPlanEntityOfRoad(string name, GeometricModel model, IObjectSpace space)
        {
            LinearEntityNameSet names = model.LinearEntityNameSet;
            if (names != null)
            {
                LinearEntity linear = null;

                // Name matching is exact, case-sensitive string equality, and with duplicates the
                // first match wins.
                foreach (LinearEntity item in names.GetEntities())
                {
                    if (item.Name == name)
                    {
                        linear = item;
                        break;
                    }
                }

                if (linear != null)
                {
                    return linear;
                }
            }

            // With no match, or no name set, it falls back to the overload that also requires a 3D
            // space.
            return GetPlanEntityOfRoad(model, name);
        }

        /// <summary>
        /// Searches the given model first, then each reference model in list order, and returns the
        /// first match or null.
        /// </summary>
        public static LinearEntity GetPlanEntityOfRoadFromAllModel(GeometricModel geometricModel, string name)
        {
            LinearEntity linear = null;
            linear = GetPlanEntityOfRoad(geometricModel, name);
            if (linear != null)
            {
                return linear;
            }

            List<GeometricModel> GeometricModels = geometricModel.GetReferenceModels();
            foreach (GeometricModel item in GeometricModels)
            {
                linear = GetPlanEntityOfRoad(item, name);
                if (linear != null)
                {
                    return linear;
                }
            }
            return linear;
        }

        /// <summary>
        /// 从模型中查找基准线
        /// </summary>
        /// <param name="geometricModel"></param>
        /// <param name="name"></param>
        public static LinearEntity GetPlanEntityOfRoad(GeometricModel geometricModel, string name)
        {
            LinearEntity linear = null;
            // Returns null without a 3D space even when the name set holds the entity.
            if (geometricModel.ThreeDSpace == null)
            {
                return null;
            }
            
            LinearEntityNameSet names = geometricModel.LinearEntityNameSet;
            if (names == null)
            {
                return null;
            }

            linear = null;
            foreach (LinearEntity item in names.GetEntities())
            {
                if (item.Name == name)
                {
                    linear = item;
                    break;
                }
            }
            return linear;
        }

        /// <summary>
        /// 根据桩号获取三维点
        /// </summary>
        /// <param name="road"></param>
        /// <param name="dis"></param>
        /// <returns></returns>
        public static DPoint3d GetThreePtFromDis(LinearEntity2dInPlan road, double dis)
        {
            if (road == null || road.BaseGeometry == null)
            {
                // A null road or base geometry yields the origin, which cannot be told apart from
                // a real point at the origin.
                return DPoint3d.Zero;
            }

            DPoint3d pt = road.BaseGeometry.GetPointAtDistanceOffset(dis, 0).Coordinates;
            double eleH;
            if (road.ActiveProfileEntity == null)
            {
                eleH = 0;
            }
            else
            {
                // The distance along the plan is used as the profile X, so dis 50 gives the
                // profile elevation at X 50.
                eleH = road.ActiveProfileEntity.BaseProfileGeometry.GetYAtX(dis);
            }

            pt.Z = eleH;
            return pt;
        }

        /// <summary>
        /// 根据桩号与左右侧距离获取三维点
        /// </summary>
        /// <param name="alignment"></param>
        /// <param name="distance">桩号</param>
        /// <param name="offset">偏距</param>
        /// <returns></returns>
        public static DPoint3d GetPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset)
        {
            double zValue = 0;
            DPoint3d pt = GetLinearPointAtThreeDSpace(alignment, distance, offset, out zValue).Coordinates;
            // The Z from the out parameter replaces the Z in the plan coordinates.
            pt.Z = zValue;
            return pt;
        }

        private static LinearPoint GetLinearPointAtThreeDSpace(LinearEntity2dInPlan alignment, double distance, double offset, out double zValue)
        {
            zValue = 0;

            // Unlike GetThreePtFromDis, nothing checks alignment or its base geometry for null
            // here.
            LinearPoint pt = alignment.BaseGeometry.GetPointAtDistanceOffset(distance, offset);
            if (alignment.ActiveProfileEntity == null)
            {
                zValue = 0.0;
                return pt;
            }
            else
            {
                // The elevation uses distance only, so points at any offset share the centreline
                // elevation.
                zValue = alignment.ActiveProfileEntity.BaseProfileGeometry.GetYAtX(distance);

            }
            return pt;
        }
    }
}

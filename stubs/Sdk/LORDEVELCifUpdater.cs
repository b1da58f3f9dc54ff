// Replacement for the vendor SDK's rule updater (LORDEVEL.SDK.CivilSystem.Util.LORDEVELCifUpdater), written from its callers; plain: snapshot the elements, apply the rules, compare.
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Objects;

namespace LORDEVEL.SDK.CivilSystem.Util
{
    /// <summary>
    /// Rules a plan entity: its geometry is rebuilt as one ruled element per element, and the
    /// result is checked against the elements taken before.
    /// </summary>
    public static class LORDEVELCifUpdater
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Takes the entity's elements, in order, before ruling.
        /// </summary>
        public static void CreatePreRuledData(LinearEntity2dInPlan entity, ref List<LinearElement> preRuledElements)
        {
            preRuledElements = Elements(entity);
        }

        /// <summary>
        /// With ruleActivation on, gives the entity its geometry anew, each element as its own
        /// ruled piece of a new complex; with persist the entity is saved to the object space
        /// (the callers pass false and persist themselves).
        /// </summary>
        public static void RuleLinearEntity(IObjectSpace objectSpace, GeometricModel geometricModel, PlanSpace planSpace,
            LinearEntity2dInPlan entity, bool ruleActivation, bool persist)
        {
            if (!ruleActivation || entity == null || entity.BaseGeometry == null)
            {
                return;
            }
            entity.AssignGeometry(new LinearComplex(Elements(entity).ToArray()));
            if (persist)
            {
                objectSpace.PersistChanges(entity);
            }
        }

        /// <summary>
        /// True when the ruled entity has as many elements as before, each of the same kind, with
        /// the same ends and length (to 1e-6 m).
        /// </summary>
        public static bool CompareRuledAgainstPreruledElements(LinearEntity2dInPlan entity, List<LinearElement> preRuledElements)
        {
            List<LinearElement> ruled = Elements(entity);
            if (preRuledElements == null || ruled.Count != preRuledElements.Count)
            {
                return false;
            }
            for (int i = 0; i < ruled.Count; i++)
            {
                LinearElement a = ruled[i];
                LinearElement b = preRuledElements[i];
                if (a.GetType() != b.GetType()
                    || a.StartPoint.Coordinates.Distance(b.StartPoint.Coordinates) > Tolerance
                    || a.EndPoint.Coordinates.Distance(b.EndPoint.Coordinates) > Tolerance
                    || System.Math.Abs(a.Length - b.Length) > Tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        private static List<LinearElement> Elements(LinearEntity2dInPlan entity)
        {
            List<LinearElement> elements = new List<LinearElement>();
            if (entity != null && entity.BaseGeometry != null)
            {
                elements.AddRange(entity.BaseGeometry.GetSubLinearElements());
            }
            return elements;
        }
    }
}

// Stand-in for the CAD host's civil model API (Bentley.CifNET.Model): plain in-memory implementation for building and testing.
using System.Runtime.CompilerServices;
using Bentley.CifNET.Objects;

namespace Bentley.CifNET.Model
{
    /// <summary>
    /// Gives new entities their feature (the named style they are drawn with).
    /// </summary>
    public interface IFeatureFactory
    {
        string FeatureName { get; }
    }

    public class FeatureFactory : IFeatureFactory
    {
        public FeatureFactory(string featureName = "")
        {
            FeatureName = featureName ?? "";
        }

        public string FeatureName { get; }
    }

    /// <summary>
    /// The civil model of an object space (one per object space).
    /// </summary>
    public class CivilModel
    {
        private static readonly ConditionalWeakTable<IObjectSpace, CivilModel> s_models = new ConditionalWeakTable<IObjectSpace, CivilModel>();

        private CivilModel()
        {
        }

        public static CivilModel GetCivilModelAndCreateIfDontExist(IObjectSpace objectSpace)
        {
            return s_models.GetValue(objectSpace, os => new CivilModel());
        }
    }
}

// Stand-in for the CAD host's geometry command settings (Bentley.CifNET.GeometryModel.Tool): plain in-memory implementation for building and testing.
namespace Bentley.CifNET.GeometryModel.Tool
{
    /// <summary>
    /// Settings shared by the geometry commands.
    /// </summary>
    public class GeometryCommand
    {
        public static GeometryCommand Settings { get; } = new GeometryCommand();

        /// <summary>Whether the commands make rules (keep the geometry tied to what it was built from).</summary>
        public bool CommandRuleActivation { get; } = true;
    }
}

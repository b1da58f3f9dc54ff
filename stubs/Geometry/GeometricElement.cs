// Stand-in for the CAD host's civil geometry base (Bentley.CifNET.Geometry): plain in-memory implementation for building and testing.

namespace Bentley.CifNET.Geometry
{
    /// <summary>
    /// Base of every civil geometry element (LinearElement derives from it).
    /// </summary>
    public abstract class GeometricElement
    {
    }
}

// Stand-in for the CAD host's value entries and small shared types (Bentley.CifNET.GeometryModel): plain in-memory implementation for building and testing.
using Bentley.CifNET.Formatting;

namespace Bentley.CifNET.GeometryModel
{
    /// <summary>
    /// A distance along an entity's geometry, as typed in by the user.
    /// </summary>
    public class DistanceAlongEntry
    {
        public double Value { get; set; }
        public ValueFormat Format { get; set; }

        public static DistanceAlongEntry CreateForUI(double value)
        {
            return new DistanceAlongEntry { Value = value };
        }

        public DistanceAlongEntry DeepCopy()
        {
            return new DistanceAlongEntry { Value = Value, Format = Format };
        }
    }

    /// <summary>
    /// A station value of an entity.
    /// </summary>
    public class StationEntry
    {
        public double Value { get; set; }

        public static StationEntry CreateForUI(double station, LinearEntity entity)
        {
            return new StationEntry { Value = station };
        }
    }

    /// <summary>A length (width, offset, interval).</summary>
    public class DistanceEntry
    {
        public double Value { get; set; }

        public static DistanceEntry CreateForUI(double value)
        {
            return new DistanceEntry { Value = value };
        }
    }

    /// <summary>A slope (cross slope of a lane).</summary>
    public class SlopeEntry
    {
        public double Value { get; set; }

        public static SlopeEntry CreateForUI(double value)
        {
            return new SlopeEntry { Value = value };
        }
    }

    /// <summary>A plain number.</summary>
    public class DoubleEntry
    {
        public double Value { get; set; }

        public static DoubleEntry CreateForUI(double value)
        {
            return new DoubleEntry { Value = value };
        }
    }

    /// <summary>A choice among the values of an enumeration.</summary>
    public class OptionEntry<T>
    {
        public OptionEntry(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public enum DistanceDefinitionMethod
    {
        AbsoluteDistance = 0
    }

    /// <summary>
    /// A range along an entity: start and end distance, each with how it is defined.
    /// </summary>
    public class DistanceDefinition
    {
        public DistanceDefinition(DistanceAlongEntry startDistance, DistanceAlongEntry endDistance)
            : this(DistanceDefinitionMethod.AbsoluteDistance, startDistance, DistanceDefinitionMethod.AbsoluteDistance, endDistance)
        {
        }

        public DistanceDefinition(DistanceDefinitionMethod startMethod, DistanceAlongEntry startDistance, DistanceDefinitionMethod endMethod, DistanceAlongEntry endDistance)
        {
            StartMethod = startMethod;
            StartDistance = startDistance;
            EndMethod = endMethod;
            EndDistance = endDistance;
        }

        public DistanceDefinitionMethod StartMethod { get; private set; }
        public DistanceAlongEntry StartDistance { get; private set; }
        public DistanceDefinitionMethod EndMethod { get; private set; }
        public DistanceAlongEntry EndDistance { get; private set; }

        public void SetDistanceByStartDistance(DistanceAlongEntry startDistance, DistanceDefinitionMethod method)
        {
            StartDistance = startDistance;
            StartMethod = method;
        }

        public void SetDistanceByEndDistance(DistanceAlongEntry endDistance, DistanceDefinitionMethod method)
        {
            EndDistance = endDistance;
            EndMethod = method;
        }
    }

    public static class ComparisonHelpers
    {
        public const double DistanceTolerance = 1e-6;

        public static bool DistancesNearEqual(double a, double b)
        {
            return System.Math.Abs(a - b) <= DistanceTolerance;
        }
    }
}

namespace Bentley.CifNET.GeometryModel
{
    /// <summary>Side of the base line, looking along it.</summary>
    public enum Side
    {
        Left = 0,
        Right
    }
}

namespace Bentley.CifNET.GeometryModel.ContentManagement
{
    /// <summary>
    /// Graphics settings of linear geometry: the plan template (style) path.
    /// </summary>
    public class LinearGeometryAspect
    {
        public string PlanTemplatePath { get; }
    }
}

// Stand-in for the CAD host's corridor API (Bentley.CifNET.GeometryModel.RoadwayDesigner): plain in-memory implementation for building and testing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bentley.CifNET.Objects;

namespace Bentley.CifNET.GeometryModel.RoadwayDesigner
{
    /// <summary>
    /// Point types of a superelevation transition (crown shapes).
    /// </summary>
    public enum RDSuperPointType
    {
        Undefined = 0,
        NormalCrown,
        NormalCrownInsideCrossfall,
        NormalCrownOutsideCrossfall,
        LeftCrown,
        ReverseCrown,
        DefineCrowned,
        ReverseCrownInsideCrossfall,
        LeftCrownInsideCrossfall,
        LeftCrownOutsideCrossfall,
        ReverseCrownOutsideCrossfall,
        DefineCrownedInsideCrossfall,
        DefineCrownedOutsideCrossfall
    }

    /// <summary>
    /// The corridors of a model, in the order they were added.
    /// </summary>
    public class CorridorSet
    {
        private readonly List<Corridor> m_corridors = new List<Corridor>();

        internal void Add(Corridor corridor)
        {
            m_corridors.Add(corridor);
        }

        public IEnumerable<Corridor> Corridors
        {
            get { return m_corridors.ToArray(); }
        }
    }

    /// <summary>
    /// A corridor along a base horizontal; its rule holds the template drops and controls.
    /// </summary>
    public class Corridor
    {
        public enum CorridorType
        {
            Roadway = 0
        }

        public enum CorridorSubType
        {
            MainCorridor = 0
        }

        internal Corridor(string name, LinearEntity baseHorizontal, CorridorType type, CorridorSubType subType)
        {
            Name = name;
            CorridorRule = new CorridorRule(baseHorizontal);
        }

        public string Name { get; set; }
        public CorridorRule CorridorRule { get; }

        public BaseCorridorRule BaseRule
        {
            get { return CorridorRule; }
        }
    }

    /// <summary>
    /// The part of a corridor rule every corridor has: its base horizontal and the parametric
    /// constraints.
    /// </summary>
    public class BaseCorridorRule
    {
        private readonly List<ParametricConstraint> m_constraints = new List<ParametricConstraint>();

        internal BaseCorridorRule(LinearEntity baseHorizontal)
        {
            BaseHorizontal = baseHorizontal;
        }

        public LinearEntity BaseHorizontal { get; }

        public IEnumerable<ParametricConstraint> ParametricConstraints
        {
            get { return m_constraints.ToArray(); }
        }

        public ParametricConstraint AddParametricConstraint(DistanceDefinition range, string label, ParametricConstraint.ParametricConstraintType type, double startValue, double stopValue)
        {
            ParametricConstraint constraint = new ParametricConstraint(range, label, startValue, stopValue);
            m_constraints.Add(constraint);
            return constraint;
        }
    }

    /// <summary>
    /// A corridor rule: template drops and point controls over a station range.
    /// </summary>
    public class CorridorRule : BaseCorridorRule
    {
        private readonly List<TemplateDrop> m_templateDrops = new List<TemplateDrop>();
        private readonly List<PointControl> m_pointControls = new List<PointControl>();

        internal CorridorRule(LinearEntity baseHorizontal)
            : base(baseHorizontal)
        {
            StartDistanceDefinition = DistanceDefinitionMethod.AbsoluteDistance;
            EndDistanceDefinition = DistanceDefinitionMethod.AbsoluteDistance;
        }

        /// <summary>Start of the corridor (distance along the base horizontal).</summary>
        public double StartStation { get; private set; }
        public double StopStation { get; private set; }
        public DistanceDefinitionMethod StartDistanceDefinition { get; private set; }
        public DistanceDefinitionMethod EndDistanceDefinition { get; private set; }

        public IEnumerable<TemplateDrop> TemplateDrops
        {
            get { return m_templateDrops.ToArray(); }
        }

        public IEnumerable<PointControl> PointControls
        {
            get { return m_pointControls.ToArray(); }
        }

        /// <summary>
        /// Drops the template every interval over the range; the corridor's range grows to
        /// hold it.
        /// </summary>
        public TemplateDrop AddTemplateDrop(DistanceDefinition range, DistanceEntry interval, Template template, DistanceEntry startTransitionLength, DistanceEntry endTransitionLength, IObjectSpace objectSpace, string name)
        {
            TemplateDrop drop = new TemplateDrop(range, interval.Value, template);
            m_templateDrops.Add(drop);
            ForceEvaluate(objectSpace);
            return drop;
        }

        public PointControl AddPointControl(DistanceDefinition range)
        {
            PointControl control = new PointControl(range);
            m_pointControls.Add(control);
            return control;
        }

        /// <summary>
        /// Recomputes the corridor's range from its template drops and hands the drops and point
        /// controls to the object space.
        /// </summary>
        public void ForceEvaluate(IObjectSpace objectSpace)
        {
            if (m_templateDrops.Count > 0)
            {
                StartStation = m_templateDrops.Min(d => Math.Min(d.Range.StartDistance.Value, d.Range.EndDistance.Value));
                StopStation = m_templateDrops.Max(d => Math.Max(d.Range.StartDistance.Value, d.Range.EndDistance.Value));
                StartDistanceDefinition = m_templateDrops[0].Range.StartMethod;
                EndDistanceDefinition = m_templateDrops[m_templateDrops.Count - 1].Range.EndMethod;
            }
            if (objectSpace != null)
            {
                foreach (TemplateDrop drop in m_templateDrops)
                {
                    objectSpace.PersistChanges(drop);
                }
                foreach (PointControl control in m_pointControls)
                {
                    objectSpace.PersistChanges(control);
                }
            }
        }
    }

    /// <summary>
    /// A template dropped along a range of the corridor, every Interval.
    /// </summary>
    public class TemplateDrop
    {
        internal TemplateDrop(DistanceDefinition range, double interval, Template template)
        {
            Range = range;
            Interval = interval;
            Template = template;
        }

        public DistanceDefinition Range { get; }
        public double Interval { get; }
        public Template Template { get; }
    }

    /// <summary>
    /// A label of the template that changes from a start to a stop value over a range.
    /// </summary>
    public class ParametricConstraint
    {
        public enum ParametricConstraintType
        {
            LinearRampValue = 0
        }

        internal ParametricConstraint(DistanceDefinition range, string label, double startValue, double stopValue)
        {
            Range = range;
            Label = label;
            StartValue = startValue;
            StopValue = stopValue;
        }

        public DistanceDefinition Range { get; }
        public string Label { get; }
        public double StartValue { get; }
        public double StopValue { get; }
    }

    public enum PointControlMode
    {
        ConstantAbsoluteValue = 0
    }

    public enum PointControlType
    {
        Superelevation = 0
    }

    /// <summary>
    /// Moves a template point over a station range (here: along a superelevation lane).
    /// </summary>
    public class PointControl
    {
        internal PointControl(DistanceDefinition range)
        {
            Range = range;
        }

        public DistanceDefinition Range { get; }

        public double StartStation
        {
            get { return Range.StartDistance.Value; }
        }

        public double StopStation
        {
            get { return Range.EndDistance.Value; }
        }

        // Set by the library and read by nothing, so not kept.
        public string Description { set { } }
        public OptionEntry<PointControlMode> Mode { set { } }
        public PointControlType ControlType { set { } }
        public SuperElevation.SuperElevationNamedEntity Superelevation { get; set; }
        public string PointName { get; set; }
        public LinearEntity ReferenceFeature { set { } }
        public bool UseAsSecondaryAlignment { set { } }
        public int Priority { get; set; }
        public double HorizontalStartOffset { set { } }
        public double HorizontalStopOffset { set { } }
        public double VerticalStartOffset { set { } }
        public double VerticalStopOffset { set { } }
        public string SuperelevationReferencePoint { get; set; }
    }

    /// <summary>
    /// A corridor template, held as the XML of its template library entry.
    /// </summary>
    public class Template
    {
        public Template(string xml, bool isInstance)
        {
            Xml = xml;
            if (!string.IsNullOrEmpty(xml))
            {
                Name = (string)XElement.Parse(xml).Attribute("name");
            }
        }

        public string Xml { get; }
        public string Name { get; }
        public string LibraryPath { get; set; }
    }

    /// <summary>
    /// Reads templates from an .itl template library (XML: TemplateLibrary, nested Category
    /// elements with a name, Template elements with a name).
    /// </summary>
    public static class TemplateHelpers
    {
        /// <summary>The library used when none is given.</summary>
        public static string DefaultTemplateLibraryPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Default.itl");

        public static string GetDefaultTemplateLibraryPath()
        {
            return DefaultTemplateLibraryPath;
        }

        /// <summary>
        /// The XML of the named template ("name" or "category\name"); null when the library or the
        /// template is missing. isInstance tells whether a template was found to make an instance of.
        /// </summary>
        public static string GetTemplateXml(string libraryPath, string templateName, out bool isInstance)
        {
            isInstance = false;
            if (string.IsNullOrEmpty(libraryPath) || !File.Exists(libraryPath) || templateName == null)
            {
                return null;
            }
            XDocument doc = XDocument.Load(libraryPath);
            foreach (XElement template in doc.Descendants("Template"))
            {
                string name = (string)template.Attribute("name") ?? "";
                IEnumerable<string> categories = template.Ancestors("Category").Reverse().Select(c => (string)c.Attribute("name") ?? "");
                string fullName = string.Join("\\", categories.Concat(new[] { name }));
                if (templateName == name || templateName == fullName)
                {
                    isInstance = true;
                    return template.ToString();
                }
            }
            return null;
        }
    }
}

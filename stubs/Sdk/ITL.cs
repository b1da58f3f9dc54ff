// Replacement for the vendor SDK's template library reader (LORDEVEL.SDK.CivilSystem.ITL), written from its callers; the .itl file is read as XML.
//
// Layout of an .itl file as read here (element and attribute names are case-sensitive):
//
//   <TemplateLibrary>
//     <Category name="Roads">                  categories nest; a template's category is the path
//       <Category name="Two Lane">             of names joined by '\', here "Roads\Two Lane"
//         <Template name="Main">
//           <Points>
//             <Point name="CL">
//               <Constraint parametricLabel="LaneWidth" value="3.75" />
//             </Point>
//           </Points>
//         </Template>
//       </Category>
//     </Category>
//     <Template name="Loose" />                 a template outside any category has category ""
//   </TemplateLibrary>
//
// A Point may hold any number of Constraint elements; a Constraint without parametricLabel has
// label "" and one without value has value 0. Values are written with '.' as decimal point.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace LORDEVEL.SDK.CivilSystem.ITL
{
    /// <summary>
    /// A loaded template library: every template with its category path.
    /// </summary>
    public class ITLCivilObject
    {
        private readonly List<ITLTemplate> m_templates = new List<ITLTemplate>();

        /// <summary>
        /// Reads the library; null when the file is missing or is not XML.
        /// </summary>
        public static ITLCivilObject Load(string itlFullPath)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(itlFullPath);
            }
            catch (System.Exception)
            {
                return null;
            }
            ITLCivilObject library = new ITLCivilObject();
            library.Collect(doc.Root, "");
            return library;
        }

        /// <summary>
        /// Templates of that name in that category; a blank category matches every category.
        /// </summary>
        public List<ITLTemplate> FindTemplate(string templateName, string category)
        {
            return m_templates.Where(t => t.name == templateName
                && (string.IsNullOrWhiteSpace(category) || t.category == category)).ToList();
        }

        private void Collect(XElement parent, string category)
        {
            foreach (XElement element in parent.Elements())
            {
                if (element.Name.LocalName == "Category")
                {
                    string name = (string)element.Attribute("name") ?? "";
                    Collect(element, category == "" ? name : category + "\\" + name);
                }
                else if (element.Name.LocalName == "Template")
                {
                    m_templates.Add(ITLTemplate.Read(element, category));
                }
            }
        }
    }

    /// <summary>
    /// One template: its points and their constraints.
    /// </summary>
    public class ITLTemplate
    {
        internal string name;
        internal string category;

        public ITLPoints Points { get; } = new ITLPoints();

        internal static ITLTemplate Read(XElement element, string category)
        {
            ITLTemplate template = new ITLTemplate();
            template.name = (string)element.Attribute("name") ?? "";
            template.category = category;
            XElement points = element.Element("Points");
            if (points != null)
            {
                foreach (XElement pointElement in points.Elements("Point"))
                {
                    ITLPoint point = new ITLPoint();
                    foreach (XElement con in pointElement.Elements("Constraint"))
                    {
                        string value = (string)con.Attribute("value");
                        point.Constraint.Add(new ITLConstraint
                        {
                            parametricLabel = (string)con.Attribute("parametricLabel") ?? "",
                            value = value == null ? 0 : double.Parse(value, CultureInfo.InvariantCulture)
                        });
                    }
                    template.Points.Point.Add(point);
                }
            }
            return template;
        }
    }

    /// <summary>
    /// The Points element of a template.
    /// </summary>
    public class ITLPoints
    {
        public List<ITLPoint> Point { get; } = new List<ITLPoint>();
    }

    /// <summary>
    /// A template point with its constraints.
    /// </summary>
    public class ITLPoint
    {
        public List<ITLConstraint> Constraint { get; } = new List<ITLConstraint>();
    }

    /// <summary>
    /// A point constraint: its parametric label and value.
    /// </summary>
    public class ITLConstraint
    {
        public string parametricLabel;
        public double value;
    }
}

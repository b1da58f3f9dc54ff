using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using LORDEVEL.PublicData;

namespace LORDEVEL.PublicFunc.Tests
{
    /// <summary>
    /// What a caller inside the host starts from: the stand-in's object space, feature factory and model,
    /// a scratch folder, and a WinForms timer that closes the message boxes the library shows.
    /// </summary>
    public class TestHost : IDisposable
    {
        public readonly IObjectSpace ObjectSpace = new ObjectSpace();
        public readonly IFeatureFactory FeatureFactory = new FeatureFactory();
        public readonly GeometricModel Model;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "lordevel-" + Guid.NewGuid().ToString("N"));
        /// <summary>How many message boxes were closed.</summary>
        public int MessagesClosed;
        readonly Timer closer = new Timer { Interval = 50 };

        public TestHost()
        {
            Model = GeometricModel.GetGeometricModelAndCreateIfDontExist(ObjectSpace);
            Directory.CreateDirectory(Dir);
            closer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    MessagesClosed++;
                    form.Close();
                }
            };
            closer.Start();
        }

        public PlanSpace PlanSpace { get { return Model.PlanSpace; } }

        /// <summary>Writes a text file into the scratch folder and returns its path.</summary>
        public string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>Imports an alignment through ImportPMX.ImportPMXToPC, as a caller does.</summary>
        public LinearEntity2dInPlan Import(FilePath path, LORDEVELRoadEnum1 type)
        {
            return ImportPMX.ImportPMXToPC(path, Model, FeatureFactory, ObjectSpace, type, PlanSpace);
        }

        /// <summary>Writes EICAD plan, breaks and profile texts (null for none) as name.ICD, .DL, .SQX and imports them.</summary>
        public LinearEntity2dInPlan ImportEICAD(string name, string icd, string dl, string sqx)
        {
            var path = new FilePath { roadName = name, pmPath = Write(name + ".ICD", icd), dlPath = dl == null ? null : Write(name + ".DL", dl), zdPath = sqx == null ? null : Write(name + ".SQX", sqx) };
            return Import(path, LORDEVELRoadEnum1.EICAD);
        }

        public void Dispose()
        {
            closer.Stop();
            closer.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

/*
 * Converts one road alignment between formats from the command line. The first argument names the
 * source format, the last two name the target format and the output folder, and the arguments
 * between them are input files. The files go into a FilePath, and ImportPMX builds the alignment
 * in a new object space's plan space. ExportFilePathList then supplies three output names, which
 * the plan, breaks and profile exporters write in turn, while a timer closes any open forms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using Bentley.CifNET.Objects;
using LORDEVEL.PublicData;
using LORDEVEL.PublicFunc;

namespace LORDEVEL.Example
{
    /// <summary>
    /// Imports an alignment from one format's files and writes it in another format, as a caller inside the host does.
    /// Usage: LORDEVEL.Example.exe SOURCE FILE... TARGET FOLDER
    ///   SOURCE, TARGET: BM, EICAD, DICAD, HintCAD, TSCDY, JinSiLu
    ///   FILE...: plan, breaks and profile files (one file for DICAD and JinSiLu)
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Four arguments is the least that leaves one input file; fewer exits with code 2.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: LORDEVEL.Example.exe SOURCE FILE... TARGET FOLDER");
                return 2;
            }
            var source = (LORDEVELRoadEnum1)Enum.Parse(typeof(LORDEVELRoadEnum1), args[0], true);
            var target = (LORDEVELRoadEnum1)Enum.Parse(typeof(LORDEVELRoadEnum1), args[args.Length - 2], true);
            string folder = Path.GetFullPath(args[args.Length - 1]);
            // Takes every argument between the source name and the last two: with six arguments,
            // that is args[1] to args[3].
            string[] files = args.Skip(1).Take(args.Length - 3).Select(Path.GetFullPath).ToArray();

            FilePath path = new FilePath { roadName = "A1" };
            // These two formats come in one file. For the rest, the first three files are plan,
            // breaks and profile, and any missing one stays null.
            if (source == LORDEVELRoadEnum1.DICAD || source == LORDEVELRoadEnum1.JinSiLu)
            {
                path.dpfPath = files[0];
            }
            else
            {
                path.pmPath = files[0];
                path.dlPath = files.Length > 1 ? files[1] : null;
                path.zdPath = files.Length > 2 ? files[2] : null;
            }

            // The library reports through message boxes: close each one, as a user would.
            Timer closer = new Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // The open forms are copied into a list first, because closing a form removes it
                // from Application.OpenForms while the loop runs.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Console.WriteLine("(closed a message box)");
                    form.Close();
                }
            };
            closer.Start();

            IObjectSpace objectSpace = new ObjectSpace();
            IFeatureFactory featureFactory = new FeatureFactory();
            GeometricModel geometricModel = GeometricModel.GetGeometricModelAndCreateIfDontExist(objectSpace);
            LinearEntity2dInPlan road = ImportPMX.ImportPMXToPC(path, geometricModel, featureFactory, objectSpace, source, geometricModel.PlanSpace);
            if (road == null)
            {
                Console.Error.WriteLine("nothing was imported");
                return 1;
            }

            Directory.CreateDirectory(folder);
            // The exports below use the first three names in plan, breaks, profile order; a
            // shorter list exits with code 1.
            List<string> paths = ExportFilePathList.getFilePathList(folder, road, target);
            if (paths.Count < 3)
            {
                Console.Error.WriteLine("no file names for " + target);
                return 1;
            }
            // A failed export is only printed, the next one still runs, and the exit code stays 0.
            Console.WriteLine((ExportPMX.ExportAlignmentToFile(paths[0], road, target) ? "wrote " : "failed ") + paths[0]);
            Console.WriteLine((ExportDL.ExportDLToFile(paths[1], road, target) ? "wrote " : "failed ") + paths[1]);
            Console.WriteLine((ExportZDM.ExportZDMToFile(paths[2], road, target) ? "wrote " : "failed ") + paths[2]);
            closer.Stop();
            return 0;
        }
    }
}

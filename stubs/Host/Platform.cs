// Stand-in for the CAD host's platform API (Bentley.DgnPlatformNET, Bentley.MstnPlatformNET): plain in-memory implementation for building and testing.
using System.Collections.Generic;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    /// <summary>
    /// A design file: its levels, its colour table and its models.
    /// </summary>
    public class DgnFile
    {
        private readonly LevelCache m_levelCache;
        private readonly DgnColorMap m_colorMap = new DgnColorMap();

        public DgnFile()
        {
            m_levelCache = new LevelCache();
            DefaultModel = new DgnModel();
        }

        public DgnModel DefaultModel { get; }

        public LevelCache GetLevelCache()
        {
            return m_levelCache;
        }

        public DgnColorMap GetColorMap()
        {
            return m_colorMap;
        }
    }

    /// <summary>
    /// A model of a design file: the elements added to it.
    /// </summary>
    public class DgnModel
    {
        private readonly List<Element> m_elements = new List<Element>();

        public IEnumerable<Element> Elements
        {
            get { return m_elements.ToArray(); }
        }

        internal void Add(Element element)
        {
            m_elements.Add(element);
        }
    }

    /// <summary>
    /// The levels of a file by name.
    /// </summary>
    public class LevelCache
    {
        private readonly Dictionary<string, LevelHandle> m_levels = new Dictionary<string, LevelHandle>();

        internal LevelCache()
        {
        }

        /// <summary>The level; an invalid handle when there is none of that name.</summary>
        public LevelHandle GetLevelByName(string name)
        {
            LevelHandle level;
            if (name != null && m_levels.TryGetValue(name, out level))
            {
                return level;
            }
            return new LevelHandle(null);
        }
    }

    public class LevelHandle
    {
        private readonly LevelDefinitionColor m_color;

        internal LevelHandle(LevelDefinitionColor color)
        {
            m_color = color;
        }

        public bool IsValid
        {
            get { return m_color != null; }
        }

        public LevelDefinitionColor GetByLevelColor()
        {
            return m_color;
        }
    }

    /// <summary>A level's colour and the file whose colour table it refers to (no level here is given one).</summary>
    public class LevelDefinitionColor
    {
        public uint Color { get; }

        public DgnFile GetDefinitionFile()
        {
            return null;
        }
    }

    /// <summary>
    /// An RGB colour; as an int it is 0xBBGGRR.
    /// </summary>
    public class RgbColorDef
    {
        public RgbColorDef(int value)
        {
            R = (byte)(value & 0xFF);
            G = (byte)((value >> 8) & 0xFF);
            B = (byte)((value >> 16) & 0xFF);
        }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToInt()
        {
            return R | (G << 8) | (B << 16);
        }
    }

    /// <summary>What an element colour stands for.</summary>
    public class ColorInformation
    {
        internal ColorInformation(RgbColorDef colorDefinition)
        {
            ColorDefinition = colorDefinition;
        }

        public RgbColorDef ColorDefinition { get; }
    }

    /// <summary>
    /// The 256-entry colour table of a file (all black until set).
    /// </summary>
    public class DgnColorMap
    {
        private readonly int[] m_colors = new int[256];

        public RgbColorDef GetColor(int index)
        {
            return new RgbColorDef(m_colors[index]);
        }

        /// <summary>
        /// The RGB of an element colour: a table index (below 256) is looked up in the file's
        /// table, any other value is an RGB value plus 256.
        /// </summary>
        public static ColorInformation ExtractElementColorInfo(uint elementColor, DgnFile file)
        {
            if (elementColor < 256)
            {
                return file == null ? null : new ColorInformation(file.GetColorMap().GetColor((int)elementColor));
            }
            return new ColorInformation(new RgbColorDef((int)((elementColor - 256) & 0xFFFFFF)));
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>An element of a model.</summary>
    public abstract class Element
    {
        protected Element(DgnModel model)
        {
            DgnModel = model;
        }

        public DgnModel DgnModel { get; }

        /// <summary>Adds the element to its model.</summary>
        public void AddToModel()
        {
            DgnModel.Add(this);
        }
    }

    /// <summary>
    /// An instance of a shared cell: the named cell of a cell library placed at an origin with a
    /// rotation and a scale. Without a library, the application's attached cell library is used.
    /// </summary>
    public class SharedCellElement : Element
    {
        public SharedCellElement(DgnModel model, string cellLibraryPath, string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale)
            : base(model)
        {
            CellLibraryPath = cellLibraryPath ?? Bentley.MstnPlatformNET.InteropServices.Utilities.AttachedCellLibrary;
            CellName = cellName;
            Origin = origin;
            Rotation = rotation;
            Scale = scale;
        }

        public string CellLibraryPath { get; }
        public string CellName { get; }
        public DPoint3d Origin { get; }
        public DMatrix3d Rotation { get; }
        public DPoint3d Scale { get; }
    }
}

namespace Bentley.MstnPlatformNET
{
    /// <summary>
    /// The host's message list: error messages are written to standard error.
    /// </summary>
    public class MessageCenter
    {
        private MessageCenter()
        {
        }

        public static MessageCenter Instance { get; } = new MessageCenter();

        public void ShowErrorMessage(string message, string details, bool openAlert)
        {
            System.Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// The running session: the active design file and model.
    /// </summary>
    public class Session
    {
        private Session()
        {
            ActiveDgnFile = new Bentley.DgnPlatformNET.DgnFile();
        }

        public static Session Instance { get; } = new Session();

        public Bentley.DgnPlatformNET.DgnFile ActiveDgnFile { get; }

        public Bentley.DgnPlatformNET.DgnModel GetActiveDgnModel()
        {
            return ActiveDgnFile.DefaultModel;
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    using Bentley.Interop.MicroStationDGN;

    /// <summary>
    /// The application object that COM callers get; it keeps the attached cell library.
    /// </summary>
    public static class Utilities
    {
        private class StandInApplication : Application
        {
            private readonly StandInDesignFile m_designFile = new StandInDesignFile();

            public string CellLibraryName { get; private set; }

            public Point3d Point3dFromXYZ(double Ax, double Ay, double Az)
            {
                return new Point3d { X = Ax, Y = Ay, Z = Az };
            }

            public void AttachCellLibrary(string CellLibraryName, MsdConversionMode ConvertFromV7)
            {
                this.CellLibraryName = CellLibraryName;
            }

            public DesignFile ActiveDesignFile
            {
                get { return m_designFile; }
            }
        }

        private class StandInDesignFile : DesignFile
        {
            public void Refresh()
            {
            }
        }

        private static readonly StandInApplication s_app = new StandInApplication();

        public static Application ComApp
        {
            get { return s_app; }
        }

        /// <summary>The cell library attached through ComApp, or null.</summary>
        public static string AttachedCellLibrary
        {
            get { return s_app.CellLibraryName; }
        }
    }
}

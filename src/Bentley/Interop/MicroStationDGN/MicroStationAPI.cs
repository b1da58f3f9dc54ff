/*
 * Declares a small COM interop surface for the host application: an Application interface for
 * creating points, attaching a cell library and reaching the active design file, plus a DesignFile
 * refresh and plain value structs passed across the boundary.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Bentley.Interop.MicroStationDGN
{
    /// <summary>
    /// For a vtable-based ComImport interface, slots follow declaration order, so reordering
    /// members changes which native method is called.
    /// </summary>
    [ComImport,
     Guid("DD0B3F5A-E246-4944-A3F8-EB55FE7C8CAC")]
    public interface Application
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        Point3d Point3dFromXYZ([In] double Ax, [In] double Ay, [In] double Az);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void AttachCellLibrary([In, MarshalAs(UnmanagedType.BStr)] string CellLibraryName, [In, Optional] MsdConversionMode ConvertFromV7);
        DesignFile ActiveDesignFile { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport,
     Guid("7743AC1C-62A1-42F0-B42D-01B67A6F2E9C")]
    public interface DesignFile
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Refresh();
    }

    [ComImport,
     Guid("843662D0-5C7E-4C35-BB6C-5FAF920256D9")]
    public interface ModelReference
    {
    }


    /// <summary>
    /// Sequential layout with 8-byte packing keeps the three doubles in declared order for
    /// marshaling.
    /// </summary>
    [Serializable]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack = 8)]
    [GuidAttribute("1DC0E639-5682-464A-8C8B-238A93CA0BFB")]
    public struct Matrix3d
    {
        public Point3d RowX;
        public Point3d RowY;
        public Point3d RowZ;
    }
    [Serializable]
    [StructLayoutAttribute(LayoutKind.Sequential, Pack = 8)]
    [GuidAttribute("7B10D1D8-7A13-4AB2-8119-DFB0606C0C56")]
    public struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }
    [Serializable]
    public enum MsdConversionMode
    {
        Never = 0,
        Always = 1,
        Prompt = 2
    }
}

/*
 * Bridges the MicroStation COM interop application and the DgnPlatform API to attach a cell
 * library and place shared cells. The interop point and matrix types are copied component by
 * component into GeometryNET types before the cell element is built.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using LORDEVEL.SDK.Tools;


namespace LORDEVEL.PublicFunc.Util
{
    public class MSUtil
    {
        /// <summary>
        /// 获取MS对象
        /// </summary>
        public static Application msApp
        {
            // Reads the COM application from the platform each time the property is accessed, and
            // caches nothing.
            get { return Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp; }
        }

        /// <summary>
        /// 关联
        /// </summary>
        public static void AttchOtherDgn(string dgnLibPath)
        {
            msApp.AttachCellLibrary(dgnLibPath, MsdConversionMode.Always);
            // Refreshes the active design file after attaching the library.
            msApp.ActiveDesignFile.Refresh();
        }

        /// <summary>
        /// 从dgnLib中放置单元
        /// </summary>
        /// <param name="cellName">单元名称</param>
        /// <param name="origin">原点</param>
        /// <param name="scale">比例</param>
        /// <param name="rot">角度</param>
        /// <param name="model">参考模型</param>
        public static void PalceCellFromOtherDgn(string cellName, Point3d origin, double scale, Matrix3d rot, ModelReference model)
        {
            // The scale point that the cell below is placed with.
            Point3d point3D = msApp.Point3dFromXYZ(scale, scale, scale);//比例


            // Copies the interop matrix row by row into a DMatrix3d, keeping the same row order.
            DMatrix3d matrix = DMatrix3d.FromRows(DVector3d.FromXYZ(rot.RowX.X, rot.RowX.Y, rot.RowX.Z), DVector3d.FromXYZ(rot.RowY.X, rot.RowY.Y, rot.RowY.Z), DVector3d.FromXYZ(rot.RowZ.X, rot.RowZ.Y, rot.RowZ.Z));//角度


            // The scale point is uniform, so a scale of 2 becomes (2, 2, 2). The cell is created
            // in the session's active DgnModel.
            SharedCellElement editHandle = new SharedCellElement(Session.Instance.GetActiveDgnModel(), null,
                cellName,
                DPoint3d.FromXYZ(origin.X, origin.Y, origin.Z),
                matrix,
                DPoint3d.FromXYZ(point3D.X, point3D.Y, point3D.Z));
            // The element is only written to the model by this call.
            editHandle.AddToModel();
        }
    }
}

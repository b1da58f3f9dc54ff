/*
 * Looks up the active terrain model of a geometric model and builds a ground profile along a plan
 * alignment by draping sampled points onto a terrain model. GetDTMProfielElement samples the
 * alignment and hands the points to GetProfileFromAllPoints, which drapes them through Helper and
 * extracts a profile.
 */
using System;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.TerrainModel;
using Bentley.TerrainModelNET;
using Bentley.DgnPlatformNET;
using System.Windows.Forms;
using LORDEVEL.SDK.Tools;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// 求DTM相关
    /// </summary>
    public class DTMUtil
    {
        /// <summary>
        /// Returns null when there is no 3D space, no default surface, or the default surface is
        /// not a DTMEntity, because the as-cast yields null.
        /// </summary>
        public static DTMEntity GetActiveDTM(GeometricModel model)
        {
            if (model.ThreeDSpace != null)
            {
                SurfaceEntity surface = model.ThreeDSpace.DefaultDTMEntity;
                if (surface != null)
                {
                    return surface as DTMEntity;
                }
            }

            return null;
        }

        public static ProfileElement GetDTMProfielElement(DTM dtm, LinearElement alignment)
        {
            LinearPointCollection pts = new LinearPointCollection();
            // Samples every 1 unit of length from 0. For a length of 3.5 this gives distances 0,
            // 1, 2 and 3, and the end point makes 5 points. For a length of 3 the loop stops at 2
            // and the end point supplies 3, so the end is not duplicated. A zero length yields
            // only the end point.
            for (double distance = 0; distance < alignment.Length; distance += 1)
            {
                pts.Add(alignment.GetPointAtDistanceOffset(distance, 0));
            }
            pts.Add(alignment.EndPoint);
            // The option is fixed here, so only the draped-profile branch below is reached from
            // this path.
            return GetProfileFromAllPoints(dtm, pts, DTMDrapeOption.DTMDrapeOption_DrapeToCurrentDTM);
        }

        private static ProfileElement GetProfileFromAllPoints(DTM dtm, LinearPointCollection pts, DTMDrapeOption drapeOption)
        {
            DTMDrapedLinearElement elem = null;
            ProfileElement profileElement = null;
            // Any exception thrown while draping makes the method return null instead of
            // propagating.
            try
            {
                elem = Helper.DTMDrapeLinearPoints(dtm, pts);
            }
            catch (Exception)
            {
                return null;
            }
            if (drapeOption == DTMDrapeOption.DTMDrapeOption_DrapeToCurrentDTM)
            {
                profileElement = Helper.DTMDrapedLinearElementGetProfile(elem);
            }
            else
            {
                profileElement = Helper.DTMDrapedLinearElementGetBreaklineProfile(elem);
            }
            return profileElement;

        }


    }
}

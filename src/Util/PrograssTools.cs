/*
 * Thin static wrappers around LORDEVELProgressBar. Each method forwards its arguments unchanged
 * and keeps no state of its own.
 */
using LORDEVEL.SDK.MstnNet;
using System.Windows.Forms;


namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// 进度条相关
    /// </summary>
    public abstract class PrograssTools
    {
        //更新进度
        public static void UpdateProgressBar(int position, string subTitle = "")
        {
            LORDEVELProgressBar.UpdateProgressBar(position, subTitle);
        }


        /// <summary>
        /// 结束
        /// </summary>
        public static void EndProgressBar()
        {
            LORDEVELProgressBar.EndProgressBar();
        }



        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="title"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static void StartProgressBar(string title, int min, int max)
        {
            // Passes min and max through without checking that min is not greater than max.
            LORDEVELProgressBar.StartProgressBar(title, min, max);
        }
    }
}

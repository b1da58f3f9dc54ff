namespace LORDEVEL.PublicFunc.BMData
{
    /// <summary>
    /// One chainage equation; both stations are text with an optional prefix before the number.
    /// </summary>
    public class BMRoute_DlData
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int _no;
        /// <summary>
        /// 插入前原始里程
        /// </summary>
        public string _pre_station;
        /// <summary>
        /// 插入后原始里程
        /// </summary>
        public string _post_station;
    }
}

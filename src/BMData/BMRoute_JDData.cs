namespace LORDEVEL.PublicFunc.BMData
{
    /// <summary>
    /// One intersection point row; CreateRoute uses the transition and circular lengths, summed, as
    /// the curve length.
    /// </summary>
    public class BMRoute_JDData
    {
        //输入格式
        //次序 中桩X 中桩Y 曲线走向 前向缓和曲线长 曲线半径 曲线长 后向缓和曲线长
        /// <summary>
        /// 编号
        /// </summary>
        public int _jd_no;
        /// <summary>
        /// X坐标
        /// </summary>
        public double _jd_x;
        /// <summary>
        /// Y坐标
        /// </summary>
        public double _jd_y;
        /// <summary>
        /// 曲线方向
        /// </summary>
        public string _curve_dir;
        /// <summary>
        /// 前向缓和曲线长
        /// </summary>
        public double _pre_trans_len;
        /// <summary>
        /// 曲线半径
        /// </summary>
        public double _circular_radius;
        /// <summary>
        /// 曲线长
        /// </summary>
        public double _circular_len;
        /// <summary>
        /// 后向缓和曲线长
        /// </summary>
        public double _post_trans_len;
    }
}

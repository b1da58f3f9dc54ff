namespace LORDEVEL.PublicFunc.BMData
{
    /// <summary>
    /// One grade change point; the elevation is the previous elevation plus _length times _slope.
    /// </summary>
    public class BMRoute_SlopeData
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int _no;
        /// <summary>
        /// 变坡点桩号
        /// </summary>
        public string _station;
        /// <summary>
        /// 相邻变坡点间距
        /// </summary>
        public double _length;
        /// <summary>
        /// 坡度
        /// </summary>
        public double _slope;
        /// <summary>
        /// 竖曲线半径
        /// </summary>
        public double _radius;
    }
}

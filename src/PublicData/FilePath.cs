/*
 * Carries the road name, the input file paths and two import options. Program fills dpfPath for
 * single-file formats, and pmPath, dlPath and zdPath for the other formats.
 */
namespace LORDEVEL.PublicData
{
    /// <summary>
    /// 路线导入文件路径：路线名称、平面、断链、纵断面文件及导入选项
    /// </summary>
    public class FilePath
    {
        public string roadName { get; set; }
        public string pmPath { get; set; }
        public string dlPath { get; set; }
        public string zdPath { get; set; }
        public string dpfPath { get; set; }
        /// <summary>
        /// 导入后是否对线形规则化
        /// </summary>
        public bool IsApplyRules { get; set; }
        /// <summary>
        /// 天诗断链表的桩号列是否右移一列
        /// </summary>
        public bool Nei { get; set; }
    }
}

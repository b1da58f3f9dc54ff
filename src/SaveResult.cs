using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LORDEVEL.PublicFunc
{
    /// <summary>
    /// 保存
    /// </summary>
   public class SaveResult
    {
        FileType filetype;
        string exportPath;
        List<string> lines = new List<string>();
        public SaveResult(List<string> result,FileType datatype,string path)
        {
            this.lines = result;
            this.filetype = datatype;
            this.exportPath = path;
        }

        /// <summary>
        /// 保存导出结果成文本
        /// </summary>
        public bool SaveFunction()
        {
            // When there is no path, nothing is written, no message is shown and false is returned.
            if (string.IsNullOrEmpty(exportPath)) return false;
            try
            {
                // FileMode.Create truncates an existing file. A file type with no case returns
                // before Flush and Close, so the stream is left open and nothing is flushed.
                FileStream f = new FileStream(exportPath, FileMode.Create);
                StreamWriter st = new StreamWriter(f);
                switch (this.filetype)
                {
                    case FileType.DL:
                        for (int i = 0; i < this.lines.Count; ++i)
                        {
                            st.WriteLine(this.lines[i]);
                        }
                        break;
                    case FileType.SQX:
                        for (int i = 0; i < this.lines.Count; ++i)
                        {
                            st.WriteLine(this.lines[i]);
                        }
                        break;
                    case FileType.ICD:
                        for (int i = 0; i < this.lines.Count; ++i)
                        {
                            st.WriteLine(this.lines[i]);
                        }
                        break;
                    default:
                        return false;
                }
                st.Flush();
                f.Close();
            }
            catch (Exception ex)
            {
                // IO errors are shown in a message box and reported to the caller as false.
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }
        /// <summary>
        /// 文件类型定义
        /// 平面类型 纵断面类型 高程类型
        /// </summary>
        public enum FileType
        {
            DL,
            SQX,
            ICD
        }

    }
}

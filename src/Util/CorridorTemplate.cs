/*
 * Reads templates from an .itl library and reads or writes the value of a named parametric label
 * inside a template. GetTemplate loads the library and returns the first template found under a
 * name and category. The two label methods then walk that template's points and each point's
 * constraints in order, and act on the first constraint whose label matches.
 */
using System;
using System.Collections.Generic;
using LORDEVEL.SDK.CivilSystem.ITL;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// 走廊模板部件
    /// </summary>
    public class CorridorTemplate
    {

        /// <summary>
        /// 读取itl文件中第一个模板部件
        /// </summary>
        /// <param name="itlFullPath">itl文件全路径</param>
        /// <returns> template object</returns>
        public static ITLTemplate GetTemplate(string itlFullPath, string TemplateName, string category="")
        {
            // Stays null when the library does not load or no template matches.
            ITLTemplate result = null;
            ITLCivilObject itl = ITLCivilObject.Load(itlFullPath);
            if (itl != null)
            {
                List<ITLTemplate> lst = itl.FindTemplate(TemplateName, category);
                // A blank or whitespace-only category is treated as empty, so " " finds the same
                // templates as "".
                if (category.Trim() == string.Empty)
                {
                    lst = itl.FindTemplate(TemplateName, string.Empty);
                }
                if (lst.Count > 0)
                {
                    result= lst[0];
                }
            }
            return result;
        }

        /// <summary>
        /// 获取模板中label的值
        /// </summary>
        /// <param name="template">元模板</param>
        /// <param name="lable">label名字</param>
        /// <returns>结果</returns>
        public static double GetTemplateLableValue(ITLTemplate template,string lable)
        {
            // Zero is returned both for a null template and for a label that no constraint
            // carries, so a stored value of 0 cannot be told apart from a miss.
            if(template == null)
            {
                return 0;
            }
            foreach (ITLPoint pt in template.Points.Point)
            {
                foreach(ITLConstraint con in pt.Constraint)
                {
                    // Only the argument is trimmed, not the stored label, so " W" given here
                    // matches a stored "W" but never a stored " W".
                    if(con.parametricLabel==lable.Trim())
                    {
                        return con.value;
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// 设置Template 路面结构层 label的值
        /// </summary>
        /// <param name="template">元模板</param>
        /// <param name="lable">label名字</param>
        /// <param name="value">设置的值</param>
        public static void SetTemplateLableValue(ITLTemplate template, string lable, double value)
        {
            if (template == null)
            {
                return;
            }
            //pt 点循环
            foreach (ITLPoint pt in template.Points.Point)
            {
                foreach (ITLConstraint con in pt.Constraint)
                {
                    if (con.parametricLabel == lable.Trim())
                    {
                        // Only the first matching constraint changes. The change is made to the
                        // template object in memory, and nothing is written back to the .itl file
                        // here.
                        con.value = value;
                        return;
                    }
                }
            }
        }


    }
}

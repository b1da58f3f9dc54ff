/*
 * Reads and writes one INI file through the kernel32 private-profile functions, with the file path
 * fixed at construction. Single values go through the StringBuilder import. ReadSections and
 * ReadKeys use the byte-array import with null arguments to get whole lists of names, split those
 * lists at zero bytes and decode them with Encoding.Default. ReadKeys then fetches each key's
 * value with one further call per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace LORDEVEL.PublicFunc.Util
{
    /// <summary>
    /// 读写ini配置文件
    /// </summary>
    public class IniUtil
    {
        /// <summary>
        /// Path of the file that every call reads or writes; it is set once, in the constructor.
        /// </summary>
        string iniPath;

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string value, string filePath);


        /// <summary>
        /// Byte-buffer entry to the same kernel32 function, used where the result is a list of
        /// NUL-separated names.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern uint GetPrivateProfileStringA(string section, string key,string def,Byte[] retVal,int size,string filePath);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fullPath">绝对路径</param>
        public IniUtil(string fullPath)
        {
            iniPath = fullPath;
        }

        public List<string> ReadSections()
        {
            List<string> listSection = new List<string>();

            byte[] secs = new byte[1024 * 64];

            // A null section asks for all section names. The returned length leaves out the final
            // terminator, so the loop cuts each name at its NUL and stops before the list's
            // closing one.
            uint len = GetPrivateProfileStringA(null, null, null, secs, secs.Length, iniPath);
            int start = 0;

            for (int i = 0; i < len; i++)
            {
                if (secs[i] == 0)
                {
                    listSection.Add(Encoding.Default.GetString(secs, start, i - start));
                    start = i + 1;
                }
            }

            return listSection;
        }

        /// <summary>
        /// 读取ini文件指定的值
        /// </summary>
        /// <param name="section">节名</param>
        /// <param name="key">指定的键</param>
        /// <returns></returns>
        public string GetPrivateProfileString(string section, string key)
        {
            const int size = 255;
            StringBuilder retVal = new StringBuilder(size);
            // A missing key yields the empty default, and the 255-character buffer holds at most
            // 254 characters of value.
            var result =  GetPrivateProfileString(section, key, "", retVal, size, iniPath);
            if(result < 0)
            {
                return "";
            }
            return retVal.ToString();
        }

        /// <summary>
        /// 读取指定节名下的Keys
        /// </summary>
        /// <param name="SectionName"></param>
        /// <returns></returns>
        public Dictionary<string, string> ReadKeys(string SectionName)
        {
            //读取该节下面的所有Key
            List<String> listKey = new List<String>();
            Byte[] keyBuf = new Byte[1024 * 64];
            uint len = GetPrivateProfileStringA(SectionName, null, null,
                keyBuf, keyBuf.Length, iniPath);
            int start = 0;
            for (int i = 0; i < len; i++)
            {
                if (keyBuf[i] == 0)
                {
                    listKey.Add(Encoding.Default.GetString(keyBuf, start, i - start));
                    start = i + 1;
                }
            }
            Dictionary<string, string> dicKeys = new Dictionary<string, string>();

            //获取该节下所有键对应的值并存储在字典里
            foreach (string key in listKey)
            {
               var value = GetPrivateProfileString(SectionName, key);
                // A key listed twice is kept once, with the first value read, so Add never meets a
                // duplicate.
                if (!dicKeys.Keys.Contains(key))
                {
                    dicKeys.Add(key, value);
                }
            }

            return dicKeys;
        }

        /// <summary>
        /// 写值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public long WritePrivateProfileString(string section, string key, string value)
        {
            // A blank or whitespace-only section, key or value writes nothing and returns 0, so
            // this method cannot store an empty value. Null arguments throw at Trim.
            if (section.Trim().Length > 0 && key.Trim().Length > 0 && value.Trim().Length > 0)
            {
                return WritePrivateProfileString(section, key, value, iniPath);
            }
            else
            {
                return 0;
            }
        }
    }
}

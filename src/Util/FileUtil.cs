/*
 * Lists the files under a folder whose names end with one of the given suffixes, putting them
 * either into WinForms tree nodes or into a list of full paths. GetDirAndFiles mirrors the folder
 * structure as nested nodes, the GetFiles overloads walk every subfolder into one flat target, and
 * GetNoSubFloderFiles reads only the top folder. Each one tests names with the shared Filter
 * helper and returns quietly on a missing folder or any exception. Two helpers convert between
 * absolute and relative paths through Uri.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace LORDEVEL.PublicFunc.Util
{
    #region 文件系统
    public class FileUtil
    {
        /// <summary>
        /// At each level the matching files are added first, as nodes named without extension and
        /// with the extension in Tag. Then one node is added per subfolder, and its Nodes receive
        /// that folder's contents. Folder nodes get no Tag, and a subfolder with no matching files
        /// still gets a node.
        /// </summary>
        public static void GetDirAndFiles(string path, List<string> extName, TreeNodeCollection treeNodeCollection)
        {
            // Any exception, such as an unreadable folder, ends this level without notice; nodes
            // already added stay, and the caller is not told.
            try
            {
                if (!Directory.Exists(path))
                {
                    //文件不存在
                    return;
                }
                List<string> filters = extName;
                // A null suffix list becomes a single empty suffix, which every file name ends
                // with, so all files are listed. An empty list lists none.
                if (filters == null)
                {
                    filters = new List<string>();
                    filters.Add("");
                }
                string[] subFolders = Directory.GetDirectories(path);
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length != 0 || files.Length != 0)
                {
                    foreach (FileInfo f in files)
                    {
                        if (Filter(f.Name, filters))
                        {
                            TreeNode treeNode = treeNodeCollection.Add(Path.GetFileNameWithoutExtension(f.FullName));
                            treeNode.Tag = Path.GetExtension(f.FullName);
                        }

                    }
                }

                //获得子文件夹
                foreach (string subPath in subFolders)
                {
                    TreeNode treeNode = treeNodeCollection.Add(Path.GetFileName(subPath));
                    GetDirAndFiles(subPath, extName, treeNode.Nodes);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Every matching file in all subfolders goes into the one collection, with the file name
        /// as text and the full path in Tag; no folder nodes are made.
        /// </summary>
        public static void GetFiles(string path, List<string> extName, TreeNodeCollection treeNodeCollection)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    //文件不存在
                    return;
                }
                List<string> filters = extName;
                if (filters == null)
                {
                    filters = new List<string>();
                    filters.Add("");
                }
                string[] subFolders = Directory.GetDirectories(path);
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length != 0 || files.Length != 0)
                {
                    foreach (FileInfo f in files)
                    {
                        if (Filter(f.Name, filters))
                        {

                            TreeNode treeNode = treeNodeCollection.Add(Path.GetFileName(f.FullName));
                            treeNode.Tag = f.FullName;
                        }

                    }
                }

                //获得子文件夹
                foreach (string subPath in subFolders)
                {
                    GetFiles(subPath, extName, treeNodeCollection);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same recursive walk, collecting full paths. The list is only appended to, never cleared.
        /// </summary>
        public static void GetFiles(string path, List<string> extName, List<string> fileList)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    //文件不存在
                    return;
                }
                List<string> filters = extName;
                if (filters == null)
                {
                    filters = new List<string>();
                    filters.Add("");
                }
                string[] subFolders = Directory.GetDirectories(path);
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length != 0 || files.Length != 0)
                {
                    foreach (FileInfo f in files)
                    {
                        if (Filter(f.Name, filters))
                        {
                            fileList.Add(f.FullName);
                        }

                    }
                }

                //获得子文件夹
                foreach (string subPath in subFolders)
                {
                    GetFiles(subPath, extName, fileList);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only files directly in path are collected; subfolders are not visited. The tree overload
        /// below does the same with full paths in Tag.
        /// </summary>
        public static void GetNoSubFloderFiles(string path, List<string> extName, List<string> fileList)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    //文件不存在
                    return;
                }
                List<string> filters = extName;
                if (filters == null)
                {
                    filters = new List<string>();
                    filters.Add("");
                }
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length != 0 || files.Length != 0)
                {
                    foreach (FileInfo f in files)
                    {
                        if (Filter(f.Name, filters))
                        {
                            fileList.Add(f.FullName);
                        }

                    }
                }

            }
            catch (Exception)
            {

            }
        }
        public static void GetNoSubFloderFiles(string path, List<string> extName, TreeNodeCollection treeNodeCollection)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    //文件不存在
                    return;
                }
                List<string> filters = extName;
                if (filters == null)
                {
                    filters = new List<string>();
                    filters.Add("");
                }
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length != 0 || files.Length != 0)
                {
                    foreach (FileInfo f in files)
                    {
                        if (Filter(f.Name, filters))
                        {

                            TreeNode treeNode = treeNodeCollection.Add(Path.GetFileName(f.FullName));
                            treeNode.Tag = f.FullName;
                        }

                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Matches by plain suffix, ignoring case through ToLower: ".dgn" matches "Road.DGN", and
        /// so would "gn".
        /// </summary>
        private static bool Filter(string f, List<string> filters)
        {
            foreach (string ext in filters)
            {
                if (f.ToLower().EndsWith(ext.ToLower()))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// 根据相对路径得到绝对路径
        /// </summary>
        /// <param name="absolutePath">绝对路径</param>
        /// <param name="relativePath">相对路径</param>
        /// <returns></returns>
        public static string GetAbsolutePath(string absolutePath, string relativePath)
        {
            // Uri resolution drops the last segment of the base unless it ends with a separator.
            // So base C:\a\b\x.ini with ..\c.txt gives C:\a\c.txt, and base C:\a\b with c.txt also
            // gives C:\a\c.txt. LocalPath turns the result back into a Windows path.
            Uri abs = new Uri(absolutePath, UriKind.Absolute);
            Uri rel = new Uri(relativePath, UriKind.Relative);
            Uri absRel = new Uri(abs, rel);
            return absRel.LocalPath;
        }


        public static string GetRelativePath(string absolutePath1, string absolutePath2)
        {
            // The result is relative to the folder of absolutePath1 and is in URI form, with
            // forward slashes and escaped characters: from C:\a\b\x.ini to C:\a\c\y.dgn it gives
            // ../c/y.dgn.
            Uri abs = new Uri(absolutePath1, UriKind.Absolute);
            Uri absRel = new Uri(absolutePath2, UriKind.Absolute);
            return abs.MakeRelativeUri(absRel).OriginalString;
        }
    }
    #endregion
}

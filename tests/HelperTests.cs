using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LORDEVEL.PublicFunc.Util;
using Xunit;

namespace LORDEVEL.PublicFunc.Tests
{
    public class HelperTests
    {
        /// <summary>Makes root/a.dgn, root/b.txt, root/sub/c.DGN, root/sub/e.txt, root/sub/deep/d.dgn and an empty root/empty.</summary>
        static string MakeTree(TestHost host)
        {
            string root = host.PathOf("tree");
            foreach (string dir in new[] { "sub/deep", "empty" })
            {
                Directory.CreateDirectory(Path.Combine(root, dir));
            }
            foreach (string file in new[] { "a.dgn", "b.txt", "sub/c.DGN", "sub/e.txt", "sub/deep/d.dgn" })
            {
                File.WriteAllText(Path.Combine(root, file), "x");
            }
            return root;
        }

        /// <summary>Every node as "parent/child(tag)", sorted, since the file system lists in no fixed order.</summary>
        static List<string> Flatten(TreeNodeCollection nodes, string prefix = "")
        {
            var all = new List<string>();
            foreach (TreeNode node in nodes)
            {
                all.Add(prefix + node.Text + (node.Tag == null ? "" : "(" + node.Tag + ")"));
                all.AddRange(Flatten(node.Nodes, prefix + node.Text + "/"));
            }
            all.Sort(StringComparer.Ordinal);
            return all;
        }

        [Fact]
        public void FileUtil_lists_a_folder_tree_into_tree_nodes_and_lists_filtered_by_extension()
        {
            using (var host = new TestHost())
            {
                string root = MakeTree(host);
                Func<string, string> full = name => Path.Combine(root, name);

                // A tree of folders and files named without extension, the extension as Tag; files before folders.
                var tree = new TreeView().Nodes;
                FileUtil.GetDirAndFiles(root, new List<string> { ".dgn" }, tree);
                Assert.Equal(new[] { "a(.dgn)", "empty", "sub", "sub/c(.DGN)", "sub/deep", "sub/deep/d(.dgn)" }, Flatten(tree));
                Assert.Equal("a", tree[0].Text);

                // The whole tree flattened, named by file name with the full path as Tag; the filter ignores case and the dot.
                var flat = new TreeView().Nodes;
                FileUtil.GetFiles(root, new List<string> { "dgn" }, flat);
                Assert.Equal(new[] { "a.dgn(" + full("a.dgn") + ")", "c.DGN(" + full("sub/c.DGN") + ")", "d.dgn(" + full("sub/deep/d.dgn") + ")" }, Flatten(flat));

                // No filter list takes every file.
                var list = new List<string>();
                FileUtil.GetFiles(root, null, list);
                Assert.Equal(new[] { "a.dgn", "b.txt", "sub/c.DGN", "sub/deep/d.dgn", "sub/e.txt" }.Select(full), list.OrderBy(p => p, StringComparer.Ordinal));

                // The top folder only, into a list and into nodes.
                var top = new List<string>();
                FileUtil.GetNoSubFloderFiles(root, new List<string> { ".txt" }, top);
                Assert.Equal(new[] { full("b.txt") }, top);
                var topNodes = new TreeView().Nodes;
                FileUtil.GetNoSubFloderFiles(root, new List<string> { ".txt", ".DGN" }, topNodes);
                Assert.Equal(new[] { "a.dgn(" + full("a.dgn") + ")", "b.txt(" + full("b.txt") + ")" }, Flatten(topNodes));

                // A missing folder adds nothing and throws nothing.
                FileUtil.GetDirAndFiles(full("missing"), null, tree);
                FileUtil.GetFiles(full("missing"), null, list);
                Assert.Equal(6, Flatten(tree).Count);
                Assert.Equal(5, list.Count);
            }
        }

        [Fact]
        public void FileUtil_absolute_and_relative_paths_resolve_against_the_base_as_a_URI()
        {
            using (var host = new TestHost())
            {
                string root = host.Dir;
                Assert.Equal(Path.Combine(root, "sub", "c.DGN"), FileUtil.GetAbsolutePath(root + "/", "sub/c.DGN"));
                // Without a trailing separator the last segment of the base is replaced.
                Assert.Equal(Path.Combine(root, "c.DGN"), FileUtil.GetAbsolutePath(root + "/sub", "c.DGN"));
                // Windows-style relative paths climb up.
                Assert.Equal(Path.Combine(root, "a.dgn"), FileUtil.GetAbsolutePath(root + "/sub/deep/", "..\\..\\a.dgn"));

                Assert.Equal("deep/d.dgn", FileUtil.GetRelativePath(root + "/sub/", root + "/sub/deep/d.dgn"));
                // From a file, its folder is the base; spaces come back escaped.
                Assert.Equal("../a%20b/x.txt", FileUtil.GetRelativePath(root + "/sub/c.DGN", root + "/a b/x.txt"));
            }
        }

        [Fact]
        public void IniUtil_writes_and_reads_back_Chinese_sections_and_keys_of_a_HintCAD_prj()
        {
            using (var host = new TestHost())
            {
                // A Windows path, as callers write it.
                var ini = new IniUtil(host.Dir + "\\主线.prj");
                Assert.NotEqual(0, ini.WritePrivateProfileString("项目设置", "201项目名", "主线A"));
                Assert.NotEqual(0, ini.WritePrivateProfileString("项目设置", "202项目类型", "102"));
                Assert.NotEqual(0, ini.WritePrivateProfileString("断链", "1", "1200=1190"));
                Assert.NotEqual(0, ini.WritePrivateProfileString("项目设置", "201项目名", "主线B"));

                Assert.Equal("主线B", ini.GetPrivateProfileString("项目设置", "201项目名"));
                Assert.Equal("102", ini.GetPrivateProfileString("项目设置", "202项目类型"));
                Assert.Equal(new[] { "项目设置", "断链" }, ini.ReadSections());
                Assert.Equal(new Dictionary<string, string> { { "201项目名", "主线B" }, { "202项目类型", "102" } }, ini.ReadKeys("项目设置"));
                Assert.Equal(new Dictionary<string, string> { { "1", "1200=1190" } }, ini.ReadKeys("断链"));
                Assert.True(File.Exists(host.PathOf("主线.prj")));
            }
        }

        [Fact]
        public void IniUtil_reads_a_Windows_GBK_prj_keeps_the_first_of_repeated_keys_and_ignores_blank_writes()
        {
            using (var host = new TestHost())
            {
                // As a Windows program writes it: GBK with CRLF, a key repeated in 断链.
                string path = host.PathOf("a.prj");
                File.WriteAllBytes(path, Encoding.GetEncoding("GB18030").GetBytes("[项目设置]\r\n201项目名=匝道\r\n[断链]\r\n1=1200=1190\r\n1=1300=1290\r\n"));
                var ini = new IniUtil(host.Dir + "\\a.prj");
                Assert.Equal(new[] { "项目设置", "断链" }, ini.ReadSections());
                Assert.Equal(new Dictionary<string, string> { { "1", "1200=1190" } }, ini.ReadKeys("断链"));

                // Missing sections, keys and files read as empty.
                Assert.Equal("", ini.GetPrivateProfileString("项目设置", "202项目类型"));
                Assert.Empty(ini.ReadKeys("竖曲线"));
                Assert.Empty(new IniUtil(host.PathOf("none.prj")).ReadSections());

                // Blank arguments write nothing and return 0; null throws.
                byte[] before = File.ReadAllBytes(path);
                Assert.Equal(0, ini.WritePrivateProfileString("项目设置", "202项目类型", " "));
                Assert.Equal(0, ini.WritePrivateProfileString("", "202项目类型", "102"));
                Assert.Equal(before, File.ReadAllBytes(path));
                Assert.Throws<NullReferenceException>(() => ini.WritePrivateProfileString("项目设置", null, "102"));

                // Values longer than 254 characters come back cut to 254.
                ini.WritePrivateProfileString("项目设置", "203备注", new string('x', 300));
                Assert.Equal(new string('x', 254), ini.GetPrivateProfileString("项目设置", "203备注"));
                Assert.Equal("匝道", ini.GetPrivateProfileString("项目设置", "201项目名"));
            }
        }

        [Fact]
        public void MathUtility_compares_with_tolerance_and_recognises_number_and_text_forms()
        {
            // Equality is strictly inside |eps|; zero is up to and including eps (values exact in binary).
            Assert.True(MathUtility.DoubleEqual(1.0, 1.0005));
            Assert.False(MathUtility.DoubleEqual(1.0, 1.5, 0.5));
            Assert.True(MathUtility.DoubleUnEqual(1.0, 1.5, 0.5));
            Assert.True(MathUtility.DoubleEqual(1.0, 1.25, -0.5));
            Assert.True(MathUtility.DoubleIsZero(0.5, 0.5));
            Assert.True(MathUtility.DoubleIsZero(-0.0005));
            Assert.False(MathUtility.DoubleIsZero(0.25, -0.5));

            // Less and greater need a gap of eps; the -Equal forms accept either.
            Assert.True(MathUtility.DoubleLess(1, 2));
            Assert.False(MathUtility.DoubleLess(1.0, 1.0005));
            Assert.False(MathUtility.DoubleLess(2, 1));
            Assert.True(MathUtility.DoubleLessEqual(1.0005, 1.0));
            Assert.False(MathUtility.DoubleLessEqual(2, 1));
            Assert.True(MathUtility.DoubleGreater(2, 1));
            Assert.False(MathUtility.DoubleGreater(1.0005, 1.0));
            Assert.True(MathUtility.DoubleGreaterEqual(0.9995, 1.0));
            Assert.False(MathUtility.DoubleGreaterEqual(0, 1));

            // Borders included take values within eps outside; excluded, values within eps inside fail.
            Assert.True(MathUtility.DoubleIsBetween(1.0005, 0, 1));
            Assert.False(MathUtility.DoubleIsBetween(1.1, 0, 1));
            Assert.True(MathUtility.DoubleIsBetween(0.5, 0, 1, includeBorder: false));
            Assert.False(MathUtility.DoubleIsBetween(0.9995, 0, 1, includeBorder: false));
            Assert.False(MathUtility.DoubleIsBetween(0.0005, 0, 1, includeBorder: false));

            // Lists compare by position within eps.
            Assert.True(MathUtility.DoubleArrayEqual(new List<double> { 1, 2 }, new List<double> { 1.0005, 2 }));
            Assert.False(MathUtility.DoubleArrayEqual(new List<double> { 1, 2 }, new List<double> { 2, 1 }));
            Assert.False(MathUtility.DoubleArrayEqual(new List<double> { 1, 2 }, new List<double> { 1 }));

            Assert.Equal(new[] { true, false, false, false }, new[] { "123", "", "-1", "1.5" }.Select(MathUtility.IsNotNagtive));
            Assert.Equal(new[] { true, true, true, false, false, false, false }, new[] { "12", "-12", "-12.5", "+1", "1e3", ".5", "1." }.Select(MathUtility.IsNumber));
            Assert.Equal(new[] { true, false, false, false }, new[] { "Ab12", "ab c", "项目", "" }.Select(MathUtility.IsNumAndEnCh));
            Assert.Equal(new[] { true, true, true, false }, new[] { null, "", " \t\r\n", " a " }.Select(MathUtility.IsNullOrWhiteSpace));
        }
    }
}

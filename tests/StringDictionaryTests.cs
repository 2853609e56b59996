/*
 * Checks the language dictionaries and driver hyperlinks by reading the source and XAML under src
 * as plain text, since WPF cannot be loaded here. Regex scans collect every string key the code
 * reads and the dictionary file names it opens. Each dictionary must define all those keys and
 * place the download label exactly once in two messages. A second test checks three driver
 * hyperlinks for their target and label.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace ZalsaRia.Tests
{
    // WPF 無法在此載入，所以直接讀 src/ 的程式碼與 XAML 來檢查語系資源檔
    public class StringDictionaryTests
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        static readonly string Src = FindSrc();

        static string FindSrc()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until a parent holds src and the project file;
            // if none does, Parent becomes null at the root and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "GPUSwitcher.csproj")))
                dir = dir.Parent!;
            return Path.Combine(dir.FullName, "src");
        }

        /// <summary>
        /// Returns capture group 1 of every match in top-level src files fitting glob, e.g.
        /// resStr["str_ok"] yields str_ok.
        /// </summary>
        static IEnumerable<string> Matches(string pattern, string glob) =>
            Directory.GetFiles(Src, glob)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), pattern).Select(m => m.Groups[1].Value));

        [Fact]
        public void EveryLanguageFileHoldsTheKeysTheCodeReads()
        {
            var keys = Matches(@"(?:resStr|dict)\[""(\w+)""\]", "*.cs")
                .Concat(Matches(@"\{DynamicResource (\w+)\}", "*.xaml"))
                .ToHashSet();
            // Dictionary file names come from new Uri("StringGPUSwitcher….xaml") calls, and ten
            // distinct names must be found.
            var files = Matches(@"new Uri\(""(StringGPUSwitcher[^""]*\.xaml)""", "*.cs").ToHashSet();
            Assert.Equal(10, files.Count);
            // The loop below indexes str_download directly, so it must be a key the code reads.
            Assert.Contains("str_download", keys);

            foreach (var file in files)
            {
                var path = Path.Combine(Src, file);
                Assert.True(File.Exists(path), file + " is missing");
                // ToDictionary throws if two entries share an x:Key or one lacks it.
                var strings = XDocument.Load(path).Root!.Elements()
                    .ToDictionary(e => (string)e.Attribute(X + "Key")!, e => e.Value);
                foreach (var key in keys)
                    Assert.True(strings.ContainsKey(key), file + " lacks " + key);

                // DriverTips.loadedTips 以 str_download 切開訊息並在該處放入下載連結
                var link = strings["str_download"];
                // Escaping makes the label's punctuation literal; zero or two occurrences fail.
                foreach (var msg in new[] { "str_readymsg", "str_drvrequiremsg" })
                    Assert.True(Regex.Matches(strings[msg], Regex.Escape(link)).Count == 1,
                        file + ": " + msg + " must hold str_download once");
            }
        }

        [Fact]
        public void DriverLinksNavigateToTheDownloadPage()
        {
            // Single throws unless exactly one matching element exists in each file.
            var links = new[] { "MainWindow.xaml", "DriverTips.xaml" }
                .Select(f => XDocument.Load(Path.Combine(Src, f)).Descendants(Wpf + "Hyperlink")
                    .Single(h => (string?)h.Attribute(X + "Name") == "driverlink"))
                .Append(XDocument.Load(Path.Combine(Src, "About.xaml")).Descendants(Wpf + "Label")
                    .Single(l => (string?)l.Attribute(X + "Name") == "driver")
                    .Descendants(Wpf + "Hyperlink").Single())
                .ToList();

            foreach (var link in links)
            {
                Assert.Equal("https://www.ixtelin.com/drivers", (string?)link.Attribute("NavigateUri"));
                // A missing Run yields null and fails this check.
                Assert.Equal("{DynamicResource str_download}",
                    (string?)link.Element(Wpf + "Run")?.Attribute("Text"));
            }
        }
    }
}

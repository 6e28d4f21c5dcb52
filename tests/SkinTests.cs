using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using iMobility.Resources;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// What iMobility.exe loads by name is in the build: the default skin carries its
    /// SkinResources attribute and every key the client's code looks up, iMobilityResources.dll
    /// every image its pack URIs name, and iMobility.exe the About window's documents. WPF does
    /// not run here, so the compiled resources are read as they are stored.
    /// </summary>
    public class SkinTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Source = string.Join("\n", Directory.GetFiles(Path.Combine(Bin, "..", "087_iMobility", "src"), "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));

        static IEnumerable<string> Named(string pattern)
        {
            return Regex.Matches(Source, pattern).Cast<Match>().SelectMany(m => m.Groups.Cast<Group>().Skip(1)).Where(g => g.Success).Select(g => g.Value).Distinct();
        }

        /// <summary>The WPF resources (g.resources) of an assembly, by lower-case name.</summary>
        static Dictionary<string, byte[]> CompiledResources(Assembly assembly)
        {
            var entries = new Dictionary<string, byte[]>();
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                foreach (System.Collections.DictionaryEntry entry in reader)
                {
                    string type;
                    byte[] data;
                    reader.GetResourceData((string)entry.Key, out type, out data);
                    entries[(string)entry.Key] = data;
                }
            }
            return entries;
        }

        /// <summary>A BAML string record holds the text behind its length.</summary>
        static bool HasString(byte[] baml, string text)
        {
            byte[] record = new[] { (byte)text.Length }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
            return Enumerable.Range(0, baml.Length - record.Length + 1)
                .Any(i => new ArraySegment<byte>(baml, i, record.Length).SequenceEqual(record));
        }

        [Fact]
        public void TheDefaultSkinIsMarkedAndDefinesEveryKeyTheClientLooksUp()
        {
            string skinName = Named("DefaultSkinFileName = \"([^\"]+)\"").Single();
            Assembly skin = Assembly.LoadFile(Path.Combine(Bin, "Skins", skinName));
            Assert.Contains(skin.GetCustomAttributesData(), a => a.AttributeType == typeof(SkinResourcesAttribute));

            byte[] baml = CompiledResources(skin).Values.Single();
            var keys = Named(@"FindResource\(""(\w+)""\)|Current\.Resources\[""(\w+)""\]|ChangeStyleBasedOn\(""(\w+)"", ""(\w+)""\)|(?:SetBrandedBrush|SetResourceBrushOpacity|ReplaceExpanderImageStyle)\(""(\w+)""").ToList();
            Assert.Contains("sydeTixAvailableNetworkControlStyle", keys);
            Assert.Empty(keys.Where(k => !HasString(baml, k)));
        }

        [Fact]
        public void EveryImageAndDocumentTheClientLoadsByUriIsBuilt()
        {
            var images = CompiledResources(Assembly.LoadFile(Path.Combine(Bin, "iMobilityResources.dll")));
            var named = Named(@"iMobilityResources;Component/Images/(\w+\.\w+)").ToList();
            Assert.Contains("DefaultSystemTrayIcon16x16.png", named);
            Assert.Empty(named.Where(n => !images.ContainsKey("images/" + n.ToLowerInvariant())));

            // AboutViewModel's dictionary, a path in iMobility.exe itself.
            string about = Named(@"new Uri\(""/(Resources/[\w/]+)\.xaml""").Single();
            byte[] baml = CompiledResources(typeof(SkinResourcesAttribute).Assembly)[about.ToLowerInvariant() + ".baml"];
            var documents = Named(@"GetFlowDocument\(""(\w+)""\)").ToList();
            Assert.Equal(3, documents.Count);
            Assert.Empty(documents.Where(d => !HasString(baml, d)));
        }
    }
}

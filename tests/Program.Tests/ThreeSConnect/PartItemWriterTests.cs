/*
 * Exercises the 3SConnect path from an order file to part-status files, with ReadPartItems turning
 * order files into PartItems and WritePartItemInfos writing one XML file per named part under the
 * in-queue's new\ folder. Each test gets its own temp directory holding the in-queue, a
 * settings.ini that points partstatmanagerpath at it, and a trace listener whose text is searched
 * for error messages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using ThreeSConnect.DataHandling;
using Xunit;

namespace Program.Tests.ThreeSConnect
{
    /// <summary>3SConnect: an order file read into parts, and the parts written into the part-status in-queue that settings.ini names.</summary>
    public class PartItemWriterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random directory,
        /// removed in Dispose.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Written beside the test assembly before LoadAppSettings runs, and deleted in Dispose.
        /// </summary>
        private readonly string mSettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini");
        private readonly string mInqueue;
        /// <summary>
        /// Collects what is written to Trace during the test, so messages can be checked with
        /// Contains.
        /// </summary>
        private readonly StringWriter mTrace = new StringWriter();
        private readonly TextWriterTraceListener mListener;

        /// <summary>
        /// The settings file must exist before LoadAppSettings is called, so that
        /// partstatmanagerpath holds this in-queue.
        /// </summary>
        public PartItemWriterTests()
        {
            mInqueue = Path.Combine(mDir, "partstatus");
            Directory.CreateDirectory(mInqueue);
            File.WriteAllLines(mSettings, new[] { "# 3SConnect", "", "partstatmanagerpath=" + mInqueue });
            new Sylenix.Dental.hyperDENTApp("3SConnect").LoadAppSettings();
            mListener = new TextWriterTraceListener(mTrace);
            Trace.Listeners.Add(mListener);
        }

        public void Dispose()
        {
            // Removing the listener first keeps other tests' trace output out of this writer.
            Trace.Listeners.Remove(mListener);
            Directory.Delete(mDir, true);
            File.Delete(mSettings);
        }

        private string WriteOrder(string name, string text)
        {
            string path = Path.Combine(mDir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// The first model element has a material code and display name, a tooth, its own customer
        /// and two CAM files, the second being the mesh. The second element has no CAM files, and
        /// the test expects only the first to become a part.
        /// </summary>
        private string Order(string meshPath)
        {
            return "<?xml version=\"1.0\"?>\n<ThreeShapeOrder>\n" +
                "  <OrderInfo><OrderNo>4711</OrderNo><Customer>Lab A</Customer><Material>ignored</Material><StatusCode>3</StatusCode></OrderInfo>\n" +
                "  <ModelElements>\n" +
                "    <ModelElement>\n" +
                "      <ModelElementIndex>1</ModelElementIndex>\n" +
                "      <Material displayName=\"Zirconia HT\">ZR_HT</Material>\n" +
                "      <ToothNumber>11</ToothNumber>\n" +
                "      <Customer>Lab B</Customer>\n" +
                "      <CAMFiles><CAMFile><Path>scan.xml</Path></CAMFile><CAMFile><Path>" + meshPath + "</Path></CAMFile></CAMFiles>\n" +
                "    </ModelElement>\n" +
                "    <ModelElement><CAMFiles/></ModelElement>\n" +
                "  </ModelElements>\n</ThreeShapeOrder>\n";
        }

        [Fact]
        public void ReadPartItems_ReadsEachModelElementWithAMeshIntoAPart()
        {
            string mesh = Path.Combine(mDir, "meshes", "crown_11.stl");
            // The null entry in the list yields no part.
            List<PartItem> parts = PartItemWriter.ReadPartItems(new List<string> { WriteOrder("order.3ox", Order(mesh)), null });

            PartItem part = Assert.Single(parts);
            Assert.Equal(mesh, part.MeshFilePath);
            // The in-queue is mDir/partstatus and files land in its new folder, so two steps up
            // reach mDir, then meshes/crown_11.stl.
            Assert.Equal(Path.Combine("..", "..", "meshes", "crown_11.stl"), part.MeshFilePathRelToInqueue);
            Assert.Equal("crown_11", part.PartName);
            Assert.Equal("Zirconia HT", part.Material);
            // The element's Customer Lab B is taken rather than OrderInfo's Lab A, OrderNo comes
            // from OrderInfo, and material keeps the code ZR_HT.
            Assert.Equal(new[] { "partheight=0", "partname=crown_11", "projectname=", "material=ZR_HT", "materialname=Zirconia HT",
                                 "ToothNumber=11", "Customer=Lab B", "OrderNo=4711" },
                         part.Attributes.Select(a => a.Item1 + "=" + a.Item2));

            // as App.Main goes on: one part-status file per part under new\
            Assert.True(PartItemWriter.WritePartItemInfos(parts));
            // The file is named after the part name, with no extension.
            Assert.Equal(new[] { Path.Combine(mInqueue, @"new\", "crown_11") }, Directory.GetFiles(Path.Combine(mInqueue, @"new\")));
        }

        [Fact]
        public void ReadPartItemInfo_ReportsAMissingOrInvalidFile()
        {
            string missing = Path.Combine(mDir, "missing.3ox");
            Assert.Null(PartItemWriter.ReadPartItemInfo(missing));
            Assert.Contains("File " + missing + " not found!", mTrace.ToString());

            string invalid = WriteOrder("invalid.3ox", "<ThreeShapeOrder><ModelElements>");
            Assert.Null(PartItemWriter.ReadPartItemInfo(invalid));
            Assert.Contains("File " + invalid + " is not a valid XML-file!", mTrace.ToString());

            // Files that read as null add no parts.
            Assert.Empty(PartItemWriter.ReadPartItems(new List<string> { missing, invalid }));
        }

        [Fact]
        public void WritePartItemInfos_WritesAPartStatusFilePerNamedPart()
        {
            PartItem part = new PartItem { MeshFilePathRelToInqueue = @"..\meshes\crown_11.stl" };
            part.AddAttribute("partname", "crown_11");
            part.AddAttribute("material", "ZR_HT");
            // As asserted below, an attribute with an empty name is left out, and a null value is
            // written as empty.
            part.AddAttribute("", "skipped");
            part.AddAttribute("ToothNumber", null);
            // The part without a partname gets no file, and neither it nor the null entry makes
            // the call return false.
            PartItem unnamed = new PartItem { MeshFilePathRelToInqueue = "unnamed.stl" };

            Assert.True(PartItemWriter.WritePartItemInfos(new List<PartItem> { part, null, unnamed }));

            string newDir = Path.Combine(mInqueue, @"new\");
            Assert.Equal(new[] { Path.Combine(newDir, "crown_11") }, Directory.GetFiles(newDir));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(Path.Combine(newDir, "crown_11")));
            Assert.Equal("UTF-8", ((XmlDeclaration)doc.FirstChild).Encoding);
            XmlNode file = doc.SelectSingleNode("/partStatusItem/file");
            // The file element's text is the relative mesh path, and its attributes are the part's
            // attributes in order.
            Assert.Equal(@"..\meshes\crown_11.stl", file.InnerText);
            Assert.Equal(new[] { "partname=crown_11", "material=ZR_HT", "ToothNumber=" },
                         file.Attributes.Cast<XmlAttribute>().Select(a => a.Name + "=" + a.Value));
        }

        [Fact]
        public void LoadAppSettings_ACorruptSettingsFileEndsTheStart()
        {
            // A line without an equals sign makes loading throw FormatException, after which the
            // config directory check returns false.
            File.WriteAllLines(mSettings, new[] { "partstatmanagerpath" });
            Assert.Throws<FormatException>(() => new Sylenix.Dental.hyperDENTApp("3SConnect").LoadAppSettings());
            Assert.False(global::ThreeSConnect.AppLogic.AppChecks.CheckConfigDirs());
        }

        [Fact]
        public void WritePartItemInfos_RefusesAMissingOrUnwritableInqueue()
        {
            PartItem part = new PartItem();
            part.AddAttribute("partname", "crown_11");
            List<PartItem> parts = new List<PartItem> { part };

            // An empty part list returns false.
            Assert.False(PartItemWriter.WritePartItemInfos(new List<PartItem>()));

            string missing = Path.Combine(mDir, "missing");
            // AppGlobals is one shared instance, so this replaces the in-queue path loaded from
            // settings.ini.
            Sylenix.Dental.AppGlobals.Instance().SetValue("partstatmanagerpath", missing);
            Assert.False(PartItemWriter.WritePartItemInfos(parts));
            Assert.Contains("Directory " + missing + " not found!", mTrace.ToString());

            // not even root may write into /proc
            Sylenix.Dental.AppGlobals.Instance().SetValue("partstatmanagerpath", "/proc");
            Assert.False(PartItemWriter.WritePartItemInfos(parts));
            Assert.Contains("Directory /proc not writeable!", mTrace.ToString());
        }
    }
}

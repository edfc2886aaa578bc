/*
 * Round-trips note templates through the serializer and deserializer in a temp directory that the
 * constructor creates and Dispose removes along with its contents. NewTemplate builds a small
 * template with one category, one standard note and one text segment. The segment holds non-ASCII
 * letters and XML-special characters, so the read-back shows whether encoding and escaping
 * survive. The tests cover encrypted and plain saving, the backups that repeated saves leave
 * behind, a plain XML file not written by the serializer, and a missing file.
 */
using System;
using System.IO;
using DrawingNotesXML;
using Xunit;

namespace Libraries.Tests
{
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory and the
        /// fixed file names inside it cannot clash.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "Libraries.Tests." + Guid.NewGuid().ToString("N"));

        public TemplateTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        static Template NewTemplate(string id)
        {
            return new Template
            {
                TemplateID = id,
                TemlateXID = Template.PRO_XID,
                NoteSettings = new NoteSettings { HeaderText = "NOTES:" },
                Category = new[] { new Category { CategoryID = "c1", CategoryName = "General" } },
                Note = new[]
                {
                    new Note
                    {
                        // The segment text mixes umlauts with angle brackets, so the read-back
                        // checks both text encoding and XML escaping.
                        NoteID = "n1", NoteType = NoteTypes_e.Standard.ToString(), CategoryIDs = new[] { "c1" },
                        TextSegment = new[] { new TextSegment { SegmentID = "s1", SegmentValue = "BREAK ALL EDGES ÄÖ <0.5>" } }
                    }
                }
            };
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SavedTemplateReadsBack(bool encrypt)
        {
            string path = Path.Combine(_dir, "Template.vnt");
            NoteSerializer.SerializeXMLTemplate(NewTemplate("a1b2c3d4"), path, encrypt);

            // This holds in both cases: even the unencrypted save contains no plain "<Template"
            // text.
            Assert.DoesNotContain("<Template", File.ReadAllText(path));
            Template read = NoteDeserializer.ReadXMLTemplate(path);
            Assert.Equal("a1b2c3d4", read.TemplateID);
            Assert.Equal(Template.PRO_XID, read.TemlateXID);
            Assert.Equal("BREAK ALL EDGES ÄÖ <0.5>", read.Note[0].TextSegment[0].SegmentValue);
            Assert.Equal(new[] { "c1" }, read.Note[0].CategoryIDs);
            Assert.Equal("General", read.Category[0].CategoryName);
            // Without decryption only the unencrypted form can be read.
            Assert.Equal(encrypt ? null : "a1b2c3d4", NoteDeserializer.ReadXMLTemplate(path, true)?.TemplateID);
        }

        [Fact]
        public void SavingRotatesBackups()
        {
            string path = Path.Combine(_dir, "Template.vnt");
            // Eight saves to one path leave the newest in Template.vnt and move each older version
            // one step down the backup chain.
            for (int i = 1; i <= 8; i++)
                NoteSerializer.SerializeXMLTemplate(NewTemplate("id" + i), path);

            Assert.Equal("id8", NoteDeserializer.ReadXMLTemplate(path).TemplateID);
            Assert.Equal("id7", NoteDeserializer.ReadXMLTemplate(Path.Combine(_dir, "Template.vntbak")).TemplateID);
            // The numbered backups run from newest to oldest: Template_1 holds id6 and Template_6
            // holds id1.
            for (int j = 1; j <= 6; j++)
                Assert.Equal("id" + (7 - j), NoteDeserializer.ReadXMLTemplate(Path.Combine(_dir, "Template_" + j + ".vntbak")).TemplateID);
            // Seven older versions exactly fill Template.vntbak and Template_1 to Template_6, so
            // nothing lands in Template_7.
            Assert.False(File.Exists(Path.Combine(_dir, "Template_7.vntbak")));
        }

        [Fact]
        public void PlainXmlTemplateIsReadAndMissingFileGivesNull()
        {
            string path = Path.Combine(_dir, "Plain.vnt");
            // A plain XML file written by hand, not by the serializer, must be read too, including
            // attributes such as LockLicense.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><Template TemplateID=\"9a9a9a9a\" LockLicense=\"L1\"><Note NoteID=\"n1\" NoteType=\"Custom\" /></Template>");

            Template read = NoteDeserializer.ReadXMLTemplate(path);
            Assert.Equal("9a9a9a9a", read.TemplateID);
            Assert.Equal("L1", read.LockLicense);
            // A missing file gives null rather than an exception.
            Assert.Null(NoteDeserializer.ReadXMLTemplate(Path.Combine(_dir, "Missing.vnt")));
        }
    }
}

using System;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace DrawingNotes.Tests
{
    /// <summary>
    /// Rules the editor's note rows and table updates rest on that load without WPF: how typed
    /// text is upper-cased, how stored segments become note text, how a drawing template entry
    /// becomes the table parameters of a sheet, which general-profile datums the sheet warnings
    /// report, and when the drawing handler lets the QR image be deleted. The editor view model,
    /// its note rows, the flag page and the document event handlers hold WPF types or the add-in
    /// object, which Mono cannot load.
    /// </summary>
    public class AddinShellTests
    {
        /// <summary>
        /// A drawing whose active sheet was made from the named sheet template.
        /// </summary>
        private class TemplateDrawing : TestSheetedDrawing, Sheet
        {
            private readonly string _sheetTemplate;

            public TemplateDrawing(string sheetTemplate) : base("/tmp/part.slddrw", false, "Sheet1")
            {
                _sheetTemplate = sheetTemplate;
            }

            public override dynamic GetCurrentSheet() => this;
            public string GetTemplateName() => _sheetTemplate;
            public string GetName() => "Sheet1";
            public void ReloadTemplate(bool keepModifications) => throw new NotSupportedException();
        }

        /// <summary>
        /// A drawing whose selection holds one feature of the given name.
        /// </summary>
        private class SelectedFeatureDrawing : TestDrawing, IModelDoc2, SelectionMgr, Feature
        {
            public SelectedFeatureDrawing(string featureName) : base("/tmp/part.slddrw", false)
            {
                Name = featureName;
            }

            SelectionMgr IModelDoc2.SelectionManager => this;
            public int GetSelectedObjectCount() => 1;
            public dynamic GetSelectedObject6(int index, int mark) => this;
            public string Name { get; set; }
            public bool Select(bool append) => throw new NotSupportedException();
        }

        // The drawing handler's delete check: the QR image is protected only where the drawing
        // template enables QR codes (refusing shows a toast, which needs WPF)

        [Fact]
        public void QrImage_MayBeDeleted_WhenTheDrawingTemplateHasNoQrCodes()
        {
            Assert.False(QrCode.NotifyIfDeleteIxvadorQR(new SelectedFeatureDrawing(QrCode.QR_IMAGENAME), false, false));
        }

        // The editor's sheet warnings: datums of the general profile tolerance that no sheet shows

        [Fact]
        public void MissingGeneralProfileDatums_AreThoseNoSheetShows_IgnoringCaseAndBlanks()
        {
            AllDwgNotes notes = new AllDwgNotes
            {
                SheetNotes = new SheetNotes[0],
                GeneralProfileDatums = new[] { "A", "b", "C", "" },
                SheetDatums = new[] { new SheetDatums { SheetIndex = 1, Datums = new[] { "A" } }, new SheetDatums { SheetIndex = 2, Datums = new[] { "B" } } }
            };

            Assert.Equal(new[] { "C" }, GTol.DwgIsMissingGeneralProfileDatums(null, notes));
        }

        // Template settings of the sheet's table

        [Theory]
        // Matched by file name alone, whatever the case and folder; millimetres become metres.
        [InlineData("/other/folder/A-SIZE.DRWDOT", true, true, 0.25, "CAT-1")]
        // A matched entry without a default category leaves the category unset.
        [InlineData("/other/folder/a-size.drwdot", false, true, 0.25, null)]
        // No entry for the sheet's template: nothing is defined and the defaults stand.
        [InlineData("/other/folder/b-size.drwdot", true, false, 0.0, null)]
        public void SheetTableParameters_ComeFromTheDrawingTemplateEntry(string sheetTemplate, bool useDefaultCategory, bool defined, double xCoord, string categoryId)
        {
            NoteSettings settings = new NoteSettings
            {
                DwgTemplateInfo = new[]
                {
                    new DwgTemplateInfo
                    {
                        TemplatePath = "/srv/admin/a-size.drwdot", xCoord = 250, yCoord = 20, xColumnOffset = 5, yColumnOffset = -3,
                        maxWidth = 120, RowSpacing = 4, UseDefaultCategory = useDefaultCategory, DefaultCategoryID = "CAT-1"
                    }
                }
            };

            SheetFormatTableParameters parms = HelperMethods.GetSheetFormatTableParametersFromTemplate(new TemplateDrawing(sheetTemplate), settings);

            Assert.Equal(defined, parms.sheetFormatDefined);
            Assert.Equal(xCoord, parms.tableXcoord, 6);
            Assert.Equal(categoryId, parms.defaultCategoryId);
            if (defined)
            {
                Assert.Equal(new[] { 0.02, 0.005, -0.003, 0.12, 0.004 },
                    new[] { parms.tableYcoord, parms.columnXoffset, parms.columnYoffset, parms.tableMaxWidth, parms.tableRowSpacing });
            }
            else
            {
                Assert.Equal(new[] { 0.10, 0.005 }, new[] { parms.tableMaxWidth, parms.tableRowSpacing });
            }
        }

        // Upper-case casing of a note row: only the text just typed is upper-cased

        [Theory]
        [InlineData(null, "weld all", "WELD ALL")]
        [InlineData("$PRP:\"Material\" ", "$PRP:\"Material\" per spec", "$PRP:\"Material\" PER SPEC")]
        [InlineData("PAINT Red", "PAINT ed", "PAINT ed")]
        [InlineData("ADD X HERE", "ADD yyy HERE", "ADD YYY HERE")]
        public void TypedText_IsUpperCased_WithoutTouchingTheTextAlreadyThere(string oldValue, string newValue, string expected)
        {
            Assert.Equal(expected, HelperMethods.ReturnUpperCaseDeltaText(oldValue, newValue));
        }

        // Stored segments become the note text (flag list, link pruning on apply)

        [Fact]
        public void NoteText_JoinsTheStoredSegmentsWithSpaces_SkippingEmptySlots()
        {
            DwgNote note = new DwgNote
            {
                TextSegment = new[]
                {
                    new TextSegment { SegmentValue = "BREAK EDGES" },
                    new TextSegment { SegmentValue = "0.5" },
                    null,
                    new TextSegment { SegmentValue = "MAX" }
                }
            };

            Assert.Equal("BREAK EDGES 0.5 MAX", HelperMethods.BuildNoteTextFromSegments(note));
        }
    }
}

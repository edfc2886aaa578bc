using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using DrawingNotes.Notes;
using DrawingNotesXML;
using VersaNoteLicense;
using Xunit;

namespace DrawingNotes.Tests
{
    /// <summary>
    /// Rules of the add-in's dialogs that load without WPF or the CAD host: the transfer choice,
    /// the link codes the link dialogs produce, the About licence text.
    /// </summary>
    public class ViewModelRulesTests
    {
        /// <summary>
        /// Notes are numbered from 1 with IDs from the sheet index: Sheet(2, 2) gives "2-1" as "1."
        /// and "2-2" as "2.". A count of 0 gives an empty note array.
        /// </summary>
        private static SheetNotes Sheet(int sheetIndex, int noteCount, bool continueSequence = false)
        {
            return new SheetNotes
            {
                NoteHeader = new DwgNoteHeader { SheetIndex = sheetIndex, ContinueSequence = continueSequence, AnnotationViewName = "" },
                DwgNote = Enumerable.Range(1, noteCount).Select(i => new DwgNote { NoteID = sheetIndex + "-" + i, NoteNum = i + "." }).ToArray()
            };
        }

        private static ObservableCollection<XferDwgSheetModel> TwoSheets()
        {
            // Sheets come out of order and the third has no notes. The result must list sheet 1
            // then sheet 2 and leave the empty sheet out.
            AllDwgNotes dwgNotes = new AllDwgNotes { SheetNotes = new[] { Sheet(2, 1, true), Sheet(1, 2), Sheet(3, 0) } };
            return TransferViewModel.BuildDwgSheets(dwgNotes, new[] { "Sheet1", "Sheet2", "Sheet3" }, new[] { "Top", "Front" });
        }

        [Fact]
        public void TransferListsEachSheetWithNotesAndOffersEveryModelView()
        {
            ObservableCollection<XferDwgSheetModel> sheets = TwoSheets();

            Assert.Equal(new[] { "Sheet1", "Sheet2" }, sheets.Select(x => x.SheetName));
            Assert.Equal(new[] { 1, 2 }, sheets.Select(x => x.SheetNum));
            Assert.Equal(new[] { false, true }, sheets.Select(x => x.ContinueSequence));
            Assert.All(sheets, x => Assert.Equal(new[] { "Top", "Front" }, x.AnnotationViews.Select(v => v.AnnViewName)));
            Assert.All(sheets, x => Assert.Null(x.SelectedAnnView));
        }

        [Fact]
        public void TransferWaitsForAViewOnEverySheet()
        {
            ObservableCollection<XferDwgSheetModel> sheets = TwoSheets();
            // An empty list counts as not ready, not as vacuously complete.
            Assert.False(TransferViewModel.AllSheetsHaveView(new ObservableCollection<XferDwgSheetModel>()));

            sheets[0].SelectedAnnView = sheets[0].AnnotationViews[0];
            Assert.False(TransferViewModel.AllSheetsHaveView(sheets));

            sheets[1].SelectedAnnView = sheets[1].AnnotationViews[1];
            Assert.True(TransferViewModel.AllSheetsHaveView(sheets));
        }

        [Theory]
        [InlineData(true, "Top")]
        [InlineData(false, "")]
        public void TransferredSheetIsStoredUnderItsAnnotationView(bool continueSequence, string continueFromAnnView)
        {
            SheetNotes dwgSheet = Sheet(2, 3, continueSequence);

            // The transferred header takes sheet index 0. ContinueFromAnnView is "Top" only when
            // the drawing sheet continued its sequence, and it is empty otherwise.
            SheetNotes modelSheet = TransferViewModel.GetTransferSheetNotes(dwgSheet, "Front", 1, "Top");

            Assert.Equal(0, modelSheet.NoteHeader.SheetIndex);
            Assert.Equal("Front", modelSheet.NoteHeader.AnnotationViewName);
            Assert.Equal(1, modelSheet.NoteHeader.AnnotationViewIndex);
            Assert.Equal(continueFromAnnView, modelSheet.NoteHeader.ContinueFromAnnView);
            Assert.Equal(dwgSheet.DwgNote, modelSheet.DwgNote);
        }

        [Fact]
        public void LinkDialogsWriteTheLinkCodesOfTheNoteText()
        {
            DataTable bomItems = new DataTable();
            foreach (string column in new[] { "TableID", "ComponentPath", "ItemNum", "Partnum", "QTY" })
            {
                bomItems.Columns.Add(column);
            }
            DataRow row = bomItems.Rows.Add("7", @"C:\parts\bolt.sldprt", "3", "B-100", "4");

            LinkItem bomLink = BomItemLinkViewModel.CreateBomLinkItem(row, 7, "QTY", "PART NUMBER", 2);
            string partsFolder = Path.Combine(Path.GetTempPath(), "parts");
            // Only the component's file name goes into the code, so the folder can be any path.
            LinkItem childLink = AssyChildPropViewModel.CreateChildPropLinkItem(Path.Combine(partsFolder, "frame.sldasm"), Path.Combine(partsFolder, "bolt.sldprt"), "Material", "STEEL");

            // The BOM code names the row's item number and the column; the child code names the
            // component's file and the property.
            Assert.Equal(new[] { "<BOM_ITEM_3:QTY>", "4", @"C:\parts\bolt.sldprt" }, new[] { bomLink.DisplayText, bomLink.DwgNoteText, bomLink.ComponentPath });
            Assert.Equal(new[] { "<COMP:bolt.sldprt/PROP:Material>", "STEEL" }, new[] { childLink.DisplayText, childLink.DwgNoteText });
        }

        [Theory]
        [InlineData(true, true, "Enterprise license, 30 days remaining")]
        [InlineData(false, true, "Trial license, 12 days remaining")]
        [InlineData(false, false, "No active license")]
        public void AboutShowsThePurchasedLicenseBeforeTheTrial(bool activePurch, bool activeTrial, string expected)
        {
            VersaNoteLicenseInfo licenseInfo = new VersaNoteLicenseInfo
            {
                ActivePurch = activePurch,
                PurchDaysRemaining = 30,
                ActiveTrial = activeTrial,
                TrialDaysRemaining = 12,
                PurchasedLicenseInfo = new PurchasedLicenseInfo { PurchasedLicenseTier = PurchasedLicenseTier.Enterprise }
            };

            // An active purchase wins even when a trial is also active.
            Assert.Equal(expected, AboutViewModel.GetLicenseStatus(licenseInfo));
        }
    }
}

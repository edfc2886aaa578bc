using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Notification.Wpf;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using VersaNoteLicense;

namespace DrawingNotes
{
    /// <summary>
    /// Moves the notes of the active drawing into annotation views of its primary referenced
    /// model: one chosen view per drawing sheet that has notes.
    /// </summary>
    public class TransferViewModel : ViewModelBase
    {
        public event EventHandler OnRequestClose;
        /// <summary>
        /// Stays true unless the transfer ran, so closing the window any other way counts as a
        /// cancel.
        /// </summary>
        public bool UserCancelled { get; private set; } = true;
        /// <summary>
        /// The last annotation view that received flag notes, or "" when none did.
        /// </summary>
        public string AnnViewWithFlagNotes { get; private set; } = "";
        public ObservableCollection<XferDwgSheetModel> DwgSheets { get; set; }
        public ICommand TransferNotes { get; }
        public ICommand CancelButton { get; }

        private ISldWorks _iSwApp;
        private ILogger _logger;
        private Dictionary<string, string> _xmlNotes;
        private VersaNoteLicenseInfo _licenseInfo;
        private DocumentEventHandler _docHandler;
        private bool _disableToast;
        private ModelDoc2 _swDwg;
        private ModelDoc2 _swModel;

        public TransferViewModel(ISldWorks iSwApp, ILogger logger, ref Dictionary<string, string> xmlNotes, VersaNoteLicenseInfo licenseInfo, DocumentEventHandler docHandler, bool disableToast)
        {
            _iSwApp = iSwApp;
            _logger = logger;
            _xmlNotes = xmlNotes;
            _licenseInfo = licenseInfo;
            _docHandler = docHandler;
            _disableToast = disableToast;
            TransferNotes = new ViewModelCommand(ExecuteTransferNotes, x => AllSheetsHaveView(DwgSheets));
            CancelButton = new ViewModelCommand(ExecuteCancelButton);

            _swDwg = iSwApp.ActiveDoc;
            _swModel = General.GetPrimaryRefModel(iSwApp, logger);
            AllDwgNotes dwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDwg, ref _xmlNotes, logger, true, null);
            string[] sheetNames = ((DrawingDoc)_swDwg).GetSheetNames();
            DwgSheets = BuildDwgSheets(dwgNotes, sheetNames, General.GetAnnotationViewList(_swModel));
        }

        /// <summary>
        /// One entry per drawing sheet holding notes, each offering every annotation view of the
        /// model. SheetIndex is 1-based, the name array 0-based.
        /// </summary>
        public static ObservableCollection<XferDwgSheetModel> BuildDwgSheets(AllDwgNotes dwgNotes, string[] sheetNames, string[] annViewNames)
        {
            ObservableCollection<XferDwgSheetModel> dwgSheets = new ObservableCollection<XferDwgSheetModel>();
            if (dwgNotes?.SheetNotes == null)
            {
                return dwgSheets;
            }
            foreach (SheetNotes sheetNotes in dwgNotes.SheetNotes.OrderBy(x => x.NoteHeader.SheetIndex))
            {
                int sheetIndex = sheetNotes.NoteHeader.SheetIndex;
                if (sheetNotes.DwgNote == null || sheetNotes.DwgNote.Length == 0 || sheetIndex < 1 || sheetIndex > sheetNames.Length)
                {
                    continue;
                }
                dwgSheets.Add(new XferDwgSheetModel
                {
                    SheetName = sheetNames[sheetIndex - 1],
                    SheetNum = sheetIndex,
                    ContinueSequence = sheetNotes.NoteHeader.ContinueSequence,
                    AnnotationViews = new ObservableCollection<XferAnnViewModel>(annViewNames.Select(x => new XferAnnViewModel { AnnViewName = x }))
                });
            }
            return dwgSheets;
        }

        /// <summary>
        /// Transfer is offered only once every listed sheet has its annotation view.
        /// </summary>
        public static bool AllSheetsHaveView(IEnumerable<XferDwgSheetModel> dwgSheets)
        {
            return dwgSheets != null && dwgSheets.Any() && dwgSheets.All(x => x.SelectedAnnView != null);
        }

        /// <summary>
        /// The drawing sheet's notes under the model's annotation view. A sheet that continued the
        /// previous sheet's sequence continues from that sheet's annotation view.
        /// </summary>
        public static SheetNotes GetTransferSheetNotes(SheetNotes dwgSheetNotes, string annViewName, int annViewIndex, string prevAnnViewName)
        {
            DwgNoteHeader header = dwgSheetNotes.NoteHeader;
            header.SheetIndex = 0;
            header.AnnotationViewName = annViewName;
            header.AnnotationViewIndex = annViewIndex;
            header.ContinueFromAnnView = header.ContinueSequence ? prevAnnViewName : "";
            return new SheetNotes { NoteHeader = header, DwgNote = dwgSheetNotes.DwgNote };
        }

        /// <summary>
        /// Keeps the notes that made it into the table (BuildTableNotes in transfer mode leaves out
        /// DATUM, GTOL and BOM-linked notes), so the stored notes match the table.
        /// </summary>
        public static DwgNote[] GetTransferredNotes(DwgNote[] dwgNotes, List<Notes.Structures.NoteTableSourceData> noteSource)
        {
            return dwgNotes.Where(x => noteSource.Any(y => y.NoteID == x.NoteID)).ToArray();
        }

        private void ExecuteTransferNotes(object obj)
        {
            try
            {
                // Read again on each try, as GetTransferSheetNotes changes the headers it is given.
                AllDwgNotes dwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDwg, ref _xmlNotes, _logger, true, null);
                int errors = 0;
                _iSwApp.ActivateDoc3(_swModel.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors);

                // Built on the model, now the active document, with the template's table settings.
                string appName = Assembly.GetExecutingAssembly().GetName().Name;
                NotesViewModel nVM = new NotesViewModel(_logger, ref _xmlNotes, _licenseInfo, appName, _iSwApp, _docHandler);

                AllDwgNotes modelNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swModel, ref _xmlNotes, _logger, true, null);
                List<SheetNotes> modelSheetNotes = modelNotes.SheetNotes?.ToList() ?? new List<SheetNotes>();
                string prevAnnViewName = "";

                foreach (XferDwgSheetModel sheet in DwgSheets)
                {
                    string annViewName = sheet.SelectedAnnView.AnnViewName;
                    SheetNotes dwgSheetNotes = dwgNotes.SheetNotes.First(x => x.NoteHeader.SheetIndex == sheet.SheetNum);
                    SheetNotes sheetNotes = GetTransferSheetNotes(dwgSheetNotes, annViewName, General.GetAnnotationViewIndex(_swModel, annViewName), prevAnnViewName);
                    prevAnnViewName = annViewName;

                    AllDwgNotes viewNotes = new AllDwgNotes { SheetNotes = new SheetNotes[] { sheetNotes } };
                    List<Notes.Structures.NoteTableSourceData> noteSource = HelperMethods.BuildTableNotes(ref viewNotes, _swModel, 0, true);
                    sheetNotes.DwgNote = GetTransferredNotes(sheetNotes.DwgNote, noteSource);
                    if (sheetNotes.DwgNote.Any(x => x.FlagNote))
                    {
                        AnnViewWithFlagNotes = annViewName;
                    }

                    modelSheetNotes.RemoveAll(x => x.NoteHeader.AnnotationViewName == annViewName);
                    modelSheetNotes.Add(sheetNotes);
                    modelNotes.SheetNotes = modelSheetNotes.ToArray();

                    General.ActivateSheet(_swModel, annViewName, false);
                    List<InsertedNoteTableProperties> insertedTables = NoteTables.ClearDwgNotes(_swModel, annViewName, _docHandler, ref _xmlNotes);
                    nVM.AddorUpdateNoteTables(_swModel, 0, annViewName, insertedTables, sheetNotes.NoteHeader.RowSpacing,
                        new List<List<Notes.Structures.NoteTableSourceData>> { noteSource }, modelNotes, _docHandler, false);
                }

                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(_swModel, NoteSerializer.SerializeXMLDwgNotes(modelNotes), ref _xmlNotes);
                _swModel.SetSaveFlag();
                UserCancelled = false;
                OnRequestClose(this, new EventArgs());
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred transferring notes");
                HelperMethods.ShowToast("Note Transfer Failed", ex.Message, NotificationType.Error, false, false, null, _disableToast, 4);
            }
        }

        private void ExecuteCancelButton(object obj)
        {
            OnRequestClose(this, new EventArgs());
        }
    }
}

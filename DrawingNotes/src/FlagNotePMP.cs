/*
 * Drives a property-manager page from creation to close. The caller constructs it, calls
 * SetFlagNotes to supply the notes and the preselected index, and then calls Show, which builds
 * the page with this object as its handler. The host's list and text-box callbacks keep
 * _selectedIndex, _prefix and _suffix current. Only a close by OK calls PlaceAnnotation, which
 * applies them to the active document while the document handler's delete checks are suppressed.
 */
using DrawingNotes.Models;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrawingNotes
{
    /// <summary>
    /// Property-manager page of the Linked Note Annotations command. It lists the flag notes
    /// (flag notes enabled) or linked notes of the sheet; OK places a flag balloon with the chosen
    /// note's number, or a linked annotation reading prefix, number and suffix. When a linked
    /// annotation was selected as the page was made, OK rewrites that annotation's prefix and
    /// suffix instead. Page and controls are host objects used late-bound.
    /// </summary>
    public class FlagNotePMP : IPropertyManagerPage2Handler9
    {
        /// <summary>
        /// These IDs are passed to AddGroupBox and AddControl2 and compared again in the list and
        /// text-box callbacks, so they must stay distinct.
        /// </summary>
        private const int GROUP_ID = 1;
        private const int NOTE_LIST_ID = 2;
        private const int PREFIX_ID = 3;
        private const int SUFFIX_ID = 4;

        private SwAddin _swAddin;
        private DocumentEventHandler _docHandler;
        private bool _autoCapitalize;
        private LinkedAnnInfo _linkedAnnInfo;
        private Template _template;
        /// <summary>
        /// Late-bound host page. It is null until Show creates it and again after AfterClose.
        /// </summary>
        private dynamic _page;
        private List<NoteModel> _flagNotes = new List<NoteModel>();
        /// <summary>
        /// Index into _flagNotes, which matches the list box items because those are added in the
        /// same order.
        /// </summary>
        private int _selectedIndex;
        private string _annotationViewName = "";
        private string _prefix;
        private string _suffix;

        public FlagNotePMP(SwAddin swAddin, DocumentEventHandler docHandler, bool autoCapitalize, LinkedAnnInfo linkedAnnInfo, Template template)
        {
            _swAddin = swAddin;
            _docHandler = docHandler;
            _autoCapitalize = autoCapitalize;
            _linkedAnnInfo = linkedAnnInfo;
            _template = template;

            // A selected linked annotation keeps its own texts; a new one starts from the template's.
            _prefix = linkedAnnInfo.annIDwithHash != null ? linkedAnnInfo.prefix : template?.NoteSettings.DefaultPrefixText;
            _suffix = linkedAnnInfo.annIDwithHash != null ? linkedAnnInfo.suffix : template?.NoteSettings.DefaultSuffixText;
        }

        /// <summary>
        /// A missing template counts as disabled, so the page then shows linked annotations with
        /// prefix and suffix boxes.
        /// </summary>
        private bool FlagNotesEnabled
        {
            get { return _template != null && _template.NoteSettings.EnableFlagNotes; }
        }

        /// <summary>
        /// newFlagIndex preselects the first note still without an annotation (-1: none); a
        /// selected linked annotation preselects its own note.
        /// </summary>
        public void SetFlagNotes(List<NoteModel> flagNotes, int newFlagIndex, string annotationViewName)
        {
            // A null list becomes empty, so Show and PlaceAnnotation can still run without notes.
            _flagNotes = flagNotes ?? new List<NoteModel>();
            _annotationViewName = annotationViewName ?? "";
            // Negative indexes become 0. For example, -1 preselects the first note, while 3 stays
            // 3.
            _selectedIndex = Math.Max(newFlagIndex, 0);
            if (_linkedAnnInfo.noteID != null)
            {
                // A note with the linked annotation's ID overrides newFlagIndex; without a match,
                // newFlagIndex stands.
                int linkedIndex = _flagNotes.FindIndex(x => x.NoteId == _linkedAnnInfo.noteID);
                if (linkedIndex > -1)
                {
                    _selectedIndex = linkedIndex;
                }
            }
        }

        public void Show()
        {
            int errors = 0;
            int options = (int)(swPropertyManagerPageOptions_e.swPropertyManagerOptions_OkayButton | swPropertyManagerPageOptions_e.swPropertyManagerOptions_CancelButton);
            string title = FlagNotesEnabled ? "Note Flags" : "Linked Note Annotations";
            // Passing this registers the object as the page's handler. Only a null page is
            // checked; the errors code is not read.
            _page = _swAddin.SwApp.CreatePropertyManagerPage(title, options, this, ref errors);
            if (_page == null)
            {
                return;
            }

            int groupOptions = (int)(swAddGroupBoxOptions_e.swGroupBoxOptions_Visible | swAddGroupBoxOptions_e.swGroupBoxOptions_Expanded);
            int controlOptions = (int)(swAddControlOptions_e.swControlOptions_Visible | swAddControlOptions_e.swControlOptions_Enabled);
            short leftAlign = (short)swPropertyManagerPageControlLeftAlign_e.swControlAlign_LeftEdge;

            dynamic group = _page.AddGroupBox(GROUP_ID, "Notes", groupOptions);
            dynamic noteList = group.AddControl2(NOTE_LIST_ID, (short)swPropertyManagerPageControlType_e.swControlType_Listbox, "Notes", leftAlign, controlOptions, "Note to annotate");
            noteList.Height = 150;
            // Each item reads the full note number, a space and the note text, in _flagNotes
            // order.
            noteList.AddItems(_flagNotes.Select(x => x.FullNoteNum + " " + x.NoteText).ToArray());
            if (_flagNotes.Count > 0)
            {
                // Min keeps the shown selection on an existing item. For example, index 4 with 3
                // notes shows item 2.
                noteList.CurrentSelection = (short)Math.Min(_selectedIndex, _flagNotes.Count - 1);
            }

            // Flags show only the number; linked annotations carry text around it.
            if (!FlagNotesEnabled)
            {
                dynamic prefixBox = group.AddControl2(PREFIX_ID, (short)swPropertyManagerPageControlType_e.swControlType_Textbox, "Prefix", leftAlign, controlOptions, "Text before the note number");
                prefixBox.Text = _prefix ?? "";
                dynamic suffixBox = group.AddControl2(SUFFIX_ID, (short)swPropertyManagerPageControlType_e.swControlType_Textbox, "Suffix", leftAlign, controlOptions, "Text after the note number");
                suffixBox.Text = _suffix ?? "";
            }

            // Callbacks from the host start once the page is shown.
            _page.Show2(0);
        }

        /// <summary>
        /// Places (or for a selected linked annotation, rewrites) the annotation of the chosen
        /// note. The add-in's own note changes do not trigger its delete checks.
        /// </summary>
        private void PlaceAnnotation()
        {
            // Uses whichever document is active at OK time; the page keeps no document of its own.
            ModelDoc2 swDoc = _swAddin.SwApp.ActiveDoc;
            if (swDoc == null)
            {
                return;
            }

            if (_docHandler != null)
            {
                // Without a document handler, the delete and selection checks stay active during
                // the change.
                _docHandler.suppressEvent = true;
            }
            try
            {
                // The rewrite happens only when a linked annotation was selected and flag notes
                // are off. With flags on, a new flag is inserted even if an annotation was
                // selected.
                if (_linkedAnnInfo.annIDwithHash != null && !FlagNotesEnabled)
                {
                    LinkedAnnInfo linkedAnnInfo = _linkedAnnInfo;
                    linkedAnnInfo.prefix = _prefix;
                    linkedAnnInfo.suffix = _suffix;
                    // The full text is rebuilt from the annotation's note number and the current
                    // prefix and suffix.
                    linkedAnnInfo.fullText = LinkedFlagAnns.GetLinkedAnnText(linkedAnnInfo.noteNum, _prefix, _suffix);
                    // Drawings and models store the annotation info through different setters.
                    if (General.ActiveDocIsDwg(swDoc))
                    {
                        LinkedFlagAnns.SetDwgLinkedAnnInfoByID(swDoc, linkedAnnInfo);
                    }
                    else
                    {
                        LinkedFlagAnns.SetModelLinkedAnnInfoByID(swDoc, linkedAnnInfo);
                    }
                }
                else if (_selectedIndex > -1 && _selectedIndex < _flagNotes.Count)
                {
                    NoteModel note = _flagNotes[_selectedIndex];
                    LinkedFlagAnns.InsertNoteFlagAnnotation(swDoc, LinkedFlagAnns.GetFlagNoteStyle(_template.NoteSettings.FlagStyle), note.FullNoteNum, note.NoteId,
                        _annotationViewName, !FlagNotesEnabled, _prefix, _suffix);
                }
                // Marks the document as modified after either branch.
                swDoc.SetSaveFlag();
            }
            finally
            {
                // The flag is reset even when the change throws; the exception still reaches the
                // host's OnClose call.
                if (_docHandler != null)
                {
                    _docHandler.suppressEvent = false;
                }
            }
        }

        #region Page handlers

        public void AfterActivation()
        {
        }

        public void OnClose(int Reason)
        {
            // Cancel and every other close reason discard the edits.
            if (Reason == (int)swPropertyManagerPageCloseReasons_e.swPropertyManagerPageClose_Okay)
            {
                PlaceAnnotation();
            }
        }

        public void AfterClose()
        {
            // Drops the late-bound page so that no reference to it remains once the host has
            // closed it.
            _page = null;
        }

        public void OnListboxSelectionChanged(int Id, int Item)
        {
            if (Id == NOTE_LIST_ID)
            {
                // Item is stored as the host gives it and is used as the index into _flagNotes.
                _selectedIndex = Item;
            }
        }

        public void OnTextboxChanged(int Id, string Text)
        {
            // With auto-capitalize on, the text goes through HelperMethods.ReturnUpperCaseText
            // before it is stored. Null text is stored unchanged.
            if (_autoCapitalize && Text != null)
            {
                Text = HelperMethods.ReturnUpperCaseText(Text);
            }

            // Text-box IDs other than prefix and suffix are ignored.
            if (Id == PREFIX_ID)
            {
                _prefix = Text;
            }
            else if (Id == SUFFIX_ID)
            {
                _suffix = Text;
            }
        }

        #endregion
    }
}

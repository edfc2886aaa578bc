using System;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using SolidWorks.Interop.sldworks;
using System.Linq;
using DrawingNotesXML;
using SolidWorks.Interop.swconst;
using System.ComponentModel;
using Serilog;
using DrawingNotes.Models;
using System.Runtime.InteropServices;
using DrawingNotes.SWxMethods;
using Note = DrawingNotesXML.Note;

namespace DrawingNotes
{
    public partial class NotesViewModel : ViewModelBase
    {
        #region Event Handlers
        public void SetNoteVisibilityForSelectedCategories(bool clearNotes = false)
        {
            // Reads the note data saved on the drawing. The sheet lookup below needs it, and so
            // does the decision on whether this sheet already carries saved notes.
            var allDwgNotes = DrawingNotes.SWxMethods.ThirdPartyStorage.ReadXMLDwgNotes(_swDoc,ref _xmlNotes,null, true,_swDmDoc);
            // SelectedNoteSheetIndex is zero-based, but saved headers are matched on a one-based
            // index. For example, selection 0 is looked up as sheet 1. Without an open document
            // the selected entry's block is the one the load takes (GetSelectedSheetNotes).
            int activeSheetIndex = SelectedNoteSheetIndex + 1;

            if (_swDoc != null)
            {
                // With an open document, the sheet active in the document takes the place of the
                // UI selection.
                activeSheetIndex = General.GetCurrentSheetIndex(_swDoc);
            }

            bool drawingContains3rdPartyNotes = false;

            //Get notes specific to the selected sheet
            DrawingNotesXML.SheetNotes sheetNotes = null;

            if (allDwgNotes.SheetNotes != null)
            {
                // The first saved block for the active sheet supplies the per-note override used
                // further down. It stays null when nothing has been saved for this sheet.
                sheetNotes = _swDoc == null ? GetSelectedSheetNotes(allDwgNotes) : allDwgNotes.SheetNotes.FirstOrDefault(x => x.NoteHeader.SheetIndex == activeSheetIndex);

                // This is true exactly when the lookup above finds a block. It decides whether
                // saved check states may stand in for a category match.
                drawingContains3rdPartyNotes = sheetNotes != null;
            }

  
            // Category matching applies only to table and standard notes. Text notes are touched
            // only by the clearNotes pass at the end of the loop.
            foreach (NoteModel note in Notes)
            {
                if (note.NoteType == DrawingNotesXML.NoteTypes_e.Table || note.NoteType == DrawingNotesXML.NoteTypes_e.Standard)
                {
                    //Reset the category match flag on each note
                    note.CategoryMatch = false;

                    //Note category matching using multi-assigned note categories
                    if (note.CategoryIDs != null)
                    {
                        // CategoryMatch is only ever set to true inside this loop. A note
                        // therefore matches if any one of its category IDs matches; one failing ID
                        // never clears an earlier match.
                        foreach (var noteCategoryID in note.CategoryIDs)
                        {
                            //If multi-categories are supported (each note may have more than one category assigned) 
                            if (_template.NoteSettings.AllowMultiCategory)
                            {
                                //if Only the default category is selected
                                int catCount = Categories.Where(x => x.IsAssigned).Count();
                                // On a sheet with saved notes and no category assigned, a note the
                                // user had checked stays visible. Without this, every note on such
                                // a sheet would be hidden.
                                if (drawingContains3rdPartyNotes && catCount == 0 && note.Checked)
                                {
                                    note.CategoryMatch = true;
                                    // The note already matches, so the category scan for this ID
                                    // can be skipped.
                                    continue;
                                }

                                // Any assigned category carrying this ID is enough for a match,
                                // whether or not it is primary.
                                foreach (var cat in Categories)
                                {
                                    if (cat.IsAssigned && cat.CategoryID == noteCategoryID)
                                    {
                                        note.CategoryMatch = true;
                                    }
                                }
                            }
                            else
                            {
                                //Uses the single assigned category
                                if (drawingContains3rdPartyNotes && SelectedCategoryID == null && note.Checked)
                                {
                                    // In single-category mode, "nothing selected" is a null
                                    // SelectedCategoryID. On a sheet with saved notes, the user's
                                    // checked notes are kept in that case.
                                    note.CategoryMatch = true;
                                }

                                // Single-category mode compares only against the selected
                                // category; other assigned categories are ignored.
                                if (noteCategoryID == SelectedCategoryID)
                                {
                                    note.CategoryMatch = true;
                                }
                            }

                            //Override to match category inherited from the note saved on the drawing.
                            if (sheetNotes != null)
                            {
                                // A note already saved on this sheet always stays visible, even
                                // when the current categories no longer select it. This keeps
                                // notes on the drawing from vanishing from the list.
                                var dwgNote = sheetNotes.DwgNote.FirstOrDefault(x => x.NoteID == note.NoteId);
                                if (dwgNote != null)
                                {
                                    note.CategoryMatch = true;
                                }
                            }
                        }
                    }
                    else //if a note has no assigned categories, assume that it matches.  This can occur as the 
                    //result of no categories in older templates, or new pre-existing notes on a drawing/model may not 
                    //yet have autofill enabled
                    {
                        // This branch runs only when CategoryIDs is null. An empty array instead
                        // runs no loop iterations and leaves the note unmatched.
                        note.CategoryMatch = true;
                    }

                    // Scaled tolerance text is refreshed only on sheets without saved notes, so
                    // tolerances already on the drawing are not overwritten.
                    if (note.NoteType == DrawingNotesXML.NoteTypes_e.Standard && !drawingContains3rdPartyNotes)
                    {
                        // The scale info comes from the first assigned category in collection
                        // order, not necessarily the primary one. With none assigned, null is
                        // passed to the tolerance lookup.
                        CategoryModel cat = Categories.FirstOrDefault(x => x.IsAssigned);
                        AutoScaleInfo[] info = null;
                        if (cat != null)
                        {
                            info = cat.AutoScaleInfo;
                        }
                        string scaledText = GTol.GetScaledTolerance(iSwApp, info, _logger);
                        // An empty result leaves the note's current tolerance untouched.
                        if (scaledText != "")
                        {
                            note.Tolerance = scaledText;
                        }
                    }
                }

                // Clearing hides standard and custom text notes only. Table and standard notes
                // keep whatever match was computed above.
                if (clearNotes)
                {
                    if (note.NoteType == NoteTypes_e.StandardText || note.NoteType == NoteTypes_e.Custom)
                    {
                        note.CategoryMatch = false;
                    }
                }
            }
            // Called after every note is updated, so the view picks up the changed flags.
            HelperMethods.Refresh(Notes);
        }

        /// <summary>
        /// Marks a category as primary only when exactly one is assigned, and makes it the selected
        /// category. With none or several assigned, nothing changes here.
        /// </summary>
        public void SetPrimaryCategoryStatus()
        {
           
            int catCount = Categories.Where(x => x.IsAssigned).Count();
            if (catCount == 0)
            {
                return;
            }

            // Safe to use First here, because the count check above guarantees at least one
            // assigned category.
            CategoryModel assignedCat = Categories.First(x => x.IsAssigned);

            if (catCount == 1)
            {
                assignedCat.IsPrimary = true;
                SelectedCategoryID = assignedCat.CategoryID;
            }
        }

        /// <summary>
        /// With a single assigned category, that category is marked primary but SelectedCategoryID
        /// is left unchanged. With several, the first category already flagged primary becomes the
        /// selection.
        /// </summary>
        private void SelectPrimaryCategory()
        {
            var assignedCats = Categories.Where(x => x.IsAssigned);

            if (assignedCats.Count() == 1)
            {
                CategoryModel assignedCat = assignedCats.First();
                assignedCat.IsPrimary = true;
                return;
            }

            // With several assigned categories and none flagged primary, the selection is left as
            // it was.
            CategoryModel primaryCat = Categories.FirstOrDefault(x => x.IsPrimary);
            if (primaryCat != null)
            {
                SelectedCategoryID = primaryCat.CategoryID;
            }
        }

        #endregion

        /// <summary>
        /// Builds one CategoryModel per template category and appends it to Categories without
        /// clearing existing entries. Callers needing a fresh list must clear it first.
        /// </summary>
        private void PopulateCategoryModel(DrawingNotesXML.Template template)
        {
            if (template == null)
            {
                return;
            }

            if (template.Category != null)
            {
                foreach (var cat in template.Category)
                {
                    var catModel = new CategoryModel(this);
                    catModel.CategoryName = cat.CategoryName;
                    catModel.CategoryID = cat.CategoryID;
                    catModel.Default = Convert.ToBoolean(cat.Default);
                    catModel.LinkToPropVal1 = cat.LinkToPropVal1;
                    catModel.LinkToPropVal2 = cat.LinkToPropVal2;
                    catModel.AutoScaleInfo = cat.AutoScaleInfo;  
                   
                    // This reads the field _template, not the template parameter, so _template
                    // must be set before this runs.
                    if (_template.NoteSettings.AllowMultiCategory == true)
                    {
                        catModel.MultiCategoryVis = Visibility.Visible;
                    }
                    else
                    {
                        //hide the multicategory checkbox if multiples are not allowed by template
                        catModel.MultiCategoryVis = Visibility.Collapsed;
                    }


                    // The default ID held by the view model overrides the template's own Default
                    // flag, but only to turn it on. A template Default of true is never cleared
                    // here.
                    if (catModel.CategoryID == _defaultCategoryID)
                    {
                        catModel.Default = true;
                    }

                    Categories.Add(catModel);
                }
            }

            // Categories that were already in the collection also count toward enabling the
            // category UI.
            if (Categories.Count > 0)
            {
                CategoriesEnabled = true;
            }
            else
            {
                CategoriesEnabled = false;
            }    
        }

        /// <summary>
        /// Copies administrator settings from the template into view-model state and UI visibility.
        /// A null template or null NoteSettings leaves everything unchanged.
        /// </summary>
        public void PopulateSettingsFields(DrawingNotesXML.Template template)
        {
            if (template == null)
            {
                return;
            }

            DrawingNotesXML.NoteSettings settings = template.NoteSettings;

            if (settings != null)
            {
                // The header text and its two flags are only read when ShowHeaderText is true.
                // Otherwise the header fields keep their previous values.
                if (settings.ShowHeaderText == true)
                {
                    HeaderText = settings.HeaderText;
                    if (settings.AllowModifyHeader == true)
                    {
                        TableHeaderVis = Visibility.Visible;
                    }
                    else
                    {
                        TableHeaderVis = Visibility.Collapsed;
                    }
                    this._allowModifyTableHeader = settings.AllowModifyHeader;
                    this._showHeaderText = settings.ShowHeaderText;
                }
                this._allowCustom = settings.AllowCustom;
                if (this._allowCustom == false)
                {
                    // Hidden, rather than Collapsed, keeps the space the custom controls take up
                    // in the layout.
                    ShowCustomControls = Visibility.Hidden;
                }
                this._allowLinks = settings.AllowLinks;
                if (this._allowLinks == false)
                {
                    // A zero row height hides the link row. The tip tells the user why links are
                    // unavailable.
                    LinkRowHeight = 0;
                    SwLinkTip = "Custom property links have been disabled by your administrator"; 
                }
                this._keepDeletedNotes = settings.KeepDeletedNotes;

                this._allowEditGTol = settings.AllowEditGTol;

                this.AllowDeselectDefault = settings.AllowDeselectDefault;

                this._allowReordering = settings.AllowReording;
                this._allowReposition = settings.AllowReposition;
                this.lockColumnWidths = settings.LockColumnWidths;
                this.lockRowHeights = settings.LockRowHeights;

                // The reposition control is hidden only when every kind of move is off:
                // repositioning, column widths and row heights.
                if (!_allowReposition && lockColumnWidths && lockRowHeights)
                {
                    this.AllowRepositionVis = Visibility.Collapsed;
                }

                this._forceAddNew = settings.ForceAddNew;
                this._updateExistingTemplateNotes = settings.UpdateExistingStaticText;
                this._removeDeletedNotes = settings.RemoveDeleted;
                this._clearDeletedFieldSelection = settings.ClearDeletedFieldSelection;
                this.reverseOrder = settings.ReverseOrder;
                this.disableToast = settings.DisableToast;

                // Model notes, multi-column, indent, continued sequence and preserved numbering
                // come from the template only with a Professional or Enterprise licence.
                if ((this._enableEnterpriseFeatures || this._enableProfessionalFeatures))
                {
                    this._allowModelNotes = settings.AllowModelNotes;
                    this._allowDrawingNotes = settings.AllowDrawingsNotes;
                    this._multiColumnEnabled = settings.MultiColumn;
                    if (settings.MultiColumn == false)
                    {
                        // The disabled reason is added to the existing tooltip text, not used in
                        // place of it.
                        NewColumnTip = StandardMessages.AddDisabledTipText(NewColumnTip, "\r\n\r\nThis feature has been disabled by administrator"); 
                    }
                    this.EnableIndentSetting = settings.EnableIndent;
                    this._continueSequenceSetting = settings.ContinueSequence;
                    if (settings.ContinueSequence == false)
                    {
                        ContinueSequenceTip = StandardMessages.AddDisabledTipText(ContinueSequenceTip,"\r\n\r\nThis feature has been disabled by administrator");
                    }

                    this._preserveNumbering = settings.PreserveNumbering;
                    if (settings.PreserveNumbering == false)
                    {
                        NoteLock_EnterpriseTip = StandardMessages.AddDisabledTipText(NoteLock_EnterpriseTip, "\r\n\r\nThis feature has been disabled by administrator");
                    }
                    this._omitPreservedNumbers = settings.OmitPreservedNumbers;
                }
                else
                {
                    // Without a higher licence, only drawing notes are allowed whatever the
                    // template says. The indent, sequence and numbering fields keep their previous
                    // values.
                    this._allowModelNotes = false;
                    this._allowDrawingNotes = true;
                    NewColumnTip = StandardMessages.AddDisabledTipText(NewColumnTip, "\r\n\r\nThis feature requires a Professional or Enterprise license.");
                    ContinueSequenceTip = StandardMessages.AddDisabledTipText(ContinueSequenceTip, "\r\n\r\nThis feature requires a Professional or Enterprise license.");
                    NoteLock_EnterpriseTip = StandardMessages.AddDisabledTipText(NoteLock_EnterpriseTip, "\r\n\r\nThis feature requires a Professional or Enterprise license.");
                }
                this.linkedAnns = settings.LinkedAnns;

                this.enableFlagNotes = settings.EnableFlagNotes;

                this.ForceNoteInsertion = settings.ForceNoteInsertion;
                this.FlagStyle = settings.FlagStyle;
                this.AllowRemoveFlag = settings.AllowRemoveFlag;

                //prop linking for category
                if (template.LinkedCategorySettings != null)
                {
                    this._linkCategoryToProp = template.LinkedCategorySettings.LinkCategoryToProp;
                    this._linkedCategoryPropName = template.LinkedCategorySettings.LinkedCategoryPropName;
                    this._linkedCategoryModelProp = template.LinkedCategorySettings.ModelProp;
                }

                this._replacementText = settings.ReplacementText;

                // Auto-capitalize sets the input casing for note text boxes to upper case.
                if (settings.AutoCapitalize == true)
                {
                    this.CharacterCasing = System.Windows.Controls.CharacterCasing.Upper;
                }
                else
                {
                    this.CharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
                }

            }
        }

        /// <summary>
        /// Marks the template categories saved in the drawing header as assigned and primary. Saved
        /// categories not in the template are appended as missing entries so they stay visible.
        /// </summary>
        private void SetCategories(DwgNoteHeader dwgHeader)
        {
            try
            {
                //ensure that the dwgnote header always has a category stored on it.
                //This check and assignment are needed for cases where the user did not 
                //have any selected categories on the template or drawing when the notes were 
                //created, and the notes are re-opened after the drawing has been assigned 
                //a category, as the drawing header file will not have any category info
                if (dwgHeader.DwgCategories == null)
                {
                    // An older header holding only a single CategoryID and CategoryName becomes a
                    // one-item list, marked primary, so the loops below always have an array to
                    // work with.
                    DwgCategory defCategory = new DwgCategory
                    {
                        CategoryID = dwgHeader.CategoryID,
                        CategoryName = dwgHeader.CategoryName,
                        IsPrimary = true
                    };
                    List<DwgCategory> gategories = new List<DwgCategory>() { defCategory };
                    dwgHeader.DwgCategories = gategories.ToArray();
                }

                //Create a list to hold 3rd party categories found on the drawing but not in the active template category set
                List<CategoryModel> sketchCategoryModels = new List<CategoryModel>();

                // Categories is not changed while this loop runs. Missing entries are collected
                // first and appended afterwards, because adding during enumeration would throw.
                foreach (CategoryModel cm in Categories)
                {
                    foreach (var category in dwgHeader.DwgCategories)
                    {
                        if (cm.CategoryID == category.CategoryID)
                        {
                            cm.IsAssigned = true;
                            cm.IsPrimary = category.IsPrimary;

                            if (cm.IsPrimary)
                            {
                                // If several saved categories are marked primary, the last one
                                // matched wins the selection.
                                this.SelectedCategoryID = cm.CategoryID;
                            }


                        }
                        else
                        {
                            //build a list of categories found only in the drawing header to display on the UI as "non-selectable", 
                            //as the cat may still be in use on the drawing
                            var match = Categories.FirstOrDefault(x => x.CategoryID == category.CategoryID);
                            // Entries are added only for IDs absent from the whole template set,
                            // not just from the current model. The check below stops the same
                            // missing ID being added once per template category.
                            if (match == null)
                            {
                                var model = new CategoryModel(this);
                                model.CategoryName = category.CategoryName;
                                model.CategoryID = category.CategoryID;
                                model.IsPrimary = category.IsPrimary;
                                model.IsAssigned = true;
                                model.IsMissing = true;

                                if (sketchCategoryModels.FirstOrDefault(x => x.CategoryID == category.CategoryID) == null)
                                {
                                    sketchCategoryModels.Add(model);
                                }
                            }
                        }
                    }
                }

                if (sketchCategoryModels.Count > 0)
                {
                    foreach (CategoryModel cm in sketchCategoryModels)
                    {
                        Categories.Add(cm);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows as is, so the caller sees the original exception and stack.
                throw;
            }
        }

        #region UI Operations
        /// <summary>
        /// Rebuilds Notes from the template and the sheet's saved notes. With reordering, the
        /// drawing's saved order comes first. Without it, the template order is used and unmatched
        /// saved notes are slotted in by number. Returns notes taken from the drawing, whose
        /// meaning differs by branch.
        /// </summary>
        private List<NoteModel> PopulateDrawingNotes(SheetNotes sheetNotes, bool allowReordering, CharacterCasing characterCasing)
        {
            //return a list of notes inserted that do not exist in the template
            var insertedNoteIDList = new List<NoteModel>();

            string deletedNotes = "";
            NoteModel item;

            List<string> noteIDlist = new List<string>();

            bool containsSavedNotes = false;
            if (sheetNotes != null && sheetNotes.DwgNote != null)
            {
                containsSavedNotes = true;
            }

            DrawingNotesXML.Note[] templateNotes = null;
            if (_template != null)
            {
                templateNotes = _template.Note;
            }

            //Dictionary to hold note deleted status in the template xml, where key is the note ID,
            //and value is the isDeleted bool 
            Dictionary<string, bool> templateNotesList = new Dictionary<string, bool>();
            if (templateNotes != null)
            {
                foreach (var i in templateNotes)
                {
                    // Add throws if the template holds two notes with the same ID.
                    templateNotesList.Add(i.NoteID, i.Deleted);
                }
            }

            int initNoteOrder = 0;
            if (allowReordering)
            {
                //Iterating notes here in the order stored on the drawing... if all notes saved on the sheet match 
                //the template, then the result will be equal to the template order.  Otherwise, order starts to 
                //diverge.  In this case, remaining template notes are looped afterwards to populate notes not matching
                if (containsSavedNotes)
                {
                    foreach (var savedDwgNote in sheetNotes.DwgNote)
                    {
                        if (savedDwgNote.NoteType == DrawingNotesXML.NoteTypes_e.Table.ToString()
                            || savedDwgNote.NoteType == DrawingNotesXML.NoteTypes_e.Standard.ToString())
                        {
                            // Without a template or its Note array, no saved note matches here.
                            foreach (var tempNote in templateNotes ?? Array.Empty<DrawingNotesXML.Note>())
                            {
                                if (tempNote.NoteID == savedDwgNote.NoteID)
                                {
                                    //check isDeleted status in the template
                                    bool noteIsRecycled = false;
                                    templateNotesList.TryGetValue(savedDwgNote.NoteID, out noteIsRecycled);

                                    // A note ID saved twice on the drawing is added only once.
                                    if (noteIDlist.Contains(savedDwgNote.NoteID))
                                    {
                                        break;
                                    }

                                    bool foundAndAddred = AddStandardNotesFoundOnDwg(tempNote, savedDwgNote, templateNotesList, 
                                        noteIsRecycled, false, characterCasing, initNoteOrder, 
                                        ref noteIDlist, ref deletedNotes, ref insertedNoteIDList);

                                    if (foundAndAddred)
                                    {
                                        // The order counter moves on only when a note was actually
                                        // handled, so order values stay contiguous.
                                        initNoteOrder++;
                                        break;
                                    }
                                }
                            }

                            // Table and standard notes missing from the template are dropped in
                            // this branch; they never reach the text handling below.
                            continue;
                        }

                        if (savedDwgNote.NoteType == DrawingNotesXML.NoteTypes_e.StandardText.ToString()
                            || savedDwgNote.NoteType == DrawingNotesXML.NoteTypes_e.Custom.ToString())
                        {
                            // A saved standard-text or custom note is rebuilt entirely from drawing
                            // data. A note that was deleted as custom comes back unchecked.
                            NoteModel newNote = new NoteModel(iSwApp, _keepDeletedNotes, this)
                            {
                                InitNoteOrder = initNoteOrder,
                                NoteId = savedDwgNote.NoteID,
                                Seg1Value = savedDwgNote.TextSegment[0].SegmentValue,
                                Seg1Vis = Visibility.Visible,
                                IsDeletedCustom = savedDwgNote.IsDeletedCustom,
                                NoteType = (DrawingNotesXML.NoteTypes_e)Enum.Parse(typeof(DrawingNotesXML.NoteTypes_e), savedDwgNote.NoteType),
                                Checked = !savedDwgNote.IsDeletedCustom,
                                FlagNote = savedDwgNote.FlagNote,
                                LinkNote = savedDwgNote.LinkNote,
                                SubNote = savedDwgNote.SubNote,
                                NoteNum = savedDwgNote.NoteNum,
                                SubNum = savedDwgNote.SubNum
                            };

                            if (!linkedAnns)
                            {
                                newNote.LinkIconVisibility = Visibility.Collapsed;
                            }
                            if(enableFlagNotes)
                            {
                                newNote.FlagIconVisibility = Visibility.Visible;
                            }
                            if (EnableIndentSetting)
                            {
                                newNote.IndentIconVisibility = Visibility.Visible;
                            }
                            else
                            {
                                // With indent disabled, a saved sub-note is shown flat.
                                newNote.SubNote = false;
                            }

                            // The number stays locked only when the drawing marked it preserved
                            // and both preserved numbering and note lock are active.
                            if (savedDwgNote.Preserved && _preserveNumbering && LockedNotes)
                            {
                                newNote.PreserveNumber = true;
                                newNote.DisableCheckbox = true;
                            }

                            //determine if the note contains broken custom property links and mark it as such
                            var linkList = DrawingNotes.Notes.LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, newNote.Seg1Value);

                            if (linkList.Count > 0)
                            {
                                foreach (DrawingNotes.Notes.Structures.CustomPropLink link in linkList)
                                {
                                    if (!link.PropExists)
                                    {
                                        newNote.BrokenLink = true;
                                    }
                                }
                            }

                            // Only element 0 is checked. An array whose first item has no display
                            // text is treated as holding no links.
                            if (savedDwgNote.BomLinkItems != null && savedDwgNote.BomLinkItems[0].DisplayText != null)
                            {
                                newNote.BomLinks = savedDwgNote.BomLinkItems.ToList();
                            }
                            if (savedDwgNote.ChildPropLinks != null && savedDwgNote.ChildPropLinks[0].DisplayText != null)
                            {
                                newNote.ChildPropLinks = savedDwgNote.ChildPropLinks.ToList();
                            }

                            bool containsBrokenBomLink = DrawingNotes.Notes.LinkMethods.NoteContainsBrokenBomLink(newNote.Seg1Value);
                            if (containsBrokenBomLink)
                            {
                                newNote.BrokenLink = true;
                            }

                            if (DrawingNotes.Notes.LinkMethods.NoteContainsBrokenChildLink(newNote.Seg1Value)
                                || DrawingNotes.Notes.LinkMethods.NoteContainsSuppressedChildLink(newNote.Seg1Value))
                            {
                                newNote.BrokenLink = true;
                            }

                            // The drawing text is worked out after the link lists are attached,
                            // because it depends on them.
                            newNote.CustomNoteDwgText = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(newNote.Seg1Value, newNote.BomLinks, newNote.ChildPropLinks);

                            //Set up the note preview tooltip
                            newNote.NotePreviewTip = DrawingNotes.Notes.LinkMethods.GetResolvedNoteText(iSwApp, newNote.Seg1Value, newNote.BomLinks, newNote.ChildPropLinks, _swDmDoc);

                            // Continuation-table fields of a custom note are copied only when the
                            // sheet header has non-empty header text.
                            if (newNote.NoteType == DrawingNotesXML.NoteTypes_e.Custom && sheetNotes.NoteHeader.TableHeaderText != null && sheetNotes.NoteHeader.TableHeaderText != "")
                            {
                                newNote.ContTableHeaderText = savedDwgNote.ContTableHeaderText;
                                newNote.ContTableBorders = savedDwgNote.ContTableBorder;
                                newNote.ContTableHideNumColumn = savedDwgNote.ContTableHideNumColumn;
                                if (_allowModifyTableHeader)
                                {
                                    newNote.ContTableHeaderTextVis = Visibility.Visible;
                                }
                            }

                            this.Notes.Add(newNote);
                            insertedNoteIDList.Add(newNote);
                            initNoteOrder++;
                        }
                    }
                }

                //If Template has notes that were not already found on the drawing, add them and populate the data 
                //according to template data.
                if (templateNotes != null)
                {
                    foreach (var tmListNote in templateNotes)
                    {
                        // Template notes not already taken from the drawing are appended after the
                        // drawing's notes. Notes deleted in the template are skipped.
                        if (!noteIDlist.Contains(tmListNote.NoteID) && !tmListNote.Deleted)
                        {
                            noteIDlist.Add(tmListNote.NoteID);

                            bool isChecked = false;
                            // Default notes start checked only on a sheet with no saved notes, or
                            // when the administrator forces new notes. Otherwise, notes added to
                            // the template after saving appear unchecked.
                            if (!containsSavedNotes || _forceAddNew)
                            {
                                isChecked = tmListNote.DefaultNote;
                                //Add the noteID to the list of default notes added if forceAddNew is used. This list
                                //will be used to delete these notes later, in the event these notes are then 
                                //manually unchecked
                                if (isChecked && _forceAddNew)
                                {
                                    // These IDs are recorded so that a forced default note the
                                    // user later unchecks can be removed from the drawing.
                                    _newDefaultNoteIDs.Add(tmListNote.NoteID);
                                }
                            }

                            item = PopulateNoteModel(tmListNote, null, isChecked, tmListNote.DefaultNote, characterCasing);
                            item.InitNoteOrder = initNoteOrder;
                            this.Notes.Add(item);

                            initNoteOrder++;
                        }
                    }
                }
            }

            else //non ordered iteration.  
            {
                //Standard-note iteration... 
                //first process template notes saved on the drawing, to get check states and position information
                if (templateNotes != null)
                {
                    // Here the template order drives the list. Each template note takes its saved
                    // drawing state if one exists.
                    foreach (var templateNote in templateNotes)
                    {
                        //Find template notes saved on dwg and add them first.  Once templatenotes have been checked and added to the notes collection, 
                        //add any remaining notes from the drawing.

                        //isDeleted is the "enabled" state for a note simply in the Template file
                        bool rawNoteIsDeleted = false;
                        templateNotesList.TryGetValue(templateNote.NoteID, out rawNoteIsDeleted);

                        if (containsSavedNotes)
                        {
                            foreach (var savedDwgNote in sheetNotes.DwgNote)
                            {
                                // requireMatchID is true here, so only the saved note with the
                                // same ID is used. Without it, the first saved note would be bound
                                // to every template note.
                                bool shouldAddNote = AddStandardNotesFoundOnDwg(templateNote, savedDwgNote, 
                                    templateNotesList, rawNoteIsDeleted, true, characterCasing, initNoteOrder, ref noteIDlist, 
                                    ref deletedNotes, ref insertedNoteIDList);

                                if (shouldAddNote)
                                {
                                    initNoteOrder++;
                                    break;
                                }

                            }
                        }

                        if (!noteIDlist.Contains(templateNote.NoteID) && !templateNote.Deleted)
                        {
                            noteIDlist.Add(templateNote.NoteID);

                            bool isChecked = false;
                            // Same default-check rule as the ordered branch, but forced defaults
                            // are not recorded in _newDefaultNoteIDs here.
                            if (!containsSavedNotes || _forceAddNew)
                            {
                                isChecked = templateNote.DefaultNote;
                            }

                            item = PopulateNoteModel(templateNote, null, isChecked, templateNote.DefaultNote, characterCasing);
                            item.InitNoteOrder = initNoteOrder;
                            this.Notes.Add(item);

                            initNoteOrder++;
                        }
                    }
                }

                if (containsSavedNotes)
                {
                    //Finally process remaining notes saved on the drawing.  These notes can be inserted anywhere in the list, 
                    //so they are inserted where their saved number is found
                    insertedNoteIDList = new List<NoteModel>();
                    foreach (var note in sheetNotes.DwgNote)
                    {
                        if (!noteIDlist.Contains(note.NoteID))
                        {
                            // Custom notes are restored here as standard-text notes are.
                            {
                                NoteModel newDwgNote = new NoteModel(iSwApp, _keepDeletedNotes, this)
                                {
                                    InitNoteOrder = initNoteOrder,
                                    NoteId = note.NoteID,
                                    Seg1Value = note.TextSegment[0].SegmentValue,
                                    Seg1Vis = Visibility.Visible,
                                    Checked = !note.IsDeletedCustom,
                                    IsDeletedCustom = note.IsDeletedCustom,
                                    FlagNote = note.FlagNote,
                                    LinkNote = note.LinkNote,
                                    SubNote = note.SubNote,
                                    NoteNum = note.NoteNum,
                                    SubNum = note.SubNum
                                };

                                if (note.NoteType == DrawingNotesXML.NoteTypes_e.Table.ToString())
                                {
                                    newDwgNote.NoteType = DrawingNotesXML.NoteTypes_e.Table;
                                }
                                else if (note.NoteType == DrawingNotesXML.NoteTypes_e.Standard.ToString())
                                {
                                    newDwgNote.NoteType = DrawingNotesXML.NoteTypes_e.Standard;
                                }
                                else if (note.NoteType == DrawingNotesXML.NoteTypes_e.StandardText.ToString()
                                    || note.NoteType == DrawingNotesXML.NoteTypes_e.Custom.ToString())
                                {
                                    newDwgNote.NoteType = (DrawingNotesXML.NoteTypes_e)Enum.Parse(typeof(DrawingNotesXML.NoteTypes_e), note.NoteType);

                                    if (note.BomLinkItems != null)
                                    {
                                        newDwgNote.BomLinks = note.BomLinkItems.ToList();
                                    }
                                    if (note.ChildPropLinks != null)
                                    {
                                        newDwgNote.ChildPropLinks = note.ChildPropLinks.ToList();
                                    }

                                    bool containsBrokenBomLink = DrawingNotes.Notes.LinkMethods.NoteContainsBrokenBomLink(newDwgNote.Seg1Value);
                                    if (containsBrokenBomLink)
                                    {
                                        newDwgNote.BrokenLink = true;
                                    }

                                    if (DrawingNotes.Notes.LinkMethods.NoteContainsBrokenChildLink(newDwgNote.Seg1Value)
                                        || DrawingNotes.Notes.LinkMethods.NoteContainsSuppressedChildLink(newDwgNote.Seg1Value))
                                    {
                                        newDwgNote.BrokenLink = true;
                                    }

                                    newDwgNote.CustomNoteDwgText = DrawingNotes.Notes.LinkMethods.GetDwgTextFromLinkInfo(newDwgNote.Seg1Value, newDwgNote.BomLinks, newDwgNote.ChildPropLinks);
                                    newDwgNote.NotePreviewTip = DrawingNotes.Notes.LinkMethods.GetResolvedNoteText(iSwApp, newDwgNote.Seg1Value, newDwgNote.BomLinks, newDwgNote.ChildPropLinks, _swDmDoc);

                                    // Unlike the ordered branch, this check has no null guard on
                                    // TableHeaderText.
                                    if (sheetNotes.NoteHeader.TableHeaderText != "")
                                    {
                                        newDwgNote.ContTableHeaderText = note.ContTableHeaderText;
                                    }
                                }

                                if (LockedNotes)
                                {
                                    //ignore preserve numbering when processing saved notes
                                    if (note.Preserved && _preserveNumbering)
                                    {
                                        newDwgNote.Checked = false;
                                        newDwgNote.PreserveNumber = true;
                                        newDwgNote.DisableCheckbox = true;
                                    }

                                    //enforce remove deleted notes.  If this node appears in the saved data, but not the Template,
                                    //then mark it as deleted, if preserve numbering is on
                                    else if (_removeDeletedNotes && _preserveNumbering && !templateNotesList.ContainsKey(note.NoteID))
                                    {
                                        // A note removed from the template is listed for the
                                        // notification and kept as an unchecked, locked
                                        // placeholder so its number is not reused.
                                        deletedNotes = deletedNotes + note.TextSegment[0].SegmentValue + "..." + Environment.NewLine;
                                        newDwgNote.Checked = false;
                                        newDwgNote.PreserveNumber = true;
                                        newDwgNote.DisableCheckbox = true;
                                        _removedDefaultNoteCount++;
                                    }
                                }

                                //insert into its appropriate location
                                int initVal = 0;
                                // The note goes just before the existing note with the same
                                // number, dots removed. For example, "1.2" and "12" both become 12
                                // and count as equal. A note stored without a number (a deleted
                                // custom note) or matching none is appended; a number over 32767
                                // or one that is not numeric throws.
                                int targetIndex = -1;
                                foreach (var note2 in this.Notes)
                                {
                                    if (note2.NoteNum != null && note2.NoteNum != "" && note.NoteNum != null && note.NoteNum != "")
                                    {
                                        if (Convert.ToInt16(note2.NoteNum.Replace(".", "")) == Convert.ToInt16(note.NoteNum.Replace(".", "")))
                                        {
                                            targetIndex = initVal;
                                            break;
                                        }
                                    }
                                    initVal++;
                                }

                                if (targetIndex > -1)
                                {
                                    this.Notes.Insert(targetIndex, newDwgNote);
                                }
                                else
                                {
                                    //note wasn't found on the template or sheet... probably has no number, and was saved with dwgnotes 
                                    //when no template was selected, becomes dissociated with the template when a template is used with drawing
                                    this.Notes.Add(newDwgNote);
                                    insertedNoteIDList.Add(newDwgNote);
                                }
                            }
                        }
                    }
                }
            }

            // Numbering is refreshed once, after every note is in place.
            UpdateColumnNums();

            //show a message if there were deleted notes
            if (deletedNotes != "")
            {
                // One notification lists every note removed by the administrator, each shortened
                // with "...".
                ShowFlyout("One or more notes have been removed by administrator", false, false, "The following notes were removed:" + Environment.NewLine + deletedNotes, 3000);
            }

            return insertedNoteIDList;
        }

        //Create and add a note to the Notes collection based on the template or dwgNote data
        //boolean to show whether this is a dwg created note
        private bool AddStandardNotesFoundOnDwg(Note templateNote, DwgNote dwgNote, Dictionary<string, bool> templateNotesList, bool noteIsRecycled, bool requireMatchID, CharacterCasing characterCasing, int initNoteOrder, ref List<string> noteIDlist,
            ref string deletedNotes, ref List<NoteModel> drawingNotes)
        {
            // This default instance is replaced before it is ever added, on every path that adds a
            // note.
            NoteModel newNote = new NoteModel(iSwApp, _keepDeletedNotes, this);

            //Never use the drawing version if the notes are defined as preserved.  
            //Always reference the template's version
            if (dwgNote.Preserved && _preserveNumbering == false)
            {
                // A preserved drawing note is skipped when preserved numbering is off. Returning
                // false lets the caller try the next saved note.
                return false;
            }

            //We must handle the deleted notes that come from both the template and the drawing.  The Template data 
            //first removes the note, if remove notes is active.  Preserved notes are either substituted from the drawing
            //version, or the Note Lock setting will simply mark this note (which appears on the drawing from a prior session) as unchecked.
            if (_removeDeletedNotes == true && (!requireMatchID || dwgNote.NoteID == templateNote.NoteID))
            {
                // Without preserved numbering or note lock, notes removed or recycled in the
                // template are dropped outright. Their ID is still recorded so later passes will
                // not add them again.
                if (!_preserveNumbering || LockedNotes == false)
                {
                    if ((!templateNotesList.ContainsKey(dwgNote.NoteID)) || noteIsRecycled == true)
                    {
                        noteIDlist.Add(dwgNote.NoteID);
                        deletedNotes = deletedNotes + dwgNote.TextSegment[0].SegmentValue + "..." + Environment.NewLine;
                        _removedDefaultNoteCount++;
                        // Returns true even though nothing was added. Callers still advance the
                        // order and stop searching for this note.
                        return true;
                    }

                    // The caller paired the two notes (the ordered branch) or, with
                    // requireMatchID, their IDs match (checked above).
                    noteIDlist.Add(dwgNote.NoteID);
                    newNote = PopulateNoteModel(templateNote, dwgNote, true, templateNote.DefaultNote, characterCasing);
                    newNote.InitNoteOrder = initNoteOrder;

                    this.Notes.Add(newNote);  //for storing in the collection
                    drawingNotes.Add(newNote); //for model assembly note insertion.
                    return true; //for initNoteOrder
                }
            }

            // When requireMatchID is false, the caller has already matched the IDs.
            if (!requireMatchID || ((dwgNote.NoteID == templateNote.NoteID) && (requireMatchID == true)))
            {
                //Create a NoteModel for the template, then populate the data using either the template or the drawing
                //depending on the Note Lock (Preserve Notes) setting

                noteIDlist.Add(dwgNote.NoteID);

                newNote = PopulateNoteModel(templateNote, dwgNote, true, templateNote.DefaultNote, characterCasing);

                if (LockedNotes)
                {
                    //The 2 notes represent the "On-Dwg-Check-State" of
                    //the note, that is, the checkstate saved from the prior session
                    if (dwgNote.Preserved && _preserveNumbering)
                    {
                        // A preserved note restored from the drawing starts unchecked. Its
                        // checkbox is locked only when the template removed or recycled it.
                        newNote.Checked = false;
                        newNote.PreserveNumber = true;

                        //templatenotelist contains the deleted property in each note in the template, telling us whether to check the recycle box or not.  
                        //testing if the note is found in the template will tell us the recycle checkbox value
                        if (!templateNotesList.ContainsKey(dwgNote.NoteID) || noteIsRecycled == true)
                        {
                            newNote.DisableCheckbox = true;
                        }
                    }

                    else if (_removeDeletedNotes == true && _preserveNumbering)  
                    {
                        // A note removed from the template is kept as an unchecked, locked entry
                        // with its number held, and listed in the notification.
                        if (!templateNotesList.ContainsKey(dwgNote.NoteID) || noteIsRecycled == true)
                        {
                            deletedNotes = deletedNotes + dwgNote.TextSegment[0].SegmentValue + "..." + Environment.NewLine;
                            newNote.Checked = false;
                            newNote.PreserveNumber = true;
                            newNote.DisableCheckbox = true;
                        }
                    }
                }

                //Populate note tooltip
                string segmentValue = HelperMethods.BuildNoteTextFromSegments(dwgNote);
                // Tooltip and broken-link checks run only when text could be built from the saved
                // segments.
                if (segmentValue != null)
                {
                    newNote.NotePreviewTip = DrawingNotes.Notes.LinkMethods.GetResolvedNoteText(iSwApp, segmentValue, newNote.BomLinks, newNote.ChildPropLinks, _swDmDoc);

                    //determine if the note contains broken or suppressed links and mark it as such
                    bool containsBrokenBomLink = DrawingNotes.Notes.LinkMethods.NoteContainsBrokenBomLink(segmentValue);
                    if (containsBrokenBomLink)
                    {
                        newNote.BrokenLink = true;
                    }

                    // Child-link checks run on the resolved tooltip text, unlike the BOM check,
                    // which uses the raw segment text.
                    if (DrawingNotes.Notes.LinkMethods.NoteContainsBrokenChildLink(newNote.NotePreviewTip)
                        || DrawingNotes.Notes.LinkMethods.NoteContainsSuppressedChildLink(newNote.NotePreviewTip))
                    {
                        newNote.BrokenLink = true;
                    }
                }

                newNote.InitNoteOrder = initNoteOrder;

                this.Notes.Add(newNote);
                drawingNotes.Add(newNote);
                return true;
            }

            // Reached only when IDs must match and do not. The caller then tries the next saved
            // note.
            return false;
        }

        #endregion //UI Operations
    }
}

/*
 * Builds the rows of the notes list by merging a template note and a stored drawing note into one
 * NoteModel, then spreading that model's text segments across nine display slots.
 * PopulateNoteModel copies note-level data such as type, flags, GTol values and BOM links, then
 * hands the segment lists to PopulateNoteSegments. PopulateNoteSegments fills static text into
 * Seg1, Seg3, Seg5, Seg7 and Seg9 and field pick lists into Seg2, Seg4, Seg6 and Seg8, using
 * GetDefaultFieldValue and PopulateFieldList. InsertColumnSeparators puts NewColumn separator rows
 * back into Notes after those rows exist. The segment link checks are given SWCustomProps, which
 * ReadCustomProps fills, while CheckSheetsForNotes reports which stored sheets hold notes.
 */
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DrawingNotes.Models;
using DrawingNotes.Notes;
using DrawingNotes.Notes.Structures;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;

namespace DrawingNotes
{
    public partial class NotesViewModel : ViewModelBase
    {
        /// <summary>
        /// Rebuilds NewColumn separator rows from one stored sheet's note order. Each separator
        /// goes just after the first row in Notes at which every stored note listed before it has
        /// been seen among category-matched rows. A separator whose preceding notes never all
        /// appear is not inserted. Inserts happen only after the scan, and the column numbers are
        /// then recomputed.
        /// </summary>
        private void InsertColumnSeparators(SheetNotes sheetNotes)
        {
            // Counts the non-separator notes read so far, so at each separator it equals the
            // number of entries in checkBoxList.
            var i = 0;
            // IDs of separators already placed, so each separator is inserted at most once.
            var missingCatNotes = new List<string>();
            // Stored non-separator note IDs in read order, each set to true once that note is
            // found among category-matched rows; Add throws if two stored notes share an ID.
            var checkBoxList = new Dictionary<string, bool>();
            // Target index in Notes mapped to the separator row. Rows are collected here instead
            // of inserted at once because Notes is being enumerated, and changing a collection
            // during foreach throws.
            var indexedNote = new Dictionary<int, NoteModel>();
            if (sheetNotes != null)
            {
                foreach (var docNote in sheetNotes.DwgNote)
                {
                    if (docNote.NoteType != NoteTypes_e.NewColumn.ToString())
                    {
                        checkBoxList.Add(docNote.NoteID, false);
                    }
                    if (docNote.NoteType == NoteTypes_e.NewColumn.ToString())
                    {
                        // Tracks the index in Notes of the row the inner loop is on.
                        var indexOffset = 0;
                        foreach (var note in Notes)
                        {
                            if (note.CategoryMatch)
                            {
                                var match = "";
                                // Acts as a key lookup: the row's ID is marked seen if it is a
                                // stored note. Marks are never reset, so a row seen while placing
                                // one separator still counts for later ones.
                                foreach (var item in checkBoxList)
                                {
                                    if (item.Key == note.NoteId)
                                    {
                                        match = note.NoteId;
                                    }
                                }
                                if (match != "")
                                {
                                    checkBoxList[match] = true;
                                }
                                // Stays true only if each of the first i stored notes, meaning
                                // every note before this separator, is already marked. With i = 0
                                // the loop is skipped, so a separator stored first lands after the
                                // first category-matched row.
                                var moveNote = true;
                                for (var x = i - 1; x >= 0; x--)
                                {
                                    if (!checkBoxList.ElementAt(x).Value)
                                    {
                                        moveNote = false;
                                    }
                                }

                                if (docNote.NoteType == NoteTypes_e.NewColumn.ToString())
                                {
                                    if (!missingCatNotes.Contains(docNote.NoteID))
                                    {
                                        if (moveNote)
                                        {
                                            // Separator rows get no parent view model, unlike rows
                                            // from PopulateNoteModel, and take their text from the
                                            // first stored segment.
                                            var colSep = new NoteModel(iSwApp, _keepDeletedNotes, null);
                                            colSep.NoteId = docNote.NoteID;
                                            colSep.NoteType = NoteTypes_e.NewColumn;
                                            colSep.Seg1Value = docNote.TextSegment[0].SegmentValue;
                                            missingCatNotes.Add(docNote.NoteID);
                                            // The key adds one to place the separator after the
                                            // current row, and adds the count of separators placed
                                            // earlier because each one shifts later rows down.
                                            // Example: the first separator after row 2 gets key 3;
                                            // a second one after row 5 gets 5 + 1 + 1 = 7, since
                                            // row 5 has moved to index 6.
                                            indexedNote.Add(indexOffset + indexedNote.Count + 1, colSep);
                                            // Stops the walk for this separator once it is placed;
                                            // the next separator walks Notes again from the start.
                                            break;
                                        }
                                    }
                                }
                            }
                            // Counts every row, matched or not, so the value stays equal to the
                            // row's index in Notes.
                            indexOffset++;
                        }
                    }
                    if (docNote.NoteType != NoteTypes_e.NewColumn.ToString())
                    {
                        i++;
                    }
                }
            }
            // Keys already allow for earlier inserts, so each insert lands at the position worked
            // out during the scan.
            foreach (var item in indexedNote)
            {
                Notes.Insert(item.Key, item.Value);
            }

            // Runs even when sheetNotes is null, so column numbers are refreshed either way.
            UpdateColumnNums();
        }

        /// <summary>
        /// Builds one list row from a template note, a stored drawing note, or both. Template data
        /// is applied first, and drawing data then overwrites the ID, flag, sub-note and type.
        /// CategoryMatch is set only when a drawing note is given. Segment text and fields are
        /// filled last by PopulateNoteSegments.
        /// </summary>
        private NoteModel PopulateNoteModel(Note templateNote, DwgNote dwgNote, bool setChecked, bool templateDefaultNote, CharacterCasing characterCasing)
        {
            // Unlike separator rows, these rows are given this view model as their parent.
            var noteModel = new NoteModel(iSwApp, _keepDeletedNotes, this);
            noteModel.Casing = characterCasing;
            noteModel.Checked = setChecked;
            noteModel.TemplateDefaultNote = templateDefaultNote;
            List<TextSegment> templateSegments = null;
            List<TextSegment> dwgTextSegments = null;
            if (templateNote != null)
            {
                templateSegments = NoteDeserializer.GetTextSegmentListFromNote(templateNote);
                noteModel.NoteId = templateNote.NoteID;
                noteModel.IsDeleted = templateNote.Deleted;
                noteModel.FlagNote = templateNote.FlagNote;
                noteModel.SubNote = templateNote.SubNote;

                NoteTypes_e noteTypes_E;
                // Case-insensitive parse. On failure noteTypes_E holds default(NoteTypes_e), and
                // that value is still assigned; any exception from the setter is swallowed.
                Enum.TryParse(templateNote.NoteType.ToString(), true, out noteTypes_E);
                try
                {
                    noteModel.NoteType = noteTypes_E;
                }
                catch { }

                // GTol rows take their datums and offsets from the template, and editing follows
                // the _allowEditGTol setting.
                if (templateNote.NoteType == NoteTypes_e.GTol.ToString())
                {
                    noteModel.GTolVis = Visibility.Visible;
                    noteModel.Datum1 = templateNote.GTolInfo.Datum1;
                    noteModel.Datum2 = templateNote.GTolInfo.Datum2;
                    noteModel.Datum3 = templateNote.GTolInfo.Datum3;
                    noteModel.GTolxOffset = templateNote.GTolInfo.GTolxOffset;
                    noteModel.GTolyOffset = templateNote.GTolInfo.GTolyOffset;
                    noteModel.GTolEditable = _allowEditGTol;

                    noteModel.Tolerance = templateNote.GTolInfo.Tolerance;
                    // The scale data comes from the first assigned category, or null if none is
                    // assigned. An empty result keeps the template tolerance set just above.
                    var scaledTol = GTol.GetScaledTolerance(iSwApp, Categories.FirstOrDefault(x => x.IsAssigned)?.AutoScaleInfo, _logger);
                    if (scaledTol != "")
                    {
                        noteModel.Tolerance = scaledTol;
                    }

                    // Uses whichever document handle is open, the API document first and the
                    // document-manager document otherwise.
                    var isDwg = false;
                    if (_swDoc != null)
                    {
                        isDwg = General.ActiveDocIsDwg(_swDoc);
                    }
                    else
                    {
                        isDwg = General.ActiveDocIsDwg(_swDmDoc);
                    }

                    // Outside drawings this row can't be ticked, and the preview tip says why.
                    if (!isDwg)
                    {
                        noteModel.Checked = false;
                        noteModel.DisableCheckbox = true;
                        noteModel.NotePreviewTip = "General Profile notes can only be added to drawings";
                    }

                }

                // Icon visibility follows view-model settings; the same link and flag rules are
                // applied again in the drawing branch below.
                if(!linkedAnns)
                {
                    noteModel.LinkIconVisibility = Visibility.Collapsed;
                }

                if (enableFlagNotes)
                {
                    noteModel.FlagIconVisibility = Visibility.Visible;
                }

                if (EnableIndentSetting)
                {
                    noteModel.IndentIconVisibility = Visibility.Visible;
                }

                // TemplateFlagNote is set only when the template flags the note, so a false
                // template value leaves the model's own value unchanged.
                if (templateNote.FlagNote)
                {
                    noteModel.TemplateFlagNote = templateNote.FlagNote;
                }
                // CategoryIDs are copied only when the first ID is non-empty; otherwise the model
                // keeps its own value.
                if (templateNote.CategoryIDs != null)
                {
                    if (templateNote.CategoryIDs[0] != "")
                    {
                        noteModel.CategoryIDs = templateNote.CategoryIDs;
                    }
                }

            }
            // Drawing data wins over template data for the ID, flag, sub-note and note type, and
            // adds the link, numbering and BOM data that templates don't carry.
            if (dwgNote != null)
            {
                dwgTextSegments = NoteDeserializer.GetTextSegmentListFromDwgNote(dwgNote);
                // Only rows backed by a stored drawing note are marked as matched, and
                // InsertColumnSeparators places separators only next to these rows.
                noteModel.CategoryMatch = true;
                noteModel.NoteId = dwgNote.NoteID;
                noteModel.FlagNote = dwgNote.FlagNote;
                noteModel.LinkNote = dwgNote.LinkNote;
                noteModel.SubNote = dwgNote.SubNote;
                noteModel.SubNum = dwgNote.SubNum;
                noteModel.NoteNum = dwgNote.NoteNum;
                noteModel.SubNum = dwgNote.SubNum;

                if (!linkedAnns)
                {
                    noteModel.LinkIconVisibility = Visibility.Collapsed;
                }

                if (enableFlagNotes)
                {
                    noteModel.FlagIconVisibility = Visibility.Visible;
                }

                // With indenting turned off, a stored sub-note is shown as a normal note.
                if (!EnableIndentSetting)
                {
                    noteModel.SubNote = false;
                }

                NoteTypes_e noteTypes_E;
                Enum.TryParse(dwgNote.NoteType.ToString(), true, out noteTypes_E);
                try
                {
                    noteModel.NoteType = noteTypes_E;
                }
                catch { }

                // For GTol notes, the tolerance and datums are read live from the document by note
                // ID. When no datums come back, the values stored with the note are used; the
                // offsets always come from stored data.
                if (dwgNote.NoteType == NoteTypes_e.GTol.ToString())
                {
                    noteModel.GTolVis = Visibility.Visible;
                    var gdtTolerance = GTol.GetGtolTolerance(_swDoc, dwgNote.NoteID);
                    var datums = GTol.GetGtolDatums(_swDoc, dwgNote.NoteID);
                    if (datums == null)
                    {
                        noteModel.Tolerance = dwgNote.GTolInfo.Tolerance.ToString();
                        noteModel.Datum1 = dwgNote.GTolInfo.Datum1;
                        noteModel.Datum2 = dwgNote.GTolInfo.Datum2;
                        noteModel.Datum3 = dwgNote.GTolInfo.Datum3;
                    }
                    else
                    {
                        noteModel.Tolerance = gdtTolerance;
                        // Uses the first three returned datums.
                        noteModel.Datum1 = datums[0];
                        noteModel.Datum2 = datums[1];
                        noteModel.Datum3 = datums[2];
                    }

                    noteModel.GTolxOffset = dwgNote.GTolInfo.GTolxOffset;
                    noteModel.GTolyOffset = dwgNote.GTolInfo.GTolyOffset;
                    noteModel.GTolEditable = _allowEditGTol;
                }
                else if (dwgNote.NoteType == NoteTypes_e.BOM_TABLE_ITEMS.ToString())
                {
                    // If the selected category is marked missing, its ID is appended to the row's
                    // categories. This reads CategoryIDs as set from the template or by NoteModel.
                    var curCat = Categories.FirstOrDefault(x => x.CategoryID == SelectedCategoryID);
                    if (curCat != null && curCat.IsMissing)
                    {
                        var categories = noteModel.CategoryIDs.ToList();
                        categories.Add(curCat.CategoryID);
                        noteModel.CategoryIDs = categories.ToArray();
                    }

                    // Up to four BOM link items map in order to the field slots Seg2, Seg4, Seg6
                    // and Seg8. Extra items get no slot but stay in BomLinks below.
                    if (dwgNote.BomLinkItems != null)
                    {
                        if (dwgNote.BomLinkItems.Count() > 0)
                        {
                            noteModel.Seg2BomLink = dwgNote.BomLinkItems[0];
                        }
                        if (dwgNote.BomLinkItems.Count() > 1)
                        {
                            noteModel.Seg4BomLink = dwgNote.BomLinkItems[1];
                        }
                        if (dwgNote.BomLinkItems.Count() > 2)
                        {
                            noteModel.Seg6BomLink = dwgNote.BomLinkItems[2];
                        }
                        if (dwgNote.BomLinkItems.Count() > 3)
                        {
                            noteModel.Seg8BomLink = dwgNote.BomLinkItems[3];
                        }
                    }

                    // Child property links map to the same four field slots in the same order.
                    if (dwgNote.ChildPropLinks != null)
                    {
                        if (dwgNote.ChildPropLinks.Count() > 0)
                        {
                            noteModel.Seg2ChildPropLink = dwgNote.ChildPropLinks[0];
                        }
                        if (dwgNote.ChildPropLinks.Count() > 1)
                        {
                            noteModel.Seg4ChildPropLink = dwgNote.ChildPropLinks[1];
                        }
                        if (dwgNote.ChildPropLinks.Count() > 2)
                        {
                            noteModel.Seg6ChildPropLink = dwgNote.ChildPropLinks[2];
                        }
                        if (dwgNote.ChildPropLinks.Count() > 3)
                        {
                            noteModel.Seg8ChildPropLink = dwgNote.ChildPropLinks[3];
                        }
                    }
                }
                // The full lists are kept for every note type, not only for BOM table notes.
                if (dwgNote.BomLinkItems != null)
                {
                    noteModel.BomLinks = dwgNote.BomLinkItems.ToList();
                }
                if (dwgNote.ChildPropLinks != null)
                {
                    noteModel.ChildPropLinks = dwgNote.ChildPropLinks.ToList();
                }

            }

            // Runs last, so a broken property link found in the segments can untick the row after
            // the flags above are set.
            PopulateNoteSegments(templateSegments, dwgTextSegments, ref noteModel);

            return noteModel;
        }

        /// <summary>
        /// Spreads segments across the model's nine slots. Even slots take static text, odd slots
        /// take field values with pick lists. Which list supplies values, and how many segments are
        /// read, depends on _updateExistingTemplateNotes and on whether the drawing and template
        /// agree on their optional segments.
        /// </summary>
        private void PopulateNoteSegments(List<TextSegment> templateSegments, List<TextSegment> dwgTextSegments, ref NoteModel noteModel)
        {
            // Defaults to the template list, so with no drawing note the dwgSegment values below
            // are really template segments.
            var segments = templateSegments;
            var segmentCount = 0;
            var editableSegCount = 0;

            if (templateSegments != null)
            {
                segmentCount = templateSegments.Count;
                // Counts the segments flagged Optional, which is the only measure compared against
                // the drawing note below.
                editableSegCount = templateSegments.Where(x => x.Optional).Count();
            }

            if (dwgTextSegments != null)
            {
                segments = dwgTextSegments;
                // The drawing's own segment count is used only when not updating from templates
                // and both lists have the same number of optional segments. Example: template of 5
                // with 2 optional, drawing of 7 with 2 optional, gives 7; if the drawing has 3
                // optional, 5 is used.
                if (!_updateExistingTemplateNotes)
                {
                    //additional logic to check if dwg note doesn't have editable segments
                    var editableSegCountDwg = dwgTextSegments.Where(x => x.Optional).Count();
                    if (editableSegCountDwg == editableSegCount)
                    {
                        segmentCount = dwgTextSegments.Count;
                    }
                }
            }

            // Without a template, all segments are joined into Seg1 as plain text, each prefixed
            // by a space.
            if (templateSegments == null)
            {
                foreach (var segment in segments)
                {
                    // Example: segments "A" and "B" append " A" then " A B" to what Seg1Value
                    // held; a null start acts as empty.
                    noteModel.Seg1Value += " " + segment.SegmentValue;
                    // Unless numbering is preserved, the row becomes a fixed Custom note that is
                    // always ticked.
                    if (!_preserveNumbering)
                    {
                        noteModel.NoteType = NoteTypes_e.Custom;
                        noteModel.DisableCheckbox = true;
                        noteModel.Checked = true;
                    }
                }
            }
            else
            {
                // Becomes 1 after the first FIXED segment at an even index and is never reset, so
                // all later segments move one slot along.
                var offset = 0;

                // Indices past the end of either list leave that side's segment null. The
                // template's segment type wins over the drawing's when both exist.
                for (int index = 0; index < segmentCount; index++)
                {
                    //set segment type in case template doesn't have for some reason
                    var segmentType = SegmentTypes_e.Static.ToString();
                    TextSegment dwgSegment = null;
                    if (segments.Count >= (index + 1))
                    {
                        dwgSegment = segments[index];
                        segmentType = dwgSegment.SegmentType;
                    }

                    TextSegment templateSegment = null;
                    if (templateSegments.Count >= (index + 1))
                    {
                        templateSegment = templateSegments[index];
                        segmentType = templateSegment.SegmentType;
                    }

                    int result;
                    // result is index modulo 2, so FIXED is checked only at even indices, the
                    // static-text positions.
                    Math.DivRem(index, 2, out result);
                    if (result == 0)
                    {
                        //Set offset in case is fixed value
                        if (segmentType == SegmentTypes_e.FIXED.ToString())
                        {
                            // Example: FIXED at index 0 sends it to case 1, a field slot, index 1
                            // to case 2, and so on. A segment reaching index + offset = 9 matches
                            // no case and is dropped.
                            offset = 1;
                        }
                    }
                    // Holds the segment's own value, which is compared against the pick list
                    // later. With no drawing list this is the template value.
                    string dwgFieldValue = null;

                    FieldItem[] fields = null;
                    if (dwgSegment != null)
                    {
                        dwgFieldValue = dwgSegment.SegmentValue;
                        // With only a drawing segment, its value becomes a one-item field list; a
                        // template segment's FieldItem list replaces it below.
                        fields = new[] { new FieldItem() { ItemValue = dwgSegment.SegmentValue } };
                    }
                    if (templateSegment != null)
                    {
                        fields = templateSegment.FieldItem;
                    }
                    // Cases 0, 2, 4, 6 and 8 fill Seg1, Seg3, Seg5, Seg7 and Seg9 as static text;
                    // cases 1, 3, 5 and 7 fill Seg2, Seg4, Seg6 and Seg8 as fields.
                    switch (index + offset)
                    {
                        case 0:
                            // Visibility is taken from the raw segment value before the template
                            // or drawing text is chosen.
                            if(dwgSegment.SegmentValue != "")
                            {
                                noteModel.Seg1Vis = Visibility.Visible;
                            }
                            // When updating from templates the template's text replaces the stored
                            // text; otherwise the stored text is kept.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg1Value = templateSegment.SegmentValue;
                            }
                            else
                            {
                                noteModel.Seg1Value = dwgSegment.SegmentValue;
                            }
                            // break link for notes with custom props that don't exist anymore
                            if (_swDoc != null)
                            {
                                // In non-drawing documents $PRPSHEET is rewritten to $PRP before
                                // links are parsed, so both forms are checked the same way.
                                if (!General.ActiveDocIsDwg(_swDoc))
                                {
                                    if (noteModel.Seg1Value != null)
                                    {
                                        noteModel.Seg1Value = noteModel.Seg1Value.Replace("$PRPSHEET", "$PRP");
                                    }
                                }
                                // Any linked property not in the document unticks the row and
                                // marks the link as broken. The check runs only when the API
                                // document is open.
                                var seg1CustomPropLinks = LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, noteModel.Seg1Value);

                                if (seg1CustomPropLinks.Count > 0)
                                {
                                    foreach (var prop in seg1CustomPropLinks)
                                    {
                                        if (!prop.PropExists)
                                        {
                                            noteModel.Checked = false;
                                            noteModel.BrokenLink = true;
                                        }
                                    }
                                }
                            }

                            break;
                        case 1:
                            // Optional and editable flags follow the template when updating, and
                            // otherwise the drawing segment when there is one.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg2Optional = templateSegment.Optional;
                                noteModel.Seg2UserEdit = templateSegment.Editable;
                            }
                            else
                            {
                                noteModel.Seg2Optional = dwgSegment != null
                                    ? dwgSegment.Optional
                                    : templateSegment.Optional;

                                noteModel.Seg2UserEdit = dwgSegment != null
                                    ? dwgSegment.Editable
                                    : templateSegment.Editable;
                            }


                            if (fields != null)
                            {
                                // A default field value is used only when there is no drawing note
                                // at all. A stored value then replaces it below.
                                if (dwgTextSegments == null)
                                {
                                    noteModel.Seg2Value = GetDefaultFieldValue(fields);
                                }

                                // A pick list is built only when a template exists, so
                                // drawing-only rows have no list and show this field only if it is
                                // user-editable.
                                if (templateSegments != null)
                                {
                                    noteModel.Seg2List = PopulateFieldList(fields, dwgFieldValue, noteModel.Seg2Optional);
                                }
                            }
                            var seg2fieldCount = 0;
                            var seg2Match = false;
                            // seg2Match records whether the current value is still among the pick
                            // list choices.
                            if (noteModel.Seg2List != null)
                            {
                                seg2fieldCount = noteModel.Seg2List.Count;
                                seg2Match = noteModel.Seg2List.Contains(dwgFieldValue);
                            }

                            // A stored value is kept if it is still a choice, if the field is
                            // user-editable, or if clearing is turned off. This slot needs only a
                            // non-null value, while slots 4, 6 and 8 also skip empty strings.
                            if (dwgFieldValue != null)
                            {
                                if (seg2Match || noteModel.Seg2UserEdit || _clearDeletedFieldSelection == false)
                                {
                                    noteModel.Seg2Value = dwgFieldValue;
                                }
                                else if (_clearDeletedFieldSelection == true && noteModel.Seg2List.Contains(dwgFieldValue) == false)
                                {
                                    // The value is dropped and _fieldValueRemoved is raised for
                                    // the caller. The slot keeps any default set above.
                                    _fieldValueRemoved = true;
                                }
                            }

                            // An optional list always has its leading empty choice, so optional
                            // fields with a list are always shown.
                            if (seg2fieldCount > 0 || noteModel.Seg2UserEdit)
                            {
                                noteModel.Seg2Vis = Visibility.Visible;
                                noteModel.Seg2WidthMin = 100;
                                noteModel.Seg2WidthMax = MAX_SEG_WIDTH;
                            }
                            break;
                        // Seg3 follows the same text rules as Seg1, but is shown only when the
                        // chosen text is non-empty, and gets a maximum width.
                        case 2:
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg3Value = templateSegment.SegmentValue;
                            }
                            else
                            {
                                noteModel.Seg3Value = dwgSegment.SegmentValue;
                            }
                            if (noteModel.Seg3Value != null && noteModel.Seg3Value != "")
                            {
                                noteModel.Seg3Vis = Visibility.Visible;
                                noteModel.Seg3WidthMax = MAX_SEG_WIDTH;
                            }
                            if (_swDoc != null)
                            {
                                // correct for $PRPSHEET before checking for broken links
                                if (!General.ActiveDocIsDwg(_swDoc))
                                {
                                    if (noteModel.Seg3Value != null)
                                    {
                                        noteModel.Seg3Value = noteModel.Seg3Value.Replace("$PRPSHEET", "$PRP");
                                    }
                                }
                                // Broken links in Seg3 untick the row the same way as in Seg1.
                                var seg3CustomPropLinks = LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, noteModel.Seg3Value);

                                if (seg3CustomPropLinks.Count > 0)
                                {
                                    foreach (var prop in seg3CustomPropLinks)
                                    {
                                        if (!prop.PropExists)
                                        {
                                            noteModel.Checked = false;
                                            noteModel.BrokenLink = true;
                                        }
                                    }
                                }
                            }

                            break;
                        case 3:
                            // Seg4 follows the Seg2 rules for flags, defaults, pick list and
                            // visibility.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg4Optional = templateSegment.Optional;
                                noteModel.Seg4UserEdit = templateSegment.Editable;
                            }
                            else
                            {
                                noteModel.Seg4Optional = dwgSegment != null
                                    ? dwgSegment.Optional : templateSegment.Optional;

                                noteModel.Seg4UserEdit = dwgSegment != null
                                    ? dwgSegment.Editable : templateSegment.Editable;
                            }

                            if (fields != null)
                            {
                                if (dwgTextSegments == null)
                                {
                                    noteModel.Seg4Value = GetDefaultFieldValue(fields);
                                }
                                if (templateSegments != null)
                                {
                                    noteModel.Seg4List = PopulateFieldList(fields, dwgFieldValue, noteModel.Seg4Optional);
                                }
                            }

                            var seg4fieldCount = 0;
                            var seg4Match = false;
                            if (noteModel.Seg4List != null)
                            {
                                seg4fieldCount = noteModel.Seg4List.Count;
                                seg4Match = noteModel.Seg4List.Contains(dwgFieldValue);
                            }
                            // Unlike Seg2, an empty stored value is ignored here, leaving the
                            // default or list value in place.
                            if (dwgFieldValue != null && dwgFieldValue != "")
                            {
                                if (seg4Match || noteModel.Seg4UserEdit || _clearDeletedFieldSelection == false)
                                {
                                    noteModel.Seg4Value = dwgFieldValue;
                                }
                                else if (_clearDeletedFieldSelection == true && noteModel.Seg4List.Contains(dwgFieldValue) == false)
                                {
                                    _fieldValueRemoved = true;
                                }
                            }

                            if (seg4fieldCount > 0 || noteModel.Seg4UserEdit)
                            {
                                noteModel.Seg4Vis = Visibility.Visible;
                                noteModel.Seg4WidthMin = 100;
                                noteModel.Seg4WidthMax = MAX_SEG_WIDTH;
                            }
                            break;
                        case 4:
                            // Seg5 follows the Seg3 rules: the text source, visibility when
                            // non-empty, the $PRPSHEET rewrite and the broken-link check.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg5Value = templateSegment.SegmentValue;
                            }
                            else
                            {
                                noteModel.Seg5Value = dwgSegment.SegmentValue;
                            }
                            if (noteModel.Seg5Value != null && noteModel.Seg5Value != "")
                            {
                                noteModel.Seg5Vis = Visibility.Visible;
                                noteModel.Seg5WidthMax = MAX_SEG_WIDTH;
                            }
                            if (_swDoc != null)
                            {

                                // correct for $PRPSHEET before checking for broken links
                                if (!General.ActiveDocIsDwg(_swDoc))
                                {
                                    if (noteModel.Seg5Value != null)
                                    {
                                        noteModel.Seg5Value = noteModel.Seg5Value.Replace("$PRPSHEET", "$PRP");
                                    }
                                }
                                var seg5CustomPropLinks = LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, noteModel.Seg5Value);

                                if (seg5CustomPropLinks.Count > 0)
                                {
                                    foreach (var prop in seg5CustomPropLinks)
                                    {
                                        if (!prop.PropExists)
                                        {
                                            noteModel.Checked = false;
                                            noteModel.BrokenLink = true;
                                        }
                                    }
                                }
                            }
                            break;
                        case 5:
                            // Seg6 follows the Seg4 rules, including skipping an empty stored
                            // value.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg6Optional = templateSegment.Optional;
                                noteModel.Seg6UserEdit = templateSegment.Editable;
                            }
                            else
                            {
                                noteModel.Seg6Optional = dwgSegment != null
                                    ? dwgSegment.Optional
                                    : templateSegment.Optional;

                                noteModel.Seg6UserEdit = dwgSegment != null
                                    ? dwgSegment.Editable
                                    : templateSegment.Editable;
                            }
                            if (fields != null)
                            {
                                if (dwgTextSegments == null)
                                {
                                    noteModel.Seg6Value = GetDefaultFieldValue(fields);
                                }
                                if (templateSegments != null)
                                {
                                    noteModel.Seg6List = PopulateFieldList(fields, dwgFieldValue, noteModel.Seg6Optional);
                                }
                            }

                            var seg6fieldCount = 0;
                            var seg6Match = false;
                            if (noteModel.Seg6List != null)
                            {
                                seg6fieldCount = noteModel.Seg6List.Count;
                                seg6Match = noteModel.Seg6List.Contains(dwgFieldValue);
                            }
                            if (dwgFieldValue != null && dwgFieldValue != "")
                            {
                                if (seg6Match || noteModel.Seg6UserEdit || _clearDeletedFieldSelection == false)
                                {
                                    noteModel.Seg6Value = dwgFieldValue;
                                }
                                else if (_clearDeletedFieldSelection == true && noteModel.Seg6List.Contains(dwgFieldValue) == false)
                                {
                                    _fieldValueRemoved = true;
                                }
                            }

                            if (seg6fieldCount > 0 || noteModel.Seg6UserEdit)
                            {
                                noteModel.Seg6Vis = Visibility.Visible;
                                noteModel.Seg6WidthMin = 100;
                                noteModel.Seg6WidthMax = MAX_SEG_WIDTH;
                            }
                            break;
                        case 6:
                            // Seg7 follows the Seg3 rules.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg7Value = templateSegment.SegmentValue;
                            }
                            else
                            {
                                noteModel.Seg7Value = dwgSegment.SegmentValue;
                            }
                            if (noteModel.Seg7Value != null && noteModel.Seg7Value != "")
                            {
                                noteModel.Seg7Vis = Visibility.Visible;
                                noteModel.Seg7WidthMax = MAX_SEG_WIDTH;
                            }
                            if (_swDoc != null)
                            {

                                // correct for $PRPSHEET before checking for broken links
                                if (!General.ActiveDocIsDwg(_swDoc))
                                {
                                    if (noteModel.Seg7Value != null)
                                    {
                                        noteModel.Seg7Value = noteModel.Seg7Value.Replace("$PRPSHEET", "$PRP");
                                    }
                                }
                                var seg7CustomPropLinks = LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, noteModel.Seg7Value);

                                if (seg7CustomPropLinks.Count > 0)
                                {
                                    foreach (var prop in seg7CustomPropLinks)
                                    {
                                        if (!prop.PropExists)
                                        {
                                            noteModel.Checked = false;
                                            noteModel.BrokenLink = true;
                                        }
                                    }
                                }
                            }
                            break;
                        case 7:
                            // Seg8 follows the Seg4 rules and is the last field slot.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg8Optional = templateSegment.Optional;
                                noteModel.Seg8UserEdit = templateSegment.Editable;
                            }
                            else
                            {
                                noteModel.Seg8Optional = dwgSegment != null
                                    ? dwgSegment.Optional
                                    : templateSegment.Optional;

                                noteModel.Seg8UserEdit = dwgSegment != null
                                    ? dwgSegment.Editable
                                    : templateSegment.Editable;
                            }
                            if (fields != null)
                            {
                                if (dwgTextSegments == null)
                                {
                                    noteModel.Seg8Value = GetDefaultFieldValue(fields);
                                }
                                if (templateSegments != null)
                                {
                                    noteModel.Seg8List = PopulateFieldList(fields, dwgFieldValue, noteModel.Seg8Optional);
                                }
                            }

                            var seg8fieldCount = 0;
                            var seg8Match = false;
                            if (noteModel.Seg8List != null)
                            {
                                seg8fieldCount = noteModel.Seg8List.Count;
                                seg8Match = noteModel.Seg8List.Contains(dwgFieldValue);
                            }
                            if (dwgFieldValue != null && dwgFieldValue != "")
                            {
                                if (seg8Match || noteModel.Seg8UserEdit || _clearDeletedFieldSelection == false)
                                {
                                    noteModel.Seg8Value = dwgFieldValue;
                                }
                                else if (_clearDeletedFieldSelection == true && noteModel.Seg8List.Contains(dwgFieldValue) == false)
                                {
                                    _fieldValueRemoved = true;
                                }
                            }

                            if (seg8fieldCount > 0 || noteModel.Seg8UserEdit)
                            {
                                noteModel.Seg8Vis = Visibility.Visible;
                                noteModel.Seg8WidthMin = 100;
                                noteModel.Seg8WidthMax = MAX_SEG_WIDTH;
                            }
                            break;
                        case 8:
                            // Seg9 is the last slot. Segments whose index plus offset lands past
                            // it are not shown.
                            if (_updateExistingTemplateNotes)
                            {
                                noteModel.Seg9Value = templateSegment.SegmentValue;
                            }
                            else
                            {
                                noteModel.Seg9Value = dwgSegment.SegmentValue;
                            }
                            if (noteModel.Seg9Value != null && noteModel.Seg9Value != "")
                            {
                                noteModel.Seg9Vis = Visibility.Visible;
                                noteModel.Seg9WidthMax = MAX_SEG_WIDTH;
                            }
                            if (_swDoc != null)
                            {

                                // correct for $PRPSHEET before checking for broken links
                                if (!General.ActiveDocIsDwg(_swDoc))
                                {
                                    if (noteModel.Seg9Value != null)
                                    {
                                        noteModel.Seg9Value = noteModel.Seg9Value.Replace("$PRPSHEET", "$PRP");
                                    }
                                }
                                var seg9CustomPropLinks = LinkMethods.ParseCustomPropertyLinks(_swDoc, SWCustomProps, noteModel.Seg9Value);

                                if (seg9CustomPropLinks.Count > 0)
                                {
                                    foreach (var prop in seg9CustomPropLinks)
                                    {
                                        if (!prop.PropExists)
                                        {
                                            noteModel.Checked = false;
                                            noteModel.BrokenLink = true;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the last item flagged Default, or null if none is flagged or the
        /// array is null. Example: defaults on the first and third items return the third.
        /// </summary>
        private string GetDefaultFieldValue(FieldItem[] fieldItems)
        {
            string fieldValue = null;
            if (fieldItems != null)
            {
                // The loop does not stop at the first match, so a later default overrides an
                // earlier one.
                foreach (var fieldItem in fieldItems)
                {
                    if (fieldItem.Default)
                    {
                        fieldValue = fieldItem.ItemValue;
                    }
                }
            }

            // correct for $PRPSHEET before checking for broken links
            if (!General.ActiveDocIsDwg(_swDoc))
            {
                if (fieldValue != null)
                {
                    fieldValue = fieldValue.Replace("$PRPSHEET", "$PRP");
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Builds a slot's pick list in order: an empty choice if the field is optional, then each
        /// template item, then the stored drawing value if it is not already listed and clearing is
        /// off. Example: items A and B, optional, stored C, clearing off, gives "", A, B, C. With
        /// clearing on it gives "", A, B, and the caller raises _fieldValueRemoved.
        /// </summary>
        private ObservableCollection<string> PopulateFieldList(FieldItem[] fieldItems, string dwgFieldValue, bool isOptional)
        {
            var fieldList = new ObservableCollection<string>();

            // The empty entry lets an optional field be left blank.
            if (isOptional)
            {
                if (!fieldList.Contains(""))
                {
                    fieldList.Add("");
                }
            }

            if (fieldItems != null)
            {
                foreach (var fieldItem in fieldItems)
                {
                    var fieldValue = fieldItem.ItemValue;

                    // correct for $PRPSHEET before checking for broken links
                    if (!General.ActiveDocIsDwg(_swDoc))
                    {
                        // Items are rewritten the same way as default values, so a rewritten
                        // stored value can still match them.
                        fieldValue = fieldValue.Replace("$PRPSHEET", "$PRP");
                    }

                    fieldList.Add(fieldValue);
                }
            }
            // The Contains check runs on the value as stored, before any rewrite below.
            if (dwgFieldValue != null)
            {
                if (!fieldList.Contains(dwgFieldValue))
                {
                    if (_clearDeletedFieldSelection == false)
                    {
                        // correct for $PRPSHEET before re-inserting values from dwg
                        if (General.ActiveDocIsDwg(_swDoc))
                        {
                            // This rewrite runs when the active document is a drawing.
                            dwgFieldValue = dwgFieldValue.Replace("$PRPSHEET", "$PRP");
                        }

                        fieldList.Add(dwgFieldValue);
                    }
                }
            }

            return fieldList;
        }

        /// <summary>
        /// Maps each sheet that holds stored notes to true. Pending notes are keyed "&lt;prefix&gt;
        /// n*" for the block stored under index -n when returnPendingNotes is set. Otherwise positive
        /// sheet indices are keyed by number, and index 0 by annotation view name. Other indices are
        /// skipped. A read failure yields an empty map.
        /// </summary>
        private Dictionary<string, bool> CheckSheetsForNotes(bool returnPendingNotes)
        {
            // Stays null if reading fails, which yields an empty map.
            AllDwgNotes dwgNotes = null;
            var checkBoxList = new Dictionary<string, bool>();

            try
            {
                // _xmlNotes is passed by ref, so the read can replace the cached XML.
                dwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(_swDoc, ref _xmlNotes, _logger, true, _swDmDoc);
            }
            catch (Exception)
            {

            }

            if (dwgNotes != null && dwgNotes.SheetNotes != null)
            {
                // Populate checkbox dictionary to indicate sheets with notes
                foreach (var sheet in dwgNotes.SheetNotes)
                {
                    if (sheet.DwgNote != null)
                    {
                        string sheetNameOrIndex = "";
                        // Pending mode reports only negative indices; normal mode reports only
                        // zero and positive ones, and the other side is left as an empty key and
                        // skipped.
                        if (returnPendingNotes)
                        {
                            //pending notes are indicated by a negative sheet index
                            if(sheet.NoteHeader.SheetIndex < 0)
                            {
                                // Example: the block stored under -2 with prefix P gives "P 2*".
                                sheetNameOrIndex = string.Format("{0} {1}" + '*', STANDALONE_PENDING_PREFIX,-sheet.NoteHeader.SheetIndex);
                            }
                        }
                        else
                        {
                            if (sheet.NoteHeader.SheetIndex > 0)
                            {
                                // Example: a block stored under index 3 is keyed "3".
                                sheetNameOrIndex = sheet.NoteHeader.SheetIndex.ToString();
                            }
                            else if (sheet.NoteHeader.SheetIndex == 0)
                            {
                                sheetNameOrIndex = sheet.NoteHeader.AnnotationViewName;
                            }
                        }

                        // Add throws if two blocks produce the same key, such as two index-0
                        // blocks with the same view name.
                        if(sheetNameOrIndex != "")
                        {
                            checkBoxList.Add(sheetNameOrIndex, false);
                            // An array length is never below zero, so every sheet with a non-null
                            // note array is set to true, even an empty one.
                            if(sheet.DwgNote.Length > -1)
                            {
                                checkBoxList[sheetNameOrIndex] = true;
                            }
                        }

                    }
                }
            }
            return checkBoxList;
        }

        /// <summary>
        /// Appends the document's custom properties to SWCustomProps, which the segment link checks
        /// are given. It reads from the API document when one is open and from the document-manager
        /// document otherwise.
        /// </summary>
        private void ReadCustomProps()
        {
            ObservableCollection<ContextMenuModel> documentCustomProp = null;
            if(_swDoc != null)
            {
                documentCustomProp = General.GetCustomProperties(_swDoc);
            }
            else
            {
                documentCustomProp = General.GetCustomProperties(_swDmDoc);
            }

            // Existing entries are kept, since nothing here clears SWCustomProps first; a null
            // result adds nothing.
            if (documentCustomProp != null)
            {
                foreach (var prop in documentCustomProp)
                {
                    SWCustomProps.Add(prop);
                }
            }
        }
    }
}

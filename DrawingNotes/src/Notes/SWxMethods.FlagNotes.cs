using System;
using System.Windows;
using System.Collections.Generic;
using DrawingNotes.Models;
using System.Collections.ObjectModel;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DrawingNotes.Notes
{
    public static partial class SWxMethods
    {
 
        #region Flag Note Methods

        /// <summary>
        /// Removes the linked note annotation from the document.
        /// </summary>
        /// <param name="swNote">Currently selected note to delete</param>
        /// <param name="swDoc">Active document || DrawingDoc or ModelDoc2</param>
        /// <param name="noteNumToRemove">Note number of the annotation, if any</param>
        /// <param name="unusedNoteFlagIDs">List of ID's of flag notes that return 0 linked annotations</param>
        /// <param name="removeAll">Set to true when this function is called after when deleting a flag note</param>
        /// <param name="keepUnused">Set to true if unused property is checked</param>
        /// <param name="swNextNote">Provide a dummy note for this function when the currently selected swNote is set to null. It is needed in case the removeLink function is iterating through and performing a task.</param>
        static void RemoveFlagAnnotation(SolidWorks.Interop.sldworks.Note swNote, SolidWorks.Interop.sldworks.ModelDoc2 swDoc, string noteNumToRemove, List<string> unusedNoteFlagIDs, bool removeAll, bool keepUnused, ref SolidWorks.Interop.sldworks.Note swNextNote)
        {
            bool removeThisNote = false;
            // The name holds the flag-note ID and the tag holds number;prefix;suffix, so the note
            // is matched by ID, by removeAll or by its number.
            LinkedAnnInfo linkedAnnInfo = GetLinkedAnnInfoFromTag(swNote.GetName(), swNote.GetText(), swNote.TagName);

            if (unusedNoteFlagIDs != null)
            {
                if (unusedNoteFlagIDs.Contains(linkedAnnInfo.noteID))
                {
                    removeThisNote = true;
                }
            }

            if (removeAll == true)
            {
                removeThisNote = true;
            }
                                  

            // noteNumToRemove must carry the trailing dot to match, because
            // GetLinkedAnnInfoFromTag always adds one to noteNum.
            if (linkedAnnInfo.noteNum == noteNumToRemove)
            {
                removeThisNote = true;
            }
            
            if (removeThisNote)
            {
                SolidWorks.Interop.sldworks.Annotation swAnn = swNote.GetAnnotation();
               
                if (keepUnused == false)
                {
                    swAnn.Select(false);
                    // Take the next note before the delete, so a caller walking the note list can
                    // carry on from swNextNote once this note is gone.
                    swNextNote = swNote.GetNext();
                    swNote = null;
                    // EditDelete removes whatever is selected, which is only this annotation
                    // because Select(false) cleared the rest of the selection.
                    swDoc.EditDelete();
                }
                else
                {
                    // With keepUnused the annotation stays in the document and only its visibility
                    // changes, so it still counts in CountNoteLinkOrFlagAnnotations.
                    swAnn.Visible = 3;
                    swDoc.GraphicsRedraw2();                    
                }

            }

        } 
     
        /// <summary>
        /// Count how many annotations are linked to corresponding flag note id. For Flag Notes, 1 will be the minimum.
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="noteID"></param>
        /// <returns></returns>
        public static int CountNoteLinkOrFlagAnnotations(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, string noteID)
        {
            int annCount = 0;
            SolidWorks.Interop.sldworks.Note swNote = null;

            if (ActiveDocIsDwg(swDoc))
            {
                SolidWorks.Interop.sldworks.DrawingDoc swDraw = (SolidWorks.Interop.sldworks.DrawingDoc)swDoc;

                SolidWorks.Interop.sldworks.View swView;
                swView = swDraw.GetFirstView();
                swView = swDraw.GetFirstView(); //Sheet

                if (swView != null)
                {
                    do //Views
                    {
                        swNote = swView.GetFirstNote();
                        if (swNote != null)
                        {                          
                            do //Notes
                            {
                                string annName = swNote.GetName();

                                // Contains on the ID, not equality, because the name is
                                // FLAGANNOTATIONNAME + flagNoteID + ";" + a per-annotation ID.
                                if (annName.Contains(FLAGANNOTATIONNAME) && annName.Contains(noteID))
                                {
                                    annCount++;
                                    
                                }

                                swNote = swNote.GetNext();

                            } while (swNote != null);
                        }

                        swView = swView.GetNextView();

                    } while (swView != null);
                   
                }
              
            }
            else
            {
                // Outside a drawing, annotations are read through the extension because a part or
                // assembly has no views to walk.
                var swAnns = swDoc.Extension.GetAnnotations();

                //Prevent a crash if Task Manager is active.
                if (swAnns != null)
                {
                    foreach (SolidWorks.Interop.sldworks.Annotation swAnno in swAnns)
                    {
                        // Only note annotations carry the flag name, so other annotation kinds are
                        // skipped before GetSpecificAnnotation is cast to a Note.
                        if (swAnno.GetType() == (int)swAnnotationType_e.swNote) //Type note
                        {
                            swNote = swAnno.GetSpecificAnnotation();

                            SolidWorks.Interop.sldworks.AnnotationView swAView = swAnno.AnnotationView;
                            SolidWorks.Interop.sldworks.Feature swFeature = (SolidWorks.Interop.sldworks.Feature)swAView;

                            string annName = swNote.GetName();

                            if (annName.Contains(FLAGANNOTATIONNAME) && annName.Contains(noteID))
                            {
                                annCount++;

                            }
                        }

                    }
                }

            }


            return annCount;
        }
                
        //Flag notes keep annotations at the same location using this method.
        public static void ShowFlagPMP(ObservableCollection<DrawingNotes.Models.NoteModel> Notes, int newFlagIndex, FlagNotePMP flagNotePMP, bool flagNotesEnabled, string annotationViewName = "")
        {
            // Only checked rows that match the category reach the chooser; flag notes are listed
            // when flag notes are enabled, link notes only when they are not.
            List<DrawingNotes.Models.NoteModel> filteredNotes = new List<NoteModel>();
            
            foreach (NoteModel row in Notes)
            {
                if (row != null && row.CategoryMatch && row.Checked)
                {
                    if (row.FlagNote && flagNotesEnabled != false && row.Checked)
                    {
                        row.NoteText = ReturnFlagNotePMPDisplayText(row);                     
                        filteredNotes.Add(row);
                    }
                    else if (row.LinkNote && flagNotesEnabled == false)
                    {
                        row.NoteText = ReturnFlagNotePMPDisplayText(row);
                        filteredNotes.Add(row);
                    }
                }
            }
            
            flagNotePMP.SetFlagNotes(filteredNotes, newFlagIndex, annotationViewName);
            flagNotePMP.Show();
        }

        /// <summary>
        /// Builds the short chooser text: Seg1Value first, or Seg2Value when Seg1Value is empty,
        /// cut to 40 characters. "..." is added when the text was cut or when a later segment holds
        /// more text. A 50-character Seg1Value shows its first 40 characters plus "...".
        /// </summary>
        static string ReturnFlagNotePMPDisplayText(NoteModel note)
        {
            string noteText = "";
            int shortNoteLength = 40;
            // Seg1Value and Seg2Value are compared with "" and read for Length without a null
            // check, so neither may be null here.
            noteText = note.Seg1Value;

            if (noteText == "")
            {
                noteText = note.Seg2Value;

                if (noteText.Length > shortNoteLength)
                {
                    noteText = noteText.Substring(0, shortNoteLength) + "...";
                }
                else
                {
                    if ((note.Seg3Value != ""  && note.Seg3Value != null)||
                        (note.Seg4Value != "" && note.Seg4Value != null))
                    {
                        noteText += "...";
                    }
                }
            }
            else 
            {
                if (noteText.Length > shortNoteLength)
                {
                    noteText = noteText.Substring(0, shortNoteLength) + "...";
                }
                else
                {
                    if (note.Seg2Value != "" && note.Seg2Value != null)
                    {
                        noteText += "...";
                    }
                }
            }

            return noteText;
        }

        /// <summary>
        /// Create a flag style note annotation. 
        /// </summary>
        /// <param name="swDoc">The active document || DrawingDoc or ModelDoc2</param>
        /// <param name="flagStyle">Optional flag style balloon from application settings.</param>
        /// <param name="noteNum">The note number.</param>
        /// <param name="noteText">The note text to show in the balloon.</param>
        public static void InsertNoteFlagAnnotation(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, 
            SolidWorks.Interop.swconst.swBalloonStyle_e flagStyle, string noteNum,  string flagNoteID, string annotationViewName = "", bool omitBalloon = false, 
            string notePrefix = "", string noteSuffix ="")
        {
            //Place a note in inside the annotation view.
            SolidWorks.Interop.sldworks.Note swNote = swDoc.InsertNote(noteNum);
            
            //Generate ID used to identify each note uniquely and show chooser pmp for the corresponding flag note.
            string idForFlag = DrawingNotesXML.NoteSerializer.GenerateID();

            //Set the note name so that flag notes can identify and count how many corresponding note links there are.
            swNote.SetName(FLAGANNOTATIONNAME + flagNoteID +";"+ idForFlag);
            // The name has the form FLAGANNOTATIONNAME + flagNoteID + ";" + the new ID.
            // GetLinkedAnnInfoFromTag splits it on ';' to recover the flag-note ID.
            string annName = swNote.GetName();
            //Check Settings for Flag Note
            if (!omitBalloon)
            {                
                //flagStyle will be determined by application settings.
                swNote.SetBalloon((int)flagStyle, 2);              
            }
            else
            {
                // This will set the name of the new note to show for Note Links.
                swNote.SetText(GetLinkedAnnText(noteNum, notePrefix, noteSuffix));
                // The tag keeps number;prefix;suffix apart so they can be read back separately,
                // because the shown text joins them with spaces.
                swNote.TagName = GetLinkedAnnTagName(noteNum, notePrefix, noteSuffix);
            }

            //Get the new annotation object. Should be able to set a leader type at this point.
            SolidWorks.Interop.sldworks.Annotation swAnno = swNote.GetAnnotation();
            
            if (swAnno != null)
            {                
                // The annotation exists only after InsertNote, so the leader can be set only from
                // this point.
                swAnno.SetLeader3(2, 0, true, false, false, false);

                // An empty name leaves the note in the annotation view where InsertNote placed it.
                if (annotationViewName != "")
                {
                    dynamic swAnnotationViews = swDoc.Extension.AnnotationViews;
                    string[] swModelList = GetAnnotationViewList(swDoc);

                    foreach (AnnotationView swAnnoView in swAnnotationViews)
                    {
                        SolidWorks.Interop.sldworks.Feature swFeature = (SolidWorks.Interop.sldworks.Feature)swAnnoView;

                        //annotationViewName will always be drawing sheet name in a drawing.
                        if (swFeature.Name == annotationViewName)
                        {
                            Annotation[] annotations = { swAnno };
                            swAnnoView.MoveAnnotations(annotations);
                            break;
                        }
                                                                      
                    }                                                      
                    
                }

                // GetPosition returns x, y, z; each is moved by 0.025 so the new note does not sit
                // exactly over the spot it was placed at.
                var placement = swAnno.GetPosition();
                
                //Slightly update the position to show note in new annotation view.
                if (placement != null)
                {
                    swAnno.SetPosition2(placement[0] + 0.025, placement[1] + 0.025, placement[2] - 0.025);
                }

            }


                               
        }

        /// <summary>
        /// Returns a solidworks anotation style using application settings string value.
        /// </summary>
        /// <param name="flagStyle"></param>
        /// <returns></returns>
        public static SolidWorks.Interop.swconst.swBalloonStyle_e GetFlagNoteStyle(string flagStyle)
        {
            // Any setting string not listed below gives swBS_None.
            SolidWorks.Interop.swconst.swBalloonStyle_e style = SolidWorks.Interop.swconst.swBalloonStyle_e.swBS_None;

            switch (flagStyle)
            {
                case FLAG_STYLE_CIRCLE:
                    style = SolidWorks.Interop.swconst.swBalloonStyle_e.swBS_Circular;
                    break;
                
                case FLAG_STYLE_FLAG:
                    style = SolidWorks.Interop.swconst.swBalloonStyle_e.swBS_FlagTriangle;
                    break;

                case FLAG_STYLE_SQUARE:
                    style = SolidWorks.Interop.swconst.swBalloonStyle_e.swBS_Square;
                    break;

                case FLAG_STYLE_TRIANGLE:
                    style = SolidWorks.Interop.swconst.swBalloonStyle_e.swBS_Triangle;
                    break;

            }

            return style;
        }
        /// <summary>
        /// Reads a note's name, text and tag into LinkedAnnInfo. For example, a name of
        /// FLAGANNOTATIONNAME + "A1;xyz" gives noteID "A1", and a tag of "3;See;Typ" gives noteNum
        /// "3" with the trailing dot added, prefix "See" and suffix "Typ".
        /// </summary>
        private static LinkedAnnInfo GetLinkedAnnInfoFromTag(string noteName, string noteText, string tagInfo)
        {            
            LinkedAnnInfo linkedAnn;
            linkedAnn = new LinkedAnnInfo();

            string[] splitTag = tagInfo.Split(';');
            string[] splitName = noteName.Split(';');

            //(name tag / check tag empty)order important
            //These need extra generating when the inserted annotation is a note link
            linkedAnn.annIDwithHash = noteName;
            // The note ID is the part of the name before the first ';', with the flag prefix
            // removed.
            linkedAnn.noteID = splitName[0].Replace(FLAGANNOTATIONNAME, "");           
            linkedAnn.noteNum = splitTag[0];

            //Only update noteNum when flag note link and convert balloon to a note text.
            if (tagInfo == "")
            {
                linkedAnn.noteNum = noteText;
            }

            linkedAnn.noteNum = HelperMethods.AddTrailingDot(linkedAnn.noteNum);
            // Older tags may hold only the number, so prefix and suffix are read only when those
            // parts exist.
            if (splitTag.Length > 1)
            {
                linkedAnn.prefix = splitTag[1];
            }
            if (splitTag.Length > 2)
            {
                linkedAnn.suffix = splitTag[2];
            }
            

            linkedAnn.fullText = noteText;
                                    
            return linkedAnn;
        }
        /// <summary>
        /// Builds the visible text as "prefix number suffix", for example "See 3 Typ". Prefix and
        /// suffix are trimmed, and a null one is left out together with its space.
        /// </summary>
        public static string GetLinkedAnnText(string noteNum, string prefixText, string suffixText)
        {
            if ((prefixText != "" || prefixText != null) || (suffixText != "" || suffixText != null))
                {
                    // The number is shown without its trailing dot in link text.
                    noteNum = HelperMethods.RemoveTrailingDot(noteNum);
                }
            
            string text = "";

            if (prefixText != null)//Prefix
            {
                text += prefixText.Trim()+ " ";
            }

            text += noteNum;

            if (suffixText != null)//Suffix
            {
                text += " " + suffixText.Trim();
            }

            return text;
        }
        private static string GetLinkedAnnTagName(string noteNum, string prefixText,string suffixText)
        {
            if ((prefixText != "" || prefixText != null) || (suffixText != "" || suffixText != null))
            {
                noteNum = HelperMethods.RemoveTrailingDot(noteNum);
            }
                        
            // The tag must stay number;prefix;suffix in that order, because
            // GetLinkedAnnInfoFromTag reads the parts back by position.
            return noteNum + ";" + prefixText + ";" + suffixText;
        }
        public static int GetSelectedItemCount(SolidWorks.Interop.sldworks.ModelDoc2 swDoc)
        {
            //Legacy Note Link method
            SolidWorks.Interop.sldworks.SelectionMgr selMgr = swDoc.SelectionManager;

            int selectedObjectCount = selMgr.GetSelectedObjectCount();

            return selectedObjectCount;
        }
        public static LinkedAnnInfo GetSelectedLinkedAnnInfo(SolidWorks.Interop.sldworks.ModelDoc2 swDoc)
        {
            //Legacy Note Link method
            SolidWorks.Interop.sldworks.SelectionMgr selMgr = swDoc.SelectionManager;

            int selectedObjectCount = selMgr.GetSelectedObjectCount();

            LinkedAnnInfo LA;
            LA = new LinkedAnnInfo();

            //One selection - Minimizes the occurrence of bugs.
            if (selectedObjectCount != 1)
            {
                return LA;
            }


            object o = null;

            try
            {
                // Index 1 is the first selected object, and mark -1 accepts any mark. A failure is
                // treated the same as nothing selected.
                o = selMgr.GetSelectedObject6(1, -1);                
            }
            catch
            {
                //do nothing
            }

            if (o == null)
            {
                return LA;
            }

            SolidWorks.Interop.sldworks.Note swNote = null;
            try
            {
                // A selection that is not a Note fails the cast and leaves swNote null, so an
                // empty result is returned.
                swNote = (SolidWorks.Interop.sldworks.Note)o;
            }
            catch
            {

            }
                        
            if (swNote != null)
            {
                string annName = swNote.GetName();
                if (annName.Contains(FLAGANNOTATIONNAME))
                {
                    //Get Linked note
                    LA = GetLinkedAnnInfoFromTag(annName,swNote.GetText(), swNote.TagName);     
                                        
                }
            }


            return LA;
        }
        public static LinkedAnnInfo GetLinkedAnnInfoByID(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, string annIDwithHash)
        {
            //NOTE : Legacy code was on model doc (didnt work on dwg)
            LinkedAnnInfo LA;
            LA = new LinkedAnnInfo();
            
            // Casts to DrawingDoc, so the document passed in must be a drawing.
            SolidWorks.Interop.sldworks.DrawingDoc swDraw = (SolidWorks.Interop.sldworks.DrawingDoc)swDoc;

            SolidWorks.Interop.sldworks.View swView;
            swView = swDraw.GetFirstView(); //Sheet
            SolidWorks.Interop.sldworks.Note swNote = null;

            if (swView != null)
            {
                do
                {
                    swNote = swView.GetFirstNote();
                    if (swNote != null)
                    {
                        do
                        {
                            string annName = swNote.GetName();

                            // The full name must match exactly, because it includes the
                            // per-annotation ID. The first match is returned.
                            if (annName.Contains(FLAGANNOTATIONNAME) && annName == annIDwithHash)
                            {                                
                                return GetLinkedAnnInfoFromTag(annName, swNote.GetText(), swNote.TagName); ;
                            }

                            swNote = swNote.GetNext();

                        } while (swNote != null);
                    }

                    swView = swView.GetNextView();

                } while (swView != null);
            }

            return LA;
        }
        /// <summary>
        /// Writes the text and a rebuilt tag into every drawing note whose full name equals
        /// annIDwithHash. The document must be a drawing.
        /// </summary>
        public static void SetDwgLinkedAnnInfoByID(SolidWorks.Interop.sldworks.ModelDoc2 swDoc, LinkedAnnInfo linkedAnnInfo)
        {
            SolidWorks.Interop.sldworks.DrawingDoc swDraw = (SolidWorks.Interop.sldworks.DrawingDoc)swDoc;

            SolidWorks.Interop.sldworks.View swView;
            swView = swDraw.GetFirstView(); //Sheet
            SolidWorks.Interop.sldworks.Note swNote = null;

            if (swView != null)
            {
                do
                {
                    swNote = swView.GetFirstNote();
                    if (swNote != null)
                    {
                        do
                        {
                            string annName = swNote.GetName();

                            if (annName.Contains(FLAGANNOTATIONNAME) && annName == linkedAnnInfo.annIDwithHash)
                            {
                                swNote.SetText(linkedAnnInfo.fullText);
                                swNote.TagName = GetLinkedAnnTagName(linkedAnnInfo.noteNum, linkedAnnInfo.prefix, linkedAnnInfo.suffix);
                            }

                            swNote = swNote.GetNext();

                        } while (swNote != null);
                    }

                    swView = swView.GetNextView();

                } while (swView != null);
            }
                         
        }

        #endregion
    }
}

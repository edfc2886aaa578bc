using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using DrawingNotesXML;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using DrawingNotes.Notes;
using Microsoft.SqlServer.Server;
using System.Windows.Interop;
using System.Threading;
using Serilog;
using System.IO;
using Note = SolidWorks.Interop.sldworks.Note;
using Enums = DrawingNotes.Notes.Enums;


namespace DrawingNotes.SWxMethods
{
    public class General
    {
        public const string SETLOCKPROPNAME = "VersaNote_SetLock";
        public const string MISSING_COMPONENT_CODE = "*MISSING*";
        public const string COMPONENT_SUPPRESSED_CODE = "*SUPPRESSED*";

		#region Data Extraction

        /// <summary>
        /// Checks if a SwDoc is an assembly
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static bool ActiveDocIsAssy(ModelDoc2 swDoc)
        {
            if (swDoc == null)
                return true;

            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                return true;
            else
                return false;
        }//end ActiveDocIsAssy

        /// <summary>
        /// Checks if an IModelDoc2 is a drawing
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static bool ActiveDocIsDwg(ModelDoc2 swDoc)
        {
            if (swDoc == null)
                return true;

            if (((IModelDoc2)swDoc).GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                return true;
            else
                return false;
        }//end ActiveDocIsDwg

        /// <summary>
        /// Checks if a doc is a drawing using Document Manager object
        /// </summary>
        /// <param name="swDmDoc"></param>
        /// <returns></returns>
        public static bool ActiveDocIsDwg(ISwDMDocument19 swDmDoc)
        {
            if (swDmDoc == null)
                return true;

            if (swDmDoc.FullName.ToLower().EndsWith(".slddrw"))
                return true;
            else
                return false;
        }//end ActiveDocIsDwg

        public static string ActivateSheet(ModelDoc2 swDoc, string sheetName, bool focusOnNotes)
        {
            if (ActiveDocIsDwg(swDoc))
            {
                var swDwg = (DrawingDoc)swDoc;

                //Check if required sheet is currently active
                Sheet currentSheet = swDwg.GetCurrentSheet();
                string currentSheetName = currentSheet.GetName();
                if (sheetName != currentSheetName)
                    swDwg.ActivateSheet(sheetName);
            }//end if active doc is drawing
            else
            {
                //If Model, activate Annotation View
                AnnotationView currentView = null;
                dynamic annotationViews = swDoc.Extension.AnnotationViews;
                string[] annViewNames = GetAnnotationViewList(swDoc);

                // Only the view whose feature name matches is activated. Every non-matching named
                // view that is currently shown is hidden, so only one annotation view remains
                // visible.
                foreach (var ann in annotationViews)
                {
                    currentView = (AnnotationView)ann;
                    var feature = (Feature)currentView;

                    if (feature.Name == sheetName)
                    {
                        currentView.ActivateAndReorient();
                        if (focusOnNotes)
                        {
                            NoteTables.SelectTableInModel(swDoc, sheetName);
                            swDoc.ViewZoomToSelection();
                            swDoc.ViewZoomout();
                            swDoc.ViewZoomout();
                            swDoc.ClearSelection();
                        }
                        // The return happens before the redraw below, so the redraw only runs when
                        // no view matched the name.
                        return sheetName;
                    }
                    else
                    {
                        //Hide ann views not matching in case they were shown when 'Last Annotations Shown' is set to active for the drawing
                        if (annViewNames.Contains(feature.Name) && currentView.IsShown())
                            currentView.Hide();
                    }//end if-else match
                }

                //Wake up Graphics after last redraw
                swDoc.GraphicsRedraw2();
            }//end if not drawing

            // An empty string means either a drawing (where the sheet name is not returned) or a
            // model where no annotation view had that name.
            return "";
        }//end ActivateSheet

        /// <summary>
        /// Activates a sheet by index
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="sheetNum"></param>
        /// <param name="allDwgNotes"></param>
        public static void ActivateSheet(ModelDoc2 swDoc, int sheetNum, AllDwgNotes allDwgNotes = null, bool focusOnNotes = false)
        {
            if (ActiveDocIsDwg(swDoc))
            {
                //Drawings are indexed by sheet
                var swDwg = (DrawingDoc)swDoc;

                //Get sheet IDs
                string[] sheetIDs = swDwg.GetSheetNames();

                //Check if required sheet is currently active
                int currentSheetIndex = GetCurrentSheetIndex(swDoc);
                if (currentSheetIndex == sheetNum)
                    return;

                //Get sheet name and activate sheet
                int i = 1;
                // The sheet at 1-based position sheetNum is activated. For example, sheetNum 2
                // with sheets [S1,S2,S3] activates S2. An index out of range activates nothing.
                foreach (var sheetID in sheetIDs)
                {
                    //Activate the sheet at required index
                    if (i == sheetNum)
                    {
                        swDwg.ActivateSheet(sheetID);
                        return;
                    }

                    //Increment index to next sheet
                    i++;
                }//next sheetID
            }//end if active doc is drawing
            else
            {
                //Drawings are indexed by annotation view for models
                string annViewName = GetAnnViewNameByIndex(swDoc, sheetNum, allDwgNotes);

                //Activate the required annotation view 
                ActivateSheet(swDoc, annViewName, focusOnNotes);
            }//end if active doc is a model
        }//end ActivateSheet

        /// <summary>
        /// Returns the bounding box of a model
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static double[] GetBoundingBox(ModelDoc2 swDoc)
        {
            double[] boundingBox = null;

            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                var swAssy = (AssemblyDoc)swDoc;
                boundingBox = swAssy.GetBox((int)swBoundingBoxOptions_e.swBoundingBoxIncludeSketches);
            }
            else if (swDoc.GetType() == (int)swDocumentTypes_e.swDocPART)
            {
                var swPart = (PartDoc)swDoc;
                boundingBox = swPart.GetPartBox(true);
            }

            return boundingBox;
        }//end GetBoundingBox

        /// <summary>
        /// Returns the name of the current sheet
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static string GetCurrentSheetName(ModelDoc2 swDoc)
        {
            //Check if current sheet
            if (ActiveDocIsDwg(swDoc))
            {
                //Get sheet name
                var swDwg = (DrawingDoc)swDoc;
                Sheet currentSheet = swDwg.GetCurrentSheet();
                return currentSheet.GetName();
            }//end if active doc is drawing
            else
            {
                //Return the annotation view that is active
                return GetCurrentAnnotationView(swDoc);
            }//end if active doc is a model
        }//end GetCurrentSheetName

        /// <summary>
        /// Returns the index of the current sheet
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="sheetNames">Pass optional sheet names if you already have them (adds efficiency)</param>
        /// <param name="currentSheetName">Pass optional current sheet name is already have it (adds efficiency)</param>
        /// <returns></returns>
        public static int GetCurrentSheetIndex(ModelDoc2 swDoc, string[] sheetNames = null, string currentSheetName = "")
        {
            int sheetIndex = 0;

            if (swDoc == null)
                return sheetIndex;

            //Check if current sheet
            if (ActiveDocIsDwg(swDoc))
            {
                //Get sheet name
                var swDwg = (DrawingDoc)swDoc;
                Sheet currentSheet = swDwg.GetCurrentSheet();
                currentSheetName = currentSheet.GetName();

                //Get sheet names
                if (sheetNames == null)
                    sheetNames = swDwg.GetSheetNames();
            }//end if active doc is drawing
            else
            {
                //Give sheet index of '0' if not a drawing (use title block note to link model notes to sheets)
                return 0;
            }//end if active doc is a model

            //Find sheet index
            foreach (var sheetName in sheetNames)
            {
                sheetIndex++;
                if (currentSheetName == sheetName)
                    break;
            }

            return sheetIndex;
        }//end GetCurrentSheetIndex

        public static string GetCustomPropertyValue(ModelDoc2 swDoc, string propName)
		{
            //Check if doc exists
            if (swDoc == null)
                return "";

            //Get custom property value
            var custPropManager = swDoc.Extension.CustomPropertyManager[""];
            string custPropVal = custPropManager.Get(propName);

            return custPropVal;

		}//end GetCustomPropertyValue

        public static string GetCustomPropertyValue(SwDMDocument19 swDmDoc, string propName)
        {
            //Check if doc exists
            if (swDmDoc == null)
                return "";

            //Get custom property value
            var custPropVal = swDmDoc.GetCustomProperty(propName, out var propType);

            return custPropVal;

        }//end GetCustomPropertyValue

        /// <summary>
        /// Get the value of a custom property from a part referenced in an assembly or drawing
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="assyPath">Path to the assembly to search</param>
        /// <param name="compPath">Path to the part to find custom property value from</param>
        /// <param name="propName">Name of custom property to get value from</param>
        /// <returns></returns>
        public static string GetAssyChildPropVal(ISldWorks swApp, string assyPath, string compPath, string propName)
        {
            string propVal = "";

            // Get the open assembly document
            var swAssy = (IModelDoc2)swApp.GetOpenDocumentByName(assyPath);
            if (swAssy == null)
                return propVal;

            // Get the configuration manager
            ConfigurationManager swConfMgr = swAssy.ConfigurationManager;

            // Get the active configuration
            Configuration swConfig = swConfMgr.ActiveConfiguration;

            // Get the root component
            Component2 swRootComp = swConfig.GetRootComponent();

            //Set bool comp found
            bool componentFound = false;
            List<bool> suppressedInstances = new List<bool>();

            // Recursively traverse all components
            TraverseComponents(swRootComp, compPath, propName, ref propVal, ref componentFound, ref suppressedInstances);

            //If component not found, return *compName*MISSING*
            string compName = System.IO.Path.GetFileName(compPath);
            // The component is reported as suppressed only when every matching instance was
            // suppressed. One resolved instance among suppressed ones keeps the property value.
            // With no instances at all, All() would be true, which is why the Count > 0 guard is
            // needed. For example, a component "bolt.sldprt" with all instances suppressed gives
            // "*bolt.sldprt*SUPPRESSED*".
            if (suppressedInstances.Count > 0 && suppressedInstances.All(x => x))
                propVal = "*" + compName + COMPONENT_SUPPRESSED_CODE;
            else if (componentFound == false)
                propVal = "*" + compName + MISSING_COMPONENT_CODE;

            return propVal;
        }//end GetAssyChildPropVal

        /// <summary>
        /// Recursively traverse all components in an assembly. Then search for a matching component and get value of property.
        /// </summary>
        /// <param name="swComp"></param>
        /// <param name="filePath"></param>
        /// <param name="propName"></param>
        /// <param name="propVal"></param>
        private static void TraverseComponents(Component2 swComp, string filePath, string propName, ref string propVal, ref bool componentFound, ref List<bool> suppressedInstances)
        {
            // This walks depth-first through every child. When a file appears more than once,
            // propVal ends up holding the value from the last matching instance visited that has a loaded document.
            foreach (Component2 childComp in (object[])swComp.GetChildren())
            {
                //Check if filepath exists
                string childCompPath = childComp.GetPathName().ToLower();
                if (childCompPath == filePath.ToLower())
                {
                    //Get suppression state
                    var swCompSuppressionState = (swComponentSuppressionState_e)childComp.GetSuppression2();
                    bool thisComponentSuppressed = false;

                    //Resolve lightweight to get custom property value
                    if (swCompSuppressionState == swComponentSuppressionState_e.swComponentLightweight)
                        childComp.SetSuppression2((int)swComponentSuppressionState_e.swComponentResolved);
                    else if (swCompSuppressionState == swComponentSuppressionState_e.swComponentSuppressed)
                        thisComponentSuppressed = true;

                    suppressedInstances.Add(thisComponentSuppressed);

                    //Get component document
                    var swCompDoc = (ModelDoc2)childComp.GetModelDoc2();

                    //Get custom property value
                    if (swCompDoc != null)
                        propVal = GetCustomPropertyValue(swCompDoc, propName);

                    //Set bool when first component found
                    if (swCompDoc != null)
                        componentFound = true;
                }
                
                //Recursively follow all branches
                TraverseComponents(childComp, filePath, propName, ref propVal, ref componentFound, ref suppressedInstances);
            }
        }//end TraverseComponents

        /// <summary>
        /// Get the annotation view index
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="annViewName"></param>
        /// <param name="allDwgNotes"></param>
        public static int GetAnnViewIndex(ModelDoc2 swDoc, string annViewName, AllDwgNotes allDwgNotes)
        {
            //Check if drawing has notes
            if (allDwgNotes != null && allDwgNotes.SheetNotes != null)
            {
                //Find the annotation view index
                foreach (var sheetNotes in allDwgNotes.SheetNotes)
                {
                    if (sheetNotes.NoteHeader.AnnotationViewName == annViewName)
                    {
                        return sheetNotes.NoteHeader.AnnotationViewIndex;
                    }                   
                }
            }//end if drawing has notes

            return 0;
        }//end GetAnnViewIndex

        /// <summary>
        /// Returns a list of all view names on the current sheet of a drawing (excluding title block and drawing border)
        /// </summary>
        /// <param name="swDwg"></param>
        /// <returns></returns>
        public static List<View> GetDwgViewNamesFromCurrentSheet(ModelDoc2 swDwg)
        {
            //Check if drawing
            if (!ActiveDocIsDwg(swDwg))
                return null;

            //Search drawing views
            var swDrawing = (DrawingDoc)swDwg;
            var sheet = swDrawing.GetCurrentSheet();

            //Get array of view names
            List<View> viewNames = new List<View>();

            //Check if sheet has views (not empty)
            var currentView = (View)swDrawing.GetFirstView();
            if (currentView == null)
                return viewNames;

            do
            {
                //Exclude the title block and dwg border views
                if (currentView.Name.Substring(0,1) != "*")
                {
                    int viewType = currentView.Type;
                    if (viewType == (int)swDrawingViewTypes_e.swDrawingStandardView ||
                        viewType == (int)swDrawingViewTypes_e.swDrawingNamedView)
                    {
                        //Add drawing views that are not title block bodies and not borders
                        viewNames.Add(currentView);
                    }//end if title block component
                }//end if border/title view

                //Go to the next drawing view
                currentView = (View)currentView.GetNextView();

            } while (currentView != null ? true : false);

            return viewNames;
        }//end GetDwgViewNamesFromCurrentSheet

        /// <summary>
        /// Returns the name of an annotation view from the index of it on the model
        /// Only call this function if the doc is a model
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="annViewIndex"></param>
        /// <param name="allDwgNotes"></param>
        /// <returns></returns>
        public static string GetAnnViewNameByIndex(ModelDoc2 swDoc, int annViewIndex, AllDwgNotes allDwgNotes)
        {
            //Check if drawing has notes
            if (allDwgNotes != null && allDwgNotes.SheetNotes != null)
            {
                //Find the annotation view using the index
                foreach (var sheetNotes in allDwgNotes.SheetNotes)
                {
                    if (sheetNotes.NoteHeader.AnnotationViewIndex == annViewIndex)
                    {
                        return sheetNotes.NoteHeader.AnnotationViewName;
                    }
                }
            }//end if drawing has notes

            else
            {
                return "";  // no xml data so cannot use index to return name from model
            }
            return "";
        }//end GetAnnViewNameByIndex

        public static DwgTemplateInfo GetDwgTemplateInfo(ModelDoc2 swDwg, Template template)
        {
            //Get template
            if (template == null)
                return null;

            //Get template info
            DwgTemplateInfo[] allTemplateInfo = template.NoteSettings.DwgTemplateInfo;
            if (allTemplateInfo == null)
                return null;

            //Need to loop through the template info to collect the required information
            foreach (DwgTemplateInfo templateInfo in allTemplateInfo)
            {
                // The drawing's current sheet template path is compared without regard to case
                // against each entry, and the first match is returned.
                string dwgTemplatePath = GetDwgTemplatePath(swDwg);
                if (templateInfo.TemplatePath.ToLower() == dwgTemplatePath.ToLower())
                {
                    return templateInfo;
                }//end if paths check

            }//next templateInfo

            return null;
        }//end GetDwgTemplateInfo

        public static string GetDwgTemplatePath(ModelDoc2 swDwg)
        {
            //Check if doc exists
            if (swDwg == null)
                return "";

            //Get template path
            var swDwgDoc = (DrawingDoc)swDwg;
            Sheet swSheet = swDwgDoc.GetCurrentSheet();
            string templateName = swSheet.GetTemplateName();

            return templateName;
        }//end GetDwgTemplatePath

        public static List<string> GetReferencedModels(ModelDoc2 swDwg)
        {
            List<string> refModels = new List<string>();

            //Check if doc exists
            if (swDwg == null)
                return refModels;

            //Get referenced models
            var swDwgDoc = (DrawingDoc)swDwg;
            var swView = (View)swDwgDoc.GetFirstView();

            //First view is sheet view, get next view for drawing view
            ModelDoc2 refModel = null;
            // The first view returned is the sheet itself, which normally has no referenced
            // document, so the loop moves on to the next view.
            do
            {
                //Get referenced model if not null
                if (swView != null)
                {
                    refModel = (ModelDoc2)swView.ReferencedDocument;
                    if (refModel != null)
                        refModels.Add(refModel.GetPathName());
                }

                //Get next view
                swView = (View)swView.GetNextView();

            } while (swView != null && refModel == null);

            return refModels;
        }//end GetReferencedModels

        public static List<string> GetReferencedModels(SwDMDocument19 swDmDoc)
        {
            List<string> refModels = new List<string>();

            //Get referenced models
            string[] refModelsList = null;
            try
            {
                SwDMApplication swDmApp = swDmDoc.Application;
                SwDMSearchOption swDmSearchOpt = swDmApp.GetSearchOptionObject();
                refModelsList = swDmDoc.GetAllExternalReferences(swDmSearchOpt);
            }
            catch(Exception ex)
            {
                //return empty list;
            }

            //Check if referenced models found
            if (refModelsList == null)
                return refModels;

            //Check for any referenced models
            foreach (string refModelPath in refModelsList)
            {
                refModels.Add(refModelPath);
            }//next refModelPath

            return refModels;
        }//end GetReferencedModels(SwDMDocument19 swDmDoc)

        public static SwDMDocument19 GetReferencedModelDm(SwDMDocument19 swDmDoc, string swFilePath)
        {
            SwDmDocumentType swFileType = SwDmDocumentType.swDmDocumentUnknown;
            if (swFilePath.ToLower().Contains(".sldasm"))
                swFileType = SwDmDocumentType.swDmDocumentAssembly;
            else if (swFilePath.ToLower().Contains(".sldprt"))
                swFileType = SwDmDocumentType.swDmDocumentPart;

            SwDmDocumentOpenError opError;
            var swDmApp = (SwDMApplication4)swDmDoc.Application;
            var refDoc = (SwDMDocument19)swDmApp.GetDocument(swFilePath, swFileType, false, out opError);
            return refDoc;
        }

        /// <summary>
		/// Returns 1 based index from sheet name
		/// </summary>
		/// <param name="swDwg"></param>
		/// <param name="matchSheetName"></param>
		/// <returns></returns>
		public static int GetSheetIndexByName(ModelDoc2 swDwg, string matchSheetName)
		{
			var swDrawing = (DrawingDoc)swDwg;
			var sheetNames = swDrawing.GetSheetNames();

			// The index is 1-based. For example, "C" in [A,B,C] returns 3.
			int index = 1;
			foreach (string sheetName in sheetNames)
			{
				if (matchSheetName == sheetName)
					break;

				index++;
			}

			return index;
		}//end GetSheetIndexByName

        /// <summary>
        /// Get the sheet name from its index on the drawing
        /// </summary>
        /// <param name="swDwg"></param>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        public static string GetSheetNameByIndex(ModelDoc2 swDwg, int sheetIndex)
        {
            var swDrawing = (DrawingDoc)swDwg;
            string[] sheetNamesArr = swDrawing.GetSheetNames();
            var sheetNamesList =  sheetNamesArr.ToList();

            //Check if index is valid
            if (sheetIndex > 0 && sheetIndex <= sheetNamesList.Count)
            {
                return sheetNamesList[sheetIndex - 1];
            }

            //Return empty if no sheets match
            return "";
        }//end GetSheetNameByIndex

        public static int GetSheetCount(ModelDoc2 swDwg)
        {
            var swDrawing = (DrawingDoc)swDwg;
            return swDrawing.GetSheetCount();
        }//end GetSheetCount

        /// <summary>
        /// Returns true if notes currently exists on destination sheet
        /// </summary>
        /// <param name="swDoc"></param>
        /// <param name="destSheetName"></param>
        /// <param name="xmlNotes"></param>
        /// <returns></returns>
        public static bool DestSheetHasNotes(ModelDoc2 swDoc, string destSheetName, 
                                                ref Dictionary<string, string> xmlNotes, ILogger logger)
        {
            //Read xml from from file
            var allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDoc, ref xmlNotes, logger);

            //Get sheet index
            int destSheetIndex = 0;
            if (ActiveDocIsDwg(swDoc))
                destSheetIndex = GetSheetIndexByName(swDoc, destSheetName);

            //Check if sheet has notes
            if (allDwgNotes.SheetNotes != null)
            {
                foreach (var sheetNotes in allDwgNotes.SheetNotes)
                {
                    if (ActiveDocIsDwg(swDoc))
                    {
                        //Get current sheet xml notes for drawing
                        if (sheetNotes.NoteHeader.SheetIndex == destSheetIndex && sheetNotes != null)
                            return true; //Sheet has notes
                    }
                    else
                    {
                        if (sheetNotes.NoteHeader.AnnotationViewName == destSheetName && sheetNotes != null)
                            return true; //Sheet has notes
                    }
                }
            }//end if-exists

            return false; //Sheet has no notes
        }//end DestSheetHasNotes

        public static List<InsertedNoteTableProperties> MoveOrCopyNotesToSheet(ModelDoc2 swDoc, 
                                                                                string sourceSheetName, 
                                                                                string destSheetName,
                                                                                double rowSpacing,
                                                                                string templatePath,
                                                                                string childLinkDrawingView,
                                                                                DocumentEventHandler docHandler,
                                                                                ref Dictionary<string, string> xmlNotes,
                                                                                ILogger logger,
                                                                                bool focusOnNotes,
                                                                                bool copyNotes,
                                                                                Template template = null)
        {
            //Read xml from from file
            AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDoc, ref xmlNotes, logger);

            //Moving only: delete the note table and GTols on the source sheet
            if (!copyNotes)
            {
                //Delete notes table on source sheet (on a model, of the source view only)
                NoteTables.DeleteNoteTable(swDoc, docHandler, sourceSheetName);

                //Get all GTol IDs from source sheet
                List<string> gtolNoteIds = GTol.GetGTolNoteIDs(swDoc, allDwgNotes, GetCurrentSheetIndex(swDoc));
                if (gtolNoteIds != null)
                {
                    foreach (var gtolNoteId in gtolNoteIds)
                    {
                        //Remove gtols from drawing
                        if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                        {
                            GTol.RemoveGtolFromDwg(swDoc, docHandler, gtolNoteId);
                        }//end if dwg doc
                    }//next noteID

                }//end if gtolNotes count > 0
            }//end if moving notes

            //Clear notes on the destination sheet
            ActivateSheet(swDoc, destSheetName, false);
            List<InsertedNoteTableProperties> previousInsertedNoteTables = NoteTables.ClearDwgNotes(swDoc, destSheetName, docHandler, ref xmlNotes);

            //Return to the source sheet
            ActivateSheet(swDoc, sourceSheetName, false);

            //Read the notes again, without the destination's cleared block
            allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swDoc, ref xmlNotes, logger);

            //Move/Copy xml properties by intercepting xml string after reading to save to file
            int sourceSheetIndex = GetCurrentSheetIndex(swDoc);
            int destSheetIndex = 0;
            DwgCategory[] categories = null;
            DwgNote[] allNotes = null;
            Dictionary<string, int> customDrgProps = null;

            //Get current sheet xml notes for drawing, or the source view's for a model
            bool isDwg = ActiveDocIsDwg(swDoc);
            var currSheetNotes = allDwgNotes.SheetNotes?.FirstOrDefault(x => isDwg ? x.NoteHeader.SheetIndex == sourceSheetIndex : x.NoteHeader.AnnotationViewName == sourceSheetName);

            //Check if sheet has notes; a copy on a model stores the source view's notes for the destination view
            if (isDwg || (copyNotes && currSheetNotes != null))
            {
                //Get destination sheet index (a model's view keeps 0)
                if (isDwg)
                    destSheetIndex = GetSheetIndexByName(swDoc, destSheetName);

                //Update header for source sheet 
                // A move only re-points the existing header to the destination index and stops
                // sequence continuation. A copy builds new category and note arrays that are
                // serialized for the destination index, leaving the source entry in place.
                if (currSheetNotes != null && !copyNotes)
                {
                    //Moving notes - Update only the header
                    currSheetNotes.NoteHeader.ContinueSequence = false;
                    currSheetNotes.NoteHeader.SheetIndex = destSheetIndex;
                }
                else if (currSheetNotes != null)
                {
                    //Copying
                    //Copy all the note header variables except the sheet index
                    if (currSheetNotes.NoteHeader.CategoryID != "" &&
                        currSheetNotes.NoteHeader.CategoryID != null)
                    {
                        DwgCategory cat = new DwgCategory
                        {
                            CategoryID = currSheetNotes.NoteHeader.CategoryID,
                            CategoryName = currSheetNotes.NoteHeader.CategoryName,
                            IsPrimary = true
                        };

                        var catList = new List<DwgCategory> { cat };
                        categories = catList.ToArray();
                    }
                    else
                    {
                        List<DwgCategory> dwgCategories = new List<DwgCategory>();
                        foreach(var cat in currSheetNotes.NoteHeader.DwgCategories)
                        {
                            DwgCategory newCat = new DwgCategory
                            {
                                CategoryID = cat.CategoryID,
                                CategoryName = cat.CategoryName,
                                IsPrimary = cat.IsPrimary
                            };
                            dwgCategories.Add(newCat);
                        }

                        categories = dwgCategories.ToArray();
                    }
                    
                    allNotes = currSheetNotes.DwgNote;
                }
            }//end if active doc is drawing
            else if (!copyNotes)
            {
                //Update sheet name for model (no notes to delete on destination)
                if (allDwgNotes.SheetNotes != null)
                {
                    foreach (var sheetNotes in allDwgNotes.SheetNotes)
                    {
                        if (sheetNotes.NoteHeader.AnnotationViewName == sourceSheetName)
                        {
                            sheetNotes.NoteHeader.AnnotationViewName = destSheetName;
                            break;
                        }
                    }
                }
            }//end if active doc is drawing

            //Serialize the updated notes
            string drgXMLString;
            if (!copyNotes)
            {
                drgXMLString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);
            }
            else
            {
                drgXMLString = DrawingNotesXML.NoteSerializer.SerializeXMLDwgNotes(
                                                                                   existingDwgNotes: allDwgNotes,
                                                                                   sheetNum: destSheetIndex,
                                                                                   annViewName: isDwg ? "" : destSheetName,
                                                                                   columnCount: 0,
                                                                                   continueSequence: false,
                                                                                   continueFromAnnView: "",
                                                                                   templatePath: templatePath,
                                                                                   linkedChildDrawingView: childLinkDrawingView,
                                                                                   rowSpacing: rowSpacing,
                                                                                   template: template,
                                                                                   selectedCategories: categories,
                                                                                   newDwgNotes: allNotes,
                                                                                   annViewInfo: customDrgProps);
            }

            //Write notes to dictionary
            ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swDoc, drgXMLString, ref xmlNotes);

            //Activate the destination sheet
            ActivateSheet(swDoc, destSheetName, focusOnNotes);

            return previousInsertedNoteTables;
        }//end MoveOrCopyNotesToSheet

        /// <summary>
        /// Checks if model or drawing doc has custom property "VersaNote_SetLock" with val = "Yes"
        /// If found, deletes the property unless the doc is opened read-only
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static bool GetLockNotesProperty(ModelDoc2 swDoc, ILogger logger)
        {
            //Initialize defaults
            bool lockDoc = false;
            string custPropVal = "";
            bool deleteProp = false;

            //Check if doc set for notes lock
            var custPropManager = swDoc.Extension.CustomPropertyManager[""];
            var propNames = custPropManager.GetNames();
            if (propNames != null)
            {
                foreach (var propName in propNames)
                {
                    // The property name is matched without regard to case. Get is only called once
                    // the name is known to exist.
                    if (propName.ToString().ToLower() == SETLOCKPROPNAME.ToLower())
                    {
                        lockDoc = true;
                        break;
                    }
                }
            }

            try
            {
                if (lockDoc)
                {
                    //Lock notes
                    custPropVal = custPropManager.Get(SETLOCKPROPNAME);
                    // true is returned whenever the value is "yes" in any case, even when the
                    // document is read-only and the property is kept.
                    if (custPropVal.ToLower() == "yes")
                    {
                        deleteProp = true;

                        if (!swDoc.IsOpenedReadOnly())
                            custPropManager.Delete(SETLOCKPROPNAME);
                    }

                }//end if lockdoc
            }//end try
            catch (Exception ex)
            {
                logger.Error(ex, "An error occurred reading " + SETLOCKPROPNAME + " property from " + swDoc.GetPathName());
                // The logger is flushed and closed after the error is written.
                Log.CloseAndFlush();
            }

            return deleteProp;

        }//end GetLockNotesProperty

        public static ObservableCollection<ContextMenuModel> GetCustomProperties(ModelDoc2 swDoc)
        {
            ObservableCollection<ContextMenuModel> contextMenuModels = new ObservableCollection<ContextMenuModel>();

            //Check if doc exists
            if (swDoc == null)
                return contextMenuModels;

            string imagePath = "";
            string propTooltip = "";

            //Check if doc is a drawing
            CustomPropertyManager custPropManager = null;
            ModelDoc2 refModel = null;
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                //Get drawing props
                custPropManager = swDoc.Extension.CustomPropertyManager[""];
                var custPropNames = custPropManager.GetNames();
                if (custPropNames != null)
                {
                    imagePath = "Images/DwgIconSmall.png";
                    propTooltip = "Drawing Custom Property";

                    foreach (var custPropName in custPropNames)
                    {
                        contextMenuModels.Add(new ContextMenuModel {
                            DisplayText = custPropName, 
                            ItemType = Enums.ContextMenuType_e.Custom,
                            ModelProp=false,
                            ImagePath = imagePath, 
                            IconToolTipText = propTooltip });
                    }
                }

                //Get first view
                var swDwgDoc = (DrawingDoc)swDoc;
                var swView = (View)swDwgDoc.GetFirstView();
                if (swView != null)
                {
                    //Loop until referenced document is found and set (except if null)
                    do
                    {
                        //Get referenced model if not null
                        try
                        {
                            refModel = (ModelDoc2)swView.ReferencedDocument;
                        }
                        catch (Exception)
                        {
                            //ignore
                        }
                        
                        //Get first valid view
                        swView = (View)swView.GetNextView();
                        if (swView == null)
                            break;

                    } while (refModel == null);
                }

            }//end if dwg
            else
            {
                //Otherwise use the doc passed in as the ref model
                refModel = swDoc;
            }

            //Get model props
            if (refModel != null)
            {
                custPropManager = refModel.Extension.CustomPropertyManager[""];

                //Get prop names across all configurations
                string[] custPropNames = custPropManager.GetNames();
                List<string> allCustomProps = new List<string>();
                // GetNames can return null when there are no properties, so null is replaced with
                // an empty sequence.
                allCustomProps.AddRange(custPropNames?.ToList() ?? Enumerable.Empty<string>());
                var configNames = refModel.GetConfigurationNames();
                foreach (var configName in configNames)
                {
                    custPropManager = refModel.Extension.CustomPropertyManager[configName];
                    custPropNames = custPropManager.GetNames();
                    allCustomProps.AddRange(custPropNames?.ToList() ?? Enumerable.Empty<string>());
                }

                //Get distinct list
                allCustomProps = allCustomProps.Distinct().ToList();

                //Add to the list if found
                if (allCustomProps != null)
                {
                    imagePath = "Images/PartIconSmall.png";
                    propTooltip = "Model Custom Property";

                    foreach (var custPropName in allCustomProps)
                    {
                        contextMenuModels.Add(new ContextMenuModel
                        {
                            DisplayText = custPropName,
                            ItemType = Enums.ContextMenuType_e.Custom,
                            ModelProp = true,
                            ImagePath = imagePath,
                            IconToolTipText = propTooltip
                        });
                    }
                }
            }

            //Return menu options list
            return contextMenuModels;
        }//end GetCustomProperties(ModelDoc2)

        public static ObservableCollection<ContextMenuModel> GetCustomProperties(SwDMDocument19 swDmDoc)
        {
            ObservableCollection<ContextMenuModel> contextMenuModels = new ObservableCollection<ContextMenuModel>();

            //Check if doc exists
            if (swDmDoc == null)
                return contextMenuModels;

            //Get prop names across all configurations
            string imagePath;
            string propTooltip;
            // Every entry is labelled as a drawing property, whatever type of document was opened.
            var custPropNames = swDmDoc.GetCustomPropertyNames();
            foreach (var custPropName in custPropNames)
            {
                //Add to the list if found
                imagePath = "Images/DwgIconSmall.png";
                propTooltip = "Drawing Custom Property";
                contextMenuModels.Add(new ContextMenuModel
                {
                    DisplayText = custPropName,
                    ItemType = Enums.ContextMenuType_e.Custom,
                    ModelProp = false,
                    ImagePath = imagePath,
                    IconToolTipText = propTooltip
                });
            }

            //Return menu options list
            return contextMenuModels;
        }//end GetCustomProperties(SwDMDocument19)

        /// <summary>
        /// Returns an array of annotation view names.
        /// Returns 0 index if only one annotation view
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static string[] GetAnnotationViewList(ModelDoc2 swDoc)
        {
            List<string> annotationViews = new List<string>();

            //Check if a model doc
            if (swDoc == null)
                return annotationViews.ToArray();

            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                return annotationViews.ToArray();

            // Get ann views for model
            AnnotationView currentView = null;
            dynamic annViews = swDoc.Extension.AnnotationViews;
            foreach(var ann in annViews)
            {
                currentView = (AnnotationView)ann;
                var feature = (Feature)currentView;

                //Check if unassigned
                if (!currentView.UnassignedView)
                {
                    if (!annotationViews.Contains(feature.Name))
                    {
                        annotationViews.Add(feature.Name);
                    }
                }

            }//next ann

            return annotationViews.ToArray();
        }//end GetAnnotationViewList

        /// <summary>
        /// Returns the active annotation view of a model
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static string GetCurrentAnnotationView(ModelDoc2 swDoc)
        {
            if (swDoc == null)
                return "";

            //Return if an drawing
            if (ActiveDocIsDwg(swDoc))
                return "";

            // Get current ann view for model - return the first view not Always2D that is shown
            string currSheetName = "";

            //First check for non-2d ann views that are shown
            var annotationViews = swDoc.Extension.AnnotationViews;
            foreach (var ann in annotationViews)
            {
                AnnotationView currentView = (AnnotationView)ann;
                Feature feature = (Feature)currentView;

                //Note IsActive() is not reliable on Models
                //Note IsCurrent() is not reliable on Models
                if (currentView.IsShown() && !currentView.Always2D && !currentView.UnassignedView)
                {
                    currSheetName = feature.Name;
                    break;
                }

            }//end index ann in annView

            //If not found, return the first ann view that is Always2D that is shown
            if (currSheetName == "")
            {
                //Check for 2d ann views that are shown
                foreach (var ann in annotationViews)
                {
                    AnnotationView currentView = (AnnotationView)ann;
                    Feature feature = (Feature)currentView;

                    //Note IsActive() is not reliable on Models
                    //Note IsCurrent() is not reliable on Models
                    if (currentView.IsShown() && currentView.Always2D)
                    {
                        currSheetName = feature.Name;
                        break;
                    }

                }//end index ann in annView
            }
            
            return currSheetName;
        }//end GetCurrentAnnotationView

        public static int GetAnnotationViewIndex(ModelDoc2 swModel, string annotationViewName)
        {
            if (annotationViewName == "" || annotationViewName == null)
                return 0;

            //Get index of this ann view
            string[] annViews = GetAnnotationViewList(swModel);
            try
            {
                // The index is 0-based and is -1 when the name is not in the list. An empty or
                // null name returns 0.
                int index = annViews.ToList().IndexOf(annotationViewName);
                return index;
            }
            catch(Exception ex)
            {
                //Do nothing
            }

            return 0; //could not get annotation view name
        }//end GetAnnotationViewIndex

        /// <summary>
        /// Determines if the current annotation view is "Always 2D"
        /// </summary>
        /// <param name="swDoc"></param>
        /// <returns></returns>
        public static bool Is2DannotationView(ModelDoc2 swDoc)
        {
            if (!ActiveDocIsDwg(swDoc))
            {
                string currSheetName = GetCurrentAnnotationView(swDoc);
                var annotationViews = swDoc.Extension.AnnotationViews;
                foreach (var ann in annotationViews)
                {
                    AnnotationView currentView = (AnnotationView)ann;
                    Feature feature = (Feature)currentView;
                    // The view is looked up by the name GetCurrentAnnotationView returned. An
                    // empty name matches no feature, so the result is false.
                    if (feature.Name == currSheetName)
                    {
                        if (currentView.Always2D)
                            return true;
                    }
                }
            }

            return false;
        }//end Is2DannotationView

        public static bool IsRefModelAssy(ISldWorks swApp, ILogger logger)
        {
            if (swApp == null)
                return false;

            ModelDoc2 swDwg = swApp.ActiveDoc;
            if (swDwg == null)
                return false;

            try
            {
                //Get referenced models
                List<string> refModelsList = General.GetReferencedModels(swDwg);

                //Get currently open documents
                var openDocs = swApp.GetDocuments();

                //For each open doc, check against referenced models
                foreach (ModelDoc2 swDoc in openDocs)
                {
                    //Compare open doc path to primary referenced model path
                    if (swDoc.GetPathName().ToLower() == refModelsList[0].ToLower() &&
                        swDoc.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {  
                        return true;
                    }//end if paths match
                    
                }//next swDoc
            }//end try
            catch (Exception ex)
            {
                //Log eror getting reference model
                logger.Error(ex.Message);
            }
            finally
            { Log.CloseAndFlush(); }

            return false;
        }//end IsRefModelAssy

        public static ModelDoc2 GetPrimaryRefModel(ISldWorks swApp, ILogger logger)
        {
            ModelDoc2 swDwg = swApp.ActiveDoc;
            if (swDwg == null)
                return null;

            try
            {
                //Get referenced models
                List<string> refModelsList = General.GetReferencedModels(swDwg);

                //Get currently open documents
                var openDocs = swApp.GetDocuments();

                //For each open doc, check against referenced models
                foreach (ModelDoc2 swDoc in openDocs)
                {
                    //Compare open doc path to primary referenced model path
                    if (swDoc.GetPathName().ToLower() == refModelsList[0].ToLower())
                    {
                        return swDoc;
                    }//end if paths match

                }//next swDoc
            }//end try
            catch (Exception ex)
            {
                //Log eror getting reference model
                logger.Error(ex.Message);
            }
            finally
            { Log.CloseAndFlush(); }

            return null;
        }//end GetPrimaryRefModel

        public static string ExportAsPdf(ISldWorks swApp, ModelDoc2 swDwg, ILogger logger)
        {
            //Create a temp target folder
            string tmpFolder = @"C:\Temp";
            if (!Directory.Exists(tmpFolder))
            {
                try
                {
                    Directory.CreateDirectory(tmpFolder);
                }
                catch (Exception ex)
                {
                    // If creating the folder fails, the error is logged and the check below
                    // returns an empty string.
                    EventLogger.LogError(logger, ex, "Unable to create temp folder");
                    Log.CloseAndFlush();
                }
            }

            if (Directory.Exists(tmpFolder))
            {
                //Create the pdf file name
                string fileName = Path.GetFileNameWithoutExtension(swDwg.GetPathName())
                                  + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + ".pdf";

                //Get Full path of temp file
                var tmpFilename = Path.Combine(tmpFolder, fileName);

                //File export options
                var swDwgDoc = (DrawingDoc)swDwg;
                object sheetNames = swDwgDoc.GetSheetNames();
                ExportPdfData exportData = swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);
                // Only the current sheet is exported. The full list of names is still passed as
                // the sheets argument.
                exportData.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportCurrentSheet, sheetNames);

                int errors = 0;
                int warnings = 0;
                bool pdfExported = false;
                try
                {
                    pdfExported = swDwg.Extension.SaveAs(tmpFilename,
                                                            (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                                                            0,
                                                            exportData, ref errors, ref warnings);

                }
                catch (Exception ex)
                {
                    //return empty failed
                }

                // An empty string means the export failed, the export threw, or the folder could
                // not be created.
                if (pdfExported)
                    return tmpFilename;

                else
                    return "";

            }//end if tmp folder exists

            return "";
        }//end ExportAsPdf

        /// <summary>
        /// Returns the template file name of the current drawing sheet
        /// and records it against the sheet name
        /// </summary>
        /// <param name="swDwg"></param>
        /// <returns></returns>
        public static string GetSheetTemplateFilename(ModelDoc2 swDwg, ref Dictionary<string, string> sheetTemplates)
        {
            //Check if doc is drawing
            if (swDwg.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
                return null;

            //Get current sheet name
            var swDrawing = (DrawingDoc)swDwg;
            int currSheetIndex = GetCurrentSheetIndex(swDwg);
            string currSheetName = GetSheetNameByIndex(swDwg, currSheetIndex);

            //Get template
            var swSheet = swDrawing.GetCurrentSheet();
            string templateName = swSheet.GetTemplateName();

            //Check if file has absolute path, instead of relative
            if (!Path.IsPathRooted(templateName))
                return ""; // Leave this as isn't a template file - would require confirmation of template path

            //Get file name from complete path
            var currTemplatePath = System.IO.Path.GetFileName(templateName);

            //Save to sheet template dictionary if not there already
            if (sheetTemplates != null)
                if (!sheetTemplates.ContainsKey(currSheetName))
                    sheetTemplates.Add(currSheetName, currTemplatePath);

            //Return current sheet template
            return currTemplatePath;

        }//end GetSheetTemplateFilename

        public static List<string> GetSheetOrder(ModelDoc2 swDwg)
        {
            //Check if doc is drawing
            if (swDwg.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
                return null;

            //Get the sheet creation order
            var swDrawing = (DrawingDoc)swDwg;
            string[] sheetNames = swDrawing.GetSheetNames();

            List<string> currSheetOrder = null;
            // An empty sheet array gives null, the same as a non-drawing. The sheet comparison
            // methods treat null as "no change".
            if (sheetNames != null && sheetNames.Length > 0)
            {
                //Convert string[] to list
                currSheetOrder = sheetNames.ToList();
            }//end if sheetNames > 0

            return currSheetOrder;
        }//end GetSheetOrder

        /// <summary>
        /// Checks if a sheet name has changed
        /// </summary>
        /// <param name="currentSheetOrder"></param>
        /// <param name="prevSheetOrder"></param>
        /// <returns></returns>
        public static bool SheetRenamed(List<string> currentSheetOrder, List<string> prevSheetOrder)
        {
            //Check if lists are null
            if (currentSheetOrder == null || prevSheetOrder == null)
                return false;

            //Check if a sheet was added or removed
            if (currentSheetOrder.Count() != prevSheetOrder.Count())
                return false;

            //Check if prev was renamed - by rule, only check the previous in this case
            // Count > 1 handled and prevents accidentally identifying an added or removed sheet
            // Only 1 sheet can be renamed per Solidworks Save so it must be this
            var renamedSheetCount = prevSheetOrder
                                .Select((value, index) => new { value, index })
                                .Count(x => currentSheetOrder[x.index] != x.value);

            //Sheet has only been renamed if a single sheet name at a single index position is different
            if (renamedSheetCount == 1)
                return true;
            else
                return false;
        }//end SheetRenamed

        /// <summary>
        /// Determines whether a swDrawing sheet order has changed
        /// </summary>
        /// <param name="currentSheetOrder"></param>
        /// <param name="prevSheetOrder"></param>
        /// <returns></returns>
        public static bool SheetOrderChanged(List<string> currentSheetOrder, List<string> prevSheetOrder)
        {
            //Check if lists are null
            if (currentSheetOrder == null || prevSheetOrder == null)
                return false;

            // Equal counts are required so that an added or removed sheet is reported by
            // SheetAdded or SheetRemoved, not by this method.
            if (currentSheetOrder.Count() != prevSheetOrder.Count())
                return false; //Sheet added or removed

            //Check if sheets reordered
            bool sheetOrderChanged = currentSheetOrder.SequenceEqual(prevSheetOrder);
            return !sheetOrderChanged;
        }//end SheetOrderChanged

        /// <summary>
        /// Checks if a sheet was added on the swDrawing
        /// </summary>
        /// <param name="currentSheetOrder"></param>
        /// <param name="prevSheetOrder"></param>
        /// <returns></returns>
        public static bool SheetAdded(List<string> currentSheetOrder, List<string> prevSheetOrder)
        {
            //Check if lists are null
            if (currentSheetOrder == null || prevSheetOrder == null)
                return false;

            //Check if sheet count changed
            if (currentSheetOrder.Count() == prevSheetOrder.Count())
                return false; //No sheet added or removed

            //Sheet was added
            if (currentSheetOrder.Count() > prevSheetOrder.Count())
                return true;

            return false;
        }//end SheetAdded

        /// <summary>
        /// Checks if a sheet was removed on the swDrawing
        /// </summary>
        /// <param name="currentSheetOrder"></param>
        /// <param name="prevSheetOrder"></param>
        /// <returns></returns>
        public static bool SheetRemoved(List<string> currentSheetOrder, List<string> prevSheetOrder)
        {
            //Check if lists are null
            if (currentSheetOrder == null || prevSheetOrder == null)
                return false;

            //Check if sheet count changed
            if (currentSheetOrder.Count() == prevSheetOrder.Count())
                return false; //No sheet added or removed

            //Sheet was removed
            if (currentSheetOrder.Count() < prevSheetOrder.Count())
                return true;

            return false;
        }//end SheetRemoved

        /// <summary>
        /// Collects the note annotations on the current drawing sheet
        /// </summary>
        /// <param name="swDwg"></param>
        public static SheetAnnotations GetCurrentSheetAnnotations(ModelDoc2 swDwg)
        {
            SheetAnnotations sheetAnnotations = new SheetAnnotations();
            List<AnnotationInfo> annotationInfoList = new List<AnnotationInfo>();

            //Check if active doc is drawing
            if (!ActiveDocIsDwg(swDwg))
                return null;

            try
            {
                var swDrgDoc = (DrawingDoc)swDwg;

                //Search all drawing views on current sheet
                var currentView = (View)swDrgDoc.GetFirstView();
                // All views are scanned, including the sheet view, so notes placed directly on the
                // sheet are collected too.
                while (currentView != null)
                {
                    object[] annotations = currentView.GetAnnotations();

                    //Search annotations in each view
                    if (annotations != null)
                    {
                        foreach (var annotation in annotations)
                        {
                            Annotation swAnnotation = (Annotation)annotation;
                            if (swAnnotation.GetType() == (int)swAnnotationType_e.swNote)
                            {
                                Note swNote = null;
                                try
                                {
                                    swNote = (Note)swAnnotation.GetSpecificAnnotation();
                                }
                                catch(Exception ex)
                                {
                                    //ignore - cannot find note so will return null;
                                }

                                if (swNote != null)
                                {
                                    string noteText = swNote.GetText();

                                    // Blank notes are skipped. Position values 0 and 1 are the x
                                    // and y of the annotation.
                                    if (noteText != "")    //omits blank notes
                                    {
                                        dynamic notePos = swAnnotation.GetPosition();
                                        string tagName = swNote.GetName();
                                        bool hasLeader = (swAnnotation.GetLeaderCount() > 0) ? true : false;
                                        // The tag prefix marks notes linked to a note flag.
                                        bool linkedVersaNote = tagName.Contains("VersaNote_Flag_ID_");
                                        LinkedAnnInfo linkedAnnInfo = LinkedFlagAnns.GetLinkedAnnInfoFromTag(tagName, noteText, swNote.TagName);

                                        annotationInfoList.Add(new AnnotationInfo
                                        {
                                            NoteText = noteText,
                                            HasLeader = hasLeader,
                                            LinkedVersaNote = linkedVersaNote,
                                            LinkedNoteId = linkedAnnInfo.noteID,
                                            LinkedAnnText = linkedAnnInfo.fullText,
                                            xCoord = (double)notePos[0],
                                            yCoord = (double)notePos[1]
                                        });
                                    }//end if noteText != ''
                                }//end if note exists
                            }//end if swAnnotation
                        }//next annotation
                    }//end if annotations not null

                    //Get next drawing view
                    currentView = (View)currentView.GetNextView();

                }//next view

            }//end try
            catch (Exception ex)
            {
                //ignore - return empty annotation list
            }


            sheetAnnotations.AnnotationInfo = annotationInfoList.ToArray();
            return sheetAnnotations;
        }//end GetCurrentSheetAnnotations

        #endregion

        public static void EnableDisableGraphicsUpdates(ModelDoc2 swDoc, bool enable)
        {
            if (swDoc == null)
                return;

            // Suspend graphics and display rendering to prevent SolidWorks UI updates
            var swActiveView = (ModelView)swDoc.ActiveView;
            // The same flag enables or disables the graphics and the feature tree, so callers
            // should make matching calls with false and then true.
            swActiveView.EnableGraphicsUpdate = enable;

            // Also disable the SolidWorks UI elements
            swDoc.FeatureManager.EnableFeatureTree = enable;
            swDoc.FeatureManager.EnableFeatureTreeWindow = enable;
        }//end EnableDisableGraphicsUpdates

        /// <summary>
        /// Reads the dwg sheet format version and compares it to the version in the template.
        /// If the template version is newer and updates are not mandatory, a toast notification is
        /// displayed that allows the user to update the sheet format.
        /// If updates are mandatory, the sheet format is updated automatically.
        /// </summary>
        /// <param name="swDwg"></param>
        /// <param name="template"></param>
        /// <param name="disableToast"></param>
        public static void CheckAndUpdateSheetFormat(ModelDoc2 swDwg, Template template, bool disableToast)
        {
            //Check if doc is drawing
            if (!ActiveDocIsDwg(swDwg))
                return;

            //Check if dwg is opened readonly
            if (swDwg.IsOpenedReadOnly())
                return;

            //Check if sheet update not disabled
            if (template?.NoteSettings.EnableSheetFormatUpdates == false)
                return;

            //Get sheet template info
            DwgTemplateInfo templateInfo = GetDwgTemplateInfo(swDwg, template);
            if (templateInfo == null)
                return;

            //Get sheet format version (Default is 0)
            if (templateInfo.SheetFormatVersion == 0)
                return; //No current sheet format version, no reason to check for updates

            //Compare to version in template
            var currentVer = General.GetCustomPropertyValue(swDwg, template.NoteSettings.VersionProperty);
            int currentVerInt = 0;
            // A missing or non-numeric property parses to 0, so any template version above 0
            // counts as newer.
            int.TryParse(currentVer, out currentVerInt);

            //Confirm if the current version in dwg is the same or newer than template
            if (templateInfo.SheetFormatVersion > currentVerInt)
            {
                //Check if not mandatory
                if (!template.NoteSettings.SheetFormatUpdatesMandatory)
                {
                    // For optional updates, the update is deferred to the toast click action. The
                    // captured drawing and version are used when the user clicks.
                    Action a = () => UpdateSheetFormat(swDwg, templateInfo.SheetFormatVersion, template.NoteSettings.VersionProperty);
                    HelperMethods.ShowToast("Drawing Sheet Format Out of Date", "Click here to update the sheet format",
                                             Notification.Wpf.NotificationType.Information, false, false, a, disableToast);
                }
                else
                {
                    //Update sheet format
                    UpdateSheetFormat(swDwg, templateInfo.SheetFormatVersion, template.NoteSettings.VersionProperty);
                    HelperMethods.ShowToast("Drawing Sheet Format Updated", "The drawing sheet format has automatically been updated",
                                             Notification.Wpf.NotificationType.Information, false, false, null, disableToast);
                }
            }
        }//end CheckAndUpdateSheetFormat

        /// <summary>
        /// Updates all sheet formats on a drawing by reloading the sheet format template
        /// Also updates the custom property 
        /// </summary>
        /// <param name="swDwg"></param>
        private static void UpdateSheetFormat(ModelDoc2 swDwg, int latestSheetFormatVersion, string versionPropName)
        {
            var swDrawing = (DrawingDoc)swDwg;

            //Save the active sheet name
            var swActiveSheet = swDrawing.GetCurrentSheet();
            string origSheetName = swActiveSheet.GetName();

            //Get the first model view to suspend graphics updates
            var swActiveView = (ModelView)swDwg.GetFirstModelView();

            try
            {
                //Suspend graphics and display rendering 
                //Prevents SolidWorks UI updates from intefering with view changes.
                swActiveView.EnableGraphicsUpdate = false;

                //Reload the currently active sheet only
                swActiveSheet.ReloadTemplate(false);

                //Get all sheet names
                var sheetNames = (object[])swDrawing.GetSheetNames();
                foreach (string sheetName in sheetNames)
                {
                    //Skip the active sheet
                    if (sheetName == origSheetName)
                        continue;

                    //Activate the non-active sheet and reload its template
                    ActivateSheet(swDwg, sheetName, false);
                    Sheet swSheet = swDrawing.GetCurrentSheet();
                    swSheet.ReloadTemplate(false);
                }

                //Switch back to the originally active sheet
                ActivateSheet(swDwg, origSheetName, false);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                //restore the model view's internal graphics update state
                swActiveView.EnableGraphicsUpdate = true;
            }

            //Update the sheet format version custom property
            var custPropManager = swDwg.Extension.CustomPropertyManager[""];
            // The value is stored as a number and replaces any existing value.
            custPropManager.Add3(versionPropName, (int)swCustomInfoType_e.swCustomInfoNumber, latestSheetFormatVersion.ToString(), (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);

        }//end UpdateSheetFormat

    }//end class


}//end namespace

/*
 * Reads SolidWorks documents and changes drawings. It collects custom property names from a
 * drawing and the first model it references, or from a part or assembly. It lists and picks
 * annotation views of 3D models and checks whether a drawing's referenced model is an open
 * assembly. It exports every drawing sheet to a timestamped PDF. It places a QR picture on the
 * first sheet using template settings reread from disk. AddQRCode relies on GetDwgTemplateInfo
 * matching the drawing's template path, on GenerateQR returning an image path or "", and on the
 * shared SuppressQRDeleteMessage flag while the old picture is deleted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using DrawingNotesXML;
using System.Linq;
using System.Windows.Controls;
using Serilog;
using System.IO;
using QRCoder;
using System.Drawing;
using System.Collections.ObjectModel;
using DrawingNotes.Notes;
using System.Net.Http;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Enums;
using static Enums.ExceptionHandler_e;
using System.Reflection;
using System.Net.Http.Headers;
using Notifications.Wpf;
using System.Windows.Media;
using NoteXML;
using MahApps.Metro.Controls;
using DrawingNotesXML.ChildClasses;
using static Notes.NotePadPropertyChanged;

namespace DrawingNotes.Notes
{
    public static partial class SWxMethods
    {
        #region Document Changing Methods
        /// <summary>
        /// Returns drawing-level property names first, with ModelProp false, then the referenced
        /// model's names, with ModelProp true, so a name present on both appears twice. A part or
        /// assembly yields only model entries.
        /// </summary>
        public static ObservableCollection<ContextMenuModel> GetCustomProperties(ModelDoc2 swDoc)
        {
            ObservableCollection<ContextMenuModel> customPropChanges = new ObservableCollection<ContextMenuModel>();

            // A null document yields an empty collection, not null.
            if (swDoc == null) { return customPropChanges; }
            
            string Icon;
            string PropType;
            CustomPropertyManager swModelcPropMgr = null;
            ModelDoc2 swPropDoc = null;

            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                // The empty configuration name selects the document-level custom properties rather
                // than those of a configuration.
                swModelcPropMgr = swDoc.Extension.get_CustomPropertyManager(""); //This gets drawing properties
                var arryPropNames = swModelcPropMgr.GetNames(); //get property names
                if (arryPropNames != null)
                {
                    // Set icon and tooltip
                    Icon = "Images\\DwgIconSmall.png";
                    PropType = "Drawing Custom Property";

                    foreach (var propName in arryPropNames)
                    {
                        customPropChanges.Add(new ContextMenuModel()
                        {
                            DisplayText = propName,
                            ItemType = Enums.ContextMenuType_e.Custom,
                            ModelProp = false,
                            ImagePath = Icon,
                            IconToolTipText = PropType,
                        });
                    }
                }
                // Walks the views until one has a referenced document. Its reference is read
                // before advancing, so the last view is still checked when the loop stops. An
                // exception from ReferencedDocument is ignored, so a view without a model does not
                // end the search.
                DrawingDoc swDrawing = (DrawingDoc)swDoc;
                //Find the first model in the drawing
                View swView = swDrawing.GetFirstView();
                while (swView != null)
                {
                    try
                    {
                        swPropDoc = swView.ReferencedDocument;
                    }
                    catch (Exception ex) { }

                    swView = swView.GetNextView();
                    if (swView == null)
                        { break; }

                    if (swPropDoc != null)
                        break;
                }
            }
            else //Part or Assembly
            {
                // A part or assembly carries its own model properties.
                swPropDoc = swDoc;
            }

            if (swPropDoc != null)
            {
                swModelcPropMgr = swPropDoc.Extension.get_CustomPropertyManager("");
                var arryPropNames = swModelcPropMgr.GetNames(); //get property names
                if (arryPropNames != null)
                {
                    // Set icon and tooltip
                    Icon = "Images\\PartIconSmall.png";
                    PropType = "Model Custom Property";

                    foreach (var propName in arryPropNames)
                    {
                        customPropChanges.Add(new ContextMenuModel()
                        {
                            DisplayText = propName,
                            ItemType = Enums.ContextMenuType_e.Custom,
                            ModelProp = true,
                            ImagePath = Icon,
                            IconToolTipText = PropType,
                        });
                    }
                }
            }
            return customPropChanges;
        }
        #endregion

        #region Annotation View

        /// <summary>
        /// Returns the distinct names of annotation views that are assigned. Unassigned views are
        /// skipped. A null document or a drawing gives an empty array.
        /// </summary>
        public static string[] GetAnnotationViewList(ModelDoc2 swDoc)
        {
            List<string> viewNames = new List<string>();
            if (swDoc == null) { return viewNames.ToArray(); }
            if (swDoc.GetType() == (int)swDocumentTypes_e.swDocDRAWING) { return viewNames.ToArray(); }
            AnnotationView annView = null;
            object[] avlist = (object[])swDoc.Extension.AnnotationViews;
            for (int i = 0; i < avlist.Length; i++)
            {
                annView = (AnnotationView)avlist[i];
                // The same COM object is read through both interfaces: AnnotationView for its
                // flags and Feature for its name.
                Feature feat = (Feature)annView;
                if (!annView.UnassignedView)
                {
                    if (!viewNames.Contains(feat.Name))
                    { viewNames.Add(feat.Name); }
                }
            }
            return viewNames.ToArray();
        }

        /// <summary>
        /// First looks for a shown, assigned view that is not Always2D. Only if none is found does
        /// it take the first shown Always2D view. It returns "" when ActiveDocIsDwg reports a
        /// drawing or no view qualifies.
        /// </summary>
        public static string GetCurrentAnnotationView(ModelDoc2 swDoc)
        {
            if (ActiveDocIsDwg(swDoc)) { return ""; }
            string currentAnnotationView = "";
            foreach (AnnotationView annView in swDoc.Extension.AnnotationViews)
            {
                Feature feat = (Feature)annView;
                if (annView.IsShown() && !annView.Always2D && !annView.UnassignedView)
                {
                    currentAnnotationView = feat.Name;
                    break;
                }
            }

            if (currentAnnotationView == "")
            {
                foreach (AnnotationView annView in swDoc.Extension.AnnotationViews)
                {
                    if (annView.IsShown() && annView.Always2D)
                    {
                        Feature feat = (Feature)annView;
                        currentAnnotationView = feat.Name;
                        break;
                    }
                }
            }

            return currentAnnotationView;
        }

        /// <summary>
        /// The index is a position in the filtered list from GetAnnotationViewList, not among all
        /// annotation views. With views ["Front","Top"], "Top" gives 1. A name not in the list
        /// gives -1 from IndexOf, while an empty or null name gives 0.
        /// </summary>
        public static int GetAnnotationViewIndex(ModelDoc2 swModel, string annotationViewName)
        {
            if (annotationViewName == "" || annotationViewName == null) { return 0; }
            string[] views = GetAnnotationViewList(swModel);
            try
            {
                return views.ToList().IndexOf(annotationViewName);
            }
            catch (Exception ex) { }
            return 0;
        }

        /// <summary>
        /// True only when the view chosen by GetCurrentAnnotationView is an Always2D view. A
        /// drawing always gives false.
        /// </summary>
        public static bool Is2DannotationView(ModelDoc2 swDoc)
        {
            if (!ActiveDocIsDwg(swDoc))
            {
                string currentView = GetCurrentAnnotationView(swDoc);
                foreach (AnnotationView annView in swDoc.Extension.AnnotationViews)
                {
                    Feature feat = (Feature)annView;
                    if (feat.Name == currentView && annView.Always2D) { return true; }

                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Compares the first path from GetReferencedModels, ignoring case, with each open
        /// document's path. It returns true only when the match is an assembly. An empty reference
        /// list or any other error is logged and gives false.
        /// </summary>
        public static bool IsRefModelAssy(ISldWorks swApp, ILogger logger)
        {
            ModelDoc2 drawingDoc = swApp.ActiveDoc;
            try
            {
                var refDoc = GetReferencedModels(drawingDoc);
                var models = swApp.GetDocuments();
                foreach (ModelDoc2 model in models)
                {
                    if (model.GetPathName().ToLower() == refDoc[0].ToLower() && model.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                return false;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        #region File Saving and QR Code

        /// <summary>
        /// Exports every sheet of the drawing to a PDF in the temp folder and returns the full
        /// path. It returns "" if the folder can't be created or the save fails.
        /// </summary>
        public static string ExportAsPDFandOpen(ISldWorks swApp, ModelDoc2 swDwg , ILogger logger)
        {
            string myTempFolder = @"C:\Temp";
            //try to create a temp folder
            if (!Directory.Exists(myTempFolder))
            {
                try
                {
                    Directory.CreateDirectory(myTempFolder);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(logger, ex, "Unable to create temp folder");
                    // On failure the folder check below still runs and skips the export, so the
                    // method returns "".
                    Log.CloseAndFlush();
                }
            }

            // Attempt to export pdf if temp folder exists
            if (Directory.Exists(myTempFolder))
            {
                // The timestamp is appended directly to the drawing's file name with no separator.
                // "hh" is a 12-hour clock with no AM/PM marker, so a morning and an afternoon
                // export can produce the same name.
                string pdfName = Path.GetFileNameWithoutExtension(swDwg.GetPathName()) + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss")+ ".pdf";
                string pdfFile = Path.Combine(myTempFolder, pdfName);
                DrawingDoc swDrawing = (DrawingDoc)swDwg;
                var sheetNames = swDrawing.GetSheetNames();
                var exportPDFData = (ExportPdfData)swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);
                // Passing all sheet names with the specified-sheets option makes the export
                // include every sheet, not only the active one.
                exportPDFData.SetSheets((int)swExportDataSheetsToExport_e.swExportData_ExportSpecifiedSheets, sheetNames);
                int errors = 0;
                int warnings = 0;
                bool status = false;
                try
                {
                    // An exception here leaves status false, so the caller receives "".
                    status = swDwg.Extension.SaveAs(pdfFile, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, 0, exportPDFData, ref errors, ref warnings);
                }
                catch(Exception ex)
                {}
                if (status)
                {
                    return pdfFile;
                }
                else
                { return ""; }
                
            }
            return "";
        }

        /// <summary>
        /// Returns the first template entry whose TemplatePath equals the drawing's current
        /// template path, ignoring case. It returns null when no entry matches or no entries exist.
        /// </summary>
        public static DwgTemplateInfo GetDwgTemplateInfo(ModelDoc2 swDwg, Template template)
        {
            DwgTemplateInfo[] templates = template.NoteSettings.DwgTemplateInfo;
            if (templates == null) { return null; }

            foreach (DwgTemplateInfo dwgTemplateInfo in templates)
            {
                string currentTemplate = SWxMethods.GetDwgTemplatePath(swDwg);
                if (dwgTemplateInfo.TemplatePath.ToLower() == currentTemplate.ToLower())
                {
                    return dwgTemplateInfo;
                }
            }
            return null;
        }

        public static void AddQRCode(ModelDoc2 swDwg, Template template, DwgTemplateInfo dwgTemplateInfo, Serilog.ILogger logger, bool newDrawing = false)
        {
            //Get the latest drawing template settings from disk instead from memory
            template = DrawingNotesXML.NoteDeserializer.ReadXMLTemplate(Settings.Default.StoredTemplatePath);
            dwgTemplateInfo = SWxMethods.GetDwgTemplateInfo(swDwg, template);
            if (dwgTemplateInfo == null)  //Template seetings not found for current drawing
                { return; }
            //only add on first sheet
            int sheetIndex = GetCurrentSheetIndex(swDwg);
            //Clear out old QR Image if not a new drawing
            if (dwgTemplateInfo.EnableQR && sheetIndex == 1)
            {

                //try to generate QR Code with extended ASCII characters
                string strQRCode = GetQRString(swDwg, template.QRSettings, template.QRSettings.QRSeparator);
                string saveFilePath = GenerateQR(strQRCode, logger);

                // An empty path from GenerateQR means no image was produced, and the drawing is
                // left unchanged.
                if (saveFilePath != "")
                {
                    DrawingDoc swDrawing;
                    // For an existing drawing, the first feature named QR_IMAGENAME is deleted
                    // before the new picture goes in. A failed delete just stops the search.
                    if (!newDrawing)
                    {
                        object[] vFeats = (object[])swDwg.FeatureManager.GetFeatures(false);

                        foreach (object vFeat in vFeats)
                        {
                            var swFeat = (Feature)vFeat;
                            if (swFeat.Name == SWxMethods.QR_IMAGENAME)
                            {
                                try
                                {
                                    swFeat.Select(false);
                                    // The shared flag is set only for the duration of the delete
                                    // call.
                                    SuppressQRDeleteMessage = true;
                                    swDwg.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Absorbed);
                                    SuppressQRDeleteMessage = false;
                                    break;
                                }
                                catch (Exception ex)
                                { break; }
                            }

                        }
                    }

                    //Need to edit sheet format
                    swDrawing = (DrawingDoc)swDwg;
                    // When the QR belongs on the sheet format, the format is opened for editing so
                    // the picture is placed there. EditSheet below returns to the sheet
                    // afterwards.
                    if (dwgTemplateInfo.QROnSheetFormat)
                    {
                        swDrawing.EditTemplate();
                    }
                    var swView = (ModelView)swDwg.GetFirstModelView();
                    // Graphics updates are off during insertion and restored in the finally block,
                    // even if insertion throws.
                    swView.EnableGraphicsUpdate = false;
                    try
                    {
                        swDwg.SketchManager.InsertSketch(true); // Exit any in progress sketch
                        // InsertSketch(true) toggles sketch mode and is called before and after
                        // the picture is inserted.
                        var swPic = swDwg.SketchManager.InsertSketchPicture2(saveFilePath, true);
                        if (swPic != null)
                        {
                            var pictureFeature = swPic.GetFeature();
                            // Naming the feature QR_IMAGENAME lets a later call find and delete
                            // it.
                            pictureFeature.Name = QR_IMAGENAME;

                            // Settings are in millimetres and the API takes metres, so QRSize 25
                            // becomes 0.025 and QRxCoord 180 becomes 0.18.
                            swPic.SetSize(dwgTemplateInfo.QRSize / 1000d, dwgTemplateInfo.QRSize / 1000d, true);
                            swPic.SetOrigin(dwgTemplateInfo.QRxCoord / 1000d, dwgTemplateInfo.QRyCoord / 1000d);
                        }
                        else
                        {
                            logger.Error("Failed to insert QR image " + saveFilePath);
                            Log.CloseAndFlush();
                        }

                        swDwg.SketchManager.InsertSketch(true); // Exit Sketch
                        // Rebuilds the drawing after the sketch edits.
                        swDwg.EditRebuild3();
                    }
                    catch (Exception ex) { }
                    finally
                    {swView.EnableGraphicsUpdate = true;}

                    if (dwgTemplateInfo.QROnSheetFormat)
                    {
                        swDrawing.EditSheet();
                    }
                    //Remove QR File
                    try
                    { File.Delete(saveFilePath); }
                    catch (Exception ex)
                    { }
                }
            }
        }
        #endregion
    }
}

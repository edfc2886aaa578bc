/*
 * Builds a QR code from drawing and model properties and places it as a named sketch picture on a
 * drawing, replacing an earlier one, and keeps that picture from being deleted. AddQRCode reloads
 * the template from stored settings and builds the text with GetQRString, which fetches each value
 * through GetFieldValue. GenerateQR renders that text to a temporary PNG, which AddQRCode inserts,
 * sizes and positions before deleting the file. NotifyIfDeleteIxvadorQR looks for the same feature
 * name in a selection. SuppressQRDeleteMessage is raised only around AddQRCode's own deletion of
 * the old picture.
 */
using System;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DrawingNotesXML;
using QRCoder;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using swconst = SolidWorks.Interop.swconst;

namespace DrawingNotes.SWxMethods
{
    public class QrCode
    {
        /// <summary>
        /// The picture feature gets this name, which is how both replacement and the delete guard
        /// find it again.
        /// </summary>
        public const string QR_IMAGENAME = "Ixvador_Note_QR";
        /// <summary>
        /// GetQRString turns each occurrence of this marker into Environment.NewLine, so template
        /// text can carry line breaks.
        /// </summary>
        public const string QR_NEW_LINE_CHAR = "⤶";
        public static bool SuppressQRDeleteMessage { get; private set; }

        public static void AddQRCode(ModelDoc2 swDwg, Template template, DwgTemplateInfo dwgTemplateInfo, ILogger logger, bool newDrawing = false)
        {
            // Both the template and dwgTemplateInfo arguments are replaced here, so the values
            // passed in are not used.
            template = NoteDeserializer.ReadXMLTemplate(Settings.Default.StoredTemplatePath, false);
            dwgTemplateInfo = General.GetDwgTemplateInfo(swDwg, template);
            if (dwgTemplateInfo == null) return;
            int currentSheetIndex = General.GetCurrentSheetIndex(swDwg);
            // A code is added only when the template enables QR and General.GetCurrentSheetIndex
            // returns 1.
            if (dwgTemplateInfo.EnableQR && currentSheetIndex == 1)
            {
                string qrString = GetQRString(swDwg, template.QRSettings, template.QRSettings.QRSeparator);
                string filePath = GenerateQR(qrString, logger);
                // An empty path means GenerateQR could not save the image, so nothing is changed.
                if (filePath != "")
                {
                    //If re-applying QR code, delete old QR code first
                    if (!newDrawing)
                    {
                        // Only the first feature with the QR name is deleted; the loop stops after
                        // it, and an exception also ends the search.
                        foreach (Feature swFeature in swDwg.FeatureManager.GetFeatures(false))
                        {
                            if (swFeature.Name == QR_IMAGENAME)
                            {
                                try
                                {
                                    swFeature.Select(false);
                                    SuppressQRDeleteMessage = true;
                                    swDwg.Extension.DeleteSelection2((int)swDeleteSelectionOptions_e.swDelete_Absorbed);
                                    SuppressQRDeleteMessage = false;
                                    break;
                                }
                                catch (Exception) { break; }
                            }
                        }
                    }

                    DrawingDoc swDrawing = (DrawingDoc)swDwg;
                    // In sheet-format mode the picture is inserted into the sheet format, and
                    // EditSheet below switches back after insertion.
                    if (dwgTemplateInfo.QROnSheetFormat) swDrawing.EditTemplate();
                    ModelView activeView = swDwg.GetFirstModelView();
                    // Redraws stay off during insertion; the finally restores them even if an
                    // insert step throws.
                    activeView.EnableGraphicsUpdate = false;

                    try
                    {
                        // InsertSketch toggles sketch mode, so this call opens a sketch and the
                        // matching call after insertion closes it, leaving the picture in its own
                        // sketch.
                        swDwg.SketchManager.InsertSketch(true);
                        SketchPicture sketchPicture = swDwg.SketchManager.InsertSketchPicture2(filePath, true);
                        if (sketchPicture != null)
                        {
                            Feature sketchFeature = sketchPicture.GetFeature();
                            sketchFeature.Name = QR_IMAGENAME;
                            // Template sizes and coordinates are divided by 1000 because the API
                            // works in metres, so a QRSize of 25 becomes 0.025.
                            sketchPicture.SetSize(dwgTemplateInfo.QRSize / 1000.0, dwgTemplateInfo.QRSize / 1000.0, true);
                            sketchPicture.SetOrigin(dwgTemplateInfo.QRxCoord / 1000.0, dwgTemplateInfo.QRyCoord / 1000.0);
                        }
                        else
                        {
                            logger.Error("Failed to insert QR image " + filePath);
                            Log.CloseAndFlush();
                        }
                        swDwg.SketchManager.InsertSketch(true);
                        swDwg.EditRebuild3();
                    }
                    catch (Exception) { }
                    finally { activeView.EnableGraphicsUpdate = true; }
                    if (dwgTemplateInfo.QROnSheetFormat) swDrawing.EditSheet();
                    // The temporary PNG is no longer needed once inserted; a failed delete is
                    // ignored.
                    try { File.Delete(filePath); }
                    catch (Exception) { }
                }
            }
        }

        private static string GetQRString(ModelDoc2 swDwg, QRSettings qrSettings, string qrSeparator)
        {
            var activeFields = qrSettings.QRFieldSelection;
            var customFields = qrSettings.QRCustomProp;
            string qrString = "";
            string separator = "";
            // A one-character separator goes between fields. With two or more characters, the
            // first opens each field and the last closes it. For "<->" and fields A and B, the
            // text starts with "<", gets "><" between fields and ">" at the end, giving "<A><B>";
            // the middle character is never used. An empty separator just joins the values.
            if (qrSeparator.Length == 1) separator = qrSeparator;
            else if (qrSeparator.Length > 1)
            {
                string startingSeparator = qrSeparator.Substring(0, 1);
                qrString = startingSeparator;
                string endingSeparator = qrSeparator.Substring(qrSeparator.Length - 1, 1);
                separator = endingSeparator + startingSeparator;
            }
            foreach (QRFieldSelection activeField in activeFields)
            {
                if (activeField != null)
                {
                    // The separator depends on FieldIndex, not loop position, so only a field with
                    // index 0 gets no separator before it.
                    if (activeField.FieldIndex > 0) qrString += separator;
                    if (customFields != null)
                    {
                        foreach (var customProp in customFields)
                        {
                            // The property name is prefixed only when a custom-property entry
                            // matches this field and asks for its name.
                            if (customProp.PropName == activeField.FieldValue && customProp.IncludePropertyName)
                            {
                                qrString += customProp.PropName + ": ";
                                break;
                            }
                        }
                    }
                    qrString += GetFieldValue(swDwg, activeField);
                }
            }
            if (qrSeparator.Length > 1) qrString += qrSeparator.Substring(qrSeparator.Length - 1, 1);

            qrString = qrString.Replace(QR_NEW_LINE_CHAR, Environment.NewLine);
            // A placeholder gives the encoder non-empty text when no field yields a value.
            if (qrString == "") qrString = "No Properties Found";
            return qrString;
        }

        private static string GetFieldValue(ModelDoc2 swDwg, QRFieldSelection QRfield)
        {
            string value = "";
            try
            {
                // If the document is not a drawing, this cast throws and the outer catch returns
                // an empty value.
                DrawingDoc swDrawing = (DrawingDoc)swDwg;
                // The fixed SolidWorks fields come from SummaryInfo, the file path or the sheet
                // count; every other name is read as a custom property.
                if (QRfield.FieldValue == "SW-Author(Author)") { value = swDwg.SummaryInfo[2]; }
                else if (QRfield.FieldValue == "SW-Comments(Comments)") { value = swDwg.SummaryInfo[4]; }
                else if (QRfield.FieldValue == "SW-Created Date(Created Date)") { value = $"Created: {swDwg.SummaryInfo[8]}"; }
                else if (QRfield.FieldValue == "SW-Keywords(Keywords)") { value = swDwg.SummaryInfo[3]; }
                else if (QRfield.FieldValue == "SW-Subject(Subject)") { value = swDwg.SummaryInfo[1]; }
                else if (QRfield.FieldValue == "SW-Last Saved By(Last Saved By)") { value = $"Last Saved By: {swDwg.SummaryInfo[5]}"; }
                else if (QRfield.FieldValue == "SW-Last Saved Date(Last Saved Date)") { value = $"Last Saved: {swDwg.SummaryInfo[9]}"; }
                else if (QRfield.FieldValue == "SW-Title(Title)") { value = swDwg.SummaryInfo[0]; }
                else if (QRfield.FieldValue == "SW-Folder Name(Folder Name)") { value = Path.GetDirectoryName(swDwg.GetPathName()); }
                else if (QRfield.FieldValue == "SW-File Name(File Name)") { value = Path.GetFileName(swDwg.GetPathName()); }
                else if (QRfield.FieldValue == "SW-Total Sheets(Total Sheets)") { value = $"Sheet Count: {swDrawing.GetSheetCount()}"; }
                else
                {
                    if (!QRfield.ModelProp)
                    {
                        //Drawing properties
                        try
                        {
                            // An empty configuration name selects the document-level custom
                            // properties.
                            CustomPropertyManager swDrawingPropMgr = swDwg.Extension.CustomPropertyManager[""];
                            value = swDrawingPropMgr.Get(QRfield.FieldValue);
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        //Model properties
                        try
                        {
                            View firstView = swDrawing.GetFirstView();
                            ModelDoc2 refDoc = null;

                            // Views are walked from the first one until a view with a referenced
                            // model document is found; the first such model supplies the property.
                            do
                            {
                                if (firstView != null)
                                {
                                    refDoc = firstView.ReferencedDocument;
                                }
                                firstView = firstView.GetNextView();
                            } while (firstView != null && refDoc == null);
                            if (refDoc != null)
                            {
                                CustomPropertyManager swModelPropMgr = refDoc.Extension.CustomPropertyManager[""];
                                // Get2 returns the evaluated value through the last out parameter,
                                // and the raw value is discarded.
                                swModelPropMgr.Get2(QRfield.FieldValue, out _, out string propVal);
                                value = propVal;
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }

            return value;
        }

        private static string GenerateQR(string qrString, ILogger logger)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            // Error-correction level Q is used, and GetGraphic(4) draws each module as 4 pixels.
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrString, QRCodeGenerator.ECCLevel.Q);
            QRCode qRCode = new QRCode(qrCodeData);
            Image qrImage = qRCode.GetGraphic(4);
            // The file name carries a timestamp to the second in the user's temp folder.
            string filePath = Path.GetTempPath() + "QR" + DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + ".png";

            // CreateNew throws rather than overwriting if a file with that name already exists;
            // that exception is outside the try below.
            using (FileStream fs = new FileStream(filePath, FileMode.CreateNew))
            {
                try { qrImage.Save(fs, System.Drawing.Imaging.ImageFormat.Png); }
                catch (Exception ex) { logger.Error(ex, "An error occurred"); Log.CloseAndFlush(); return ""; }
            }

            return filePath;
        }

        /// <summary>
        /// Returns true and warns when the drawing template enables QR codes and the selection
        /// holds the QR image, so the caller can cancel the delete; otherwise returns false.
        /// </summary>
        public static bool NotifyIfDeleteIxvadorQR(ModelDoc2 swDoc, bool enableQR, bool disableToast)
        {
            try
            {
                SelectionMgr selMgr = swDoc.SelectionManager;
                int selCount = selMgr.GetSelectedObjectCount();

                // Selection indices start at 1.
                for (int i = 1; i <= selCount; i++)
                {
                    object selObj = null;
                    try
                    {
                        // A mark of -1 fetches the selected object whatever its selection mark.
                        selObj = selMgr.GetSelectedObject6(i, -1);
                        if (selObj == null) continue;
                    }
                    catch
                    {
                        continue;
                    }

                    Feature selFeature = null;
                    try
                    {
                        // Selections that are not features fail this cast and stay null, so they
                        // are skipped below.
                        selFeature = (Feature)selObj;
                    }
                    catch (Exception) { }
                    if (enableQR && selFeature != null && selFeature.Name == QR_IMAGENAME)
                    {
                        HelperMethods.ShowToast("Delete QR Code Not Permitted",
                                       "QR codes have been enabled on this drawing template by your administrator and cannot be deleted.",
                                       Notification.Wpf.NotificationType.Warning, false, false, null, disableToast, 4);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Errors from the selection manager are rethrown to the caller rather than treated
                // as "not the QR image".
                throw;
            }
            return false;
        }
    }
}

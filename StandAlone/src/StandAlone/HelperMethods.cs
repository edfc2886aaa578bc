/*
 * Provides static UI and document helpers: a file-open dialog, opening a SolidWorks file through
 * the Document Manager COM API, and toast notifications. The toasts go through one shared
 * notification manager.
 */
using SolidWorks.Interop.swdocumentmgr;
using System;
using System.Windows.Forms;

namespace StandAlone
{
    public class HelperMethods
    {
        #region Class Methods

        public static string BrowseFile(string filterText, string titleText, string initPath = "")
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = filterText;
            openFileDialog1.Title = titleText;
            openFileDialog1.RestoreDirectory = true;

            if (initPath != "")
            {
                openFileDialog1.InitialDirectory = initPath;
            }

            // The dialog result is ignored, so a cancelled dialog returns an empty FileName.
            openFileDialog1.ShowDialog();
            return openFileDialog1.FileName;
        }

        public static SwDMDocument19 OpenInDocMgr(string docMgrKey, string swFilePath, bool openWriteable, out SwDmDocumentOpenError openErrors)
        {
            // The COM class is found by ProgID. If it is not registered, the type is null and
            // CreateInstance throws.
            Type docManagerType = Type.GetTypeFromProgID("SwDocumentMgr.SwDMClassFactory");
            SwDMClassFactory swDocMgrClassFactory = (SwDMClassFactory)Activator.CreateInstance(docManagerType);
            SwDMApplication4 swDocMgr = (SwDMApplication4)swDocMgrClassFactory.GetApplication(docMgrKey);

            SwDmDocumentType swDocType = SwDmDocumentType.swDmDocumentUnknown;
            // The type is picked by substring match on the lowercased path, tested in the order
            // drawing, assembly, part. For example, "x.sldasm.sldprt" is treated as an assembly,
            // and a path with no match stays unknown.
            if (swFilePath.ToLower().Contains(".slddrw")) swDocType = SwDmDocumentType.swDmDocumentDrawing;
            else if (swFilePath.ToLower().Contains(".sldasm")) swDocType = SwDmDocumentType.swDmDocumentAssembly;
            else if (swFilePath.ToLower().Contains(".sldprt")) swDocType = SwDmDocumentType.swDmDocumentPart;

            // The third argument is a read-only flag, hence the negation of openWriteable.
            SwDMDocument19 swDoc = (SwDMDocument19)swDocMgr.GetDocument(swFilePath, swDocType, !openWriteable, out openErrors);
            // Any open error returns null, and the caller reads the reason from openErrors.
            if (openErrors != SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                return null;
            }
            else
            {
                return swDoc;
            }
        }

        /// <summary>
        /// One static manager serves every ShowToast call.
        /// </summary>
        static Notification.Wpf.NotificationManager _notificationManager = new Notification.Wpf.NotificationManager();

        public static void ShowToast(string title, string message, Notification.Wpf.NotificationType notificationType = Notification.Wpf.NotificationType.Information, Action onClickAction=null, bool extraLong=false)
        {
            // Toasts last 4 seconds, or 7 when extraLong is set.
            TimeSpan notificationTimeSpan = TimeSpan.FromSeconds(4);
            if (extraLong) notificationTimeSpan = TimeSpan.FromSeconds(7);

            // Toasts are placed in the area named "WindowArea" and close when clicked, after
            // running onClickAction if one was given.
            _notificationManager.Show(new Notification.Wpf.NotificationContent
            {
                Title = title,
                Message = message,
                Type = notificationType
            }, areaName: "WindowArea", expirationTime: notificationTimeSpan, onClick: onClickAction, onClose: null, CloseOnClick: true, ShowXbtn: true);
        }

        #endregion
    }
}

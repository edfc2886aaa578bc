/*
 * Connects the add-in to host events at two levels. SwAddin attaches and detaches its
 * application-level handlers, and one DocumentEventHandler subclass per part, assembly or drawing
 * subscribes to that document's save, delete, selection and destroy events. The base class holds
 * the shared logic: writing the cached note XML into the document's storage, cancelling deletes of
 * the add-in's tolerance frames, clearing selections the template forbids, and detaching and
 * dropping cached notes on destroy. The subclasses differ in the typed document interface they
 * cast to. Drawings add a QR refresh on save and run a QR delete check ahead of the base check.
 */
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using VersaNoteLicense;

namespace DrawingNotes
{
    /// <summary>
    /// Subscribes the host's application events to the SwAddin handlers. Attached in ConnectToSW
    /// through AttachEventHandlers and detached in DisconnectFromSW.
    /// </summary>
    public partial class SwAddin
    {
        /// <summary>
        /// Each += adds one more subscription, so calling this twice makes every handler run twice
        /// per event. If one subscription throws, the earlier ones stay attached and false is
        /// returned.
        /// </summary>
        public bool AttachSwEvents()
        {
            try
            {
                SwEventPtr.FileOpenNotify += new DSldWorksEvents_FileOpenNotifyEventHandler(FileOpenNotify);
                SwEventPtr.FileCloseNotify += new DSldWorksEvents_FileCloseNotifyEventHandler(FileCloseNotify);
                SwEventPtr.FileNewNotify2 += new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
                SwEventPtr.ActiveDocChangeNotify += new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
                SwEventPtr.DocumentLoadNotify2 += new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
                SwEventPtr.ActiveModelDocChangeNotify += new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
                SwEventPtr.OnIdleNotify += new DSldWorksEvents_OnIdleNotifyEventHandler(SwIdleNotify);
                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred attaching application events");
                return false;
            }
        }

        /// <summary>
        /// Each removal builds a new delegate, which matches the one AttachSwEvents added because
        /// delegate equality compares target and method.
        /// </summary>
        public bool DetachSwEvents()
        {
            try
            {
                SwEventPtr.FileOpenNotify -= new DSldWorksEvents_FileOpenNotifyEventHandler(FileOpenNotify);
                SwEventPtr.FileCloseNotify -= new DSldWorksEvents_FileCloseNotifyEventHandler(FileCloseNotify);
                SwEventPtr.FileNewNotify2 -= new DSldWorksEvents_FileNewNotify2EventHandler(OnFileNew);
                SwEventPtr.ActiveDocChangeNotify -= new DSldWorksEvents_ActiveDocChangeNotifyEventHandler(OnDocChange);
                SwEventPtr.DocumentLoadNotify2 -= new DSldWorksEvents_DocumentLoadNotify2EventHandler(OnDocLoad);
                SwEventPtr.ActiveModelDocChangeNotify -= new DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler(OnModelChange);
                SwEventPtr.OnIdleNotify -= new DSldWorksEvents_OnIdleNotifyEventHandler(SwIdleNotify);
                return true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred detaching application events");
                return false;
            }
        }
    }

    /// <summary>
    /// One per tracked document (SwAddin.openDocs). While the document is saved (the host keeps an
    /// add-in's storage writes only from SaveToStorageNotify) the cached note XML of the document is
    /// written into its storage, the only place the notes are persisted. Deleting the
    /// add-in's QR image or tolerance frames is cancelled; while suppressEvent is set (the add-in's
    /// own deletes) nothing is checked. When the document is destroyed the handler detaches and the
    /// document's cached state is dropped.
    /// </summary>
    public class DocumentEventHandler
    {
        protected ISldWorks iSwApp;
        protected ModelDoc2 document;
        protected SwAddin userAddin;
        /// <summary>
        /// Used for EventLogger errors. The static Serilog logger is closed separately in
        /// OnSaveToStorage.
        /// </summary>
        protected ILogger _logger;
        /// <summary>
        /// May be null. OnNewSelection and the drawing save handler both check for this before use.
        /// </summary>
        protected Template _template;
        /// <summary>
        /// Note XML shared with the add-in. OnSaveToStorage looks it up by the document's
        /// lowercased path, and OnDestroy passes it on to be cleared of this document.
        /// </summary>
        protected Dictionary<string, string> _xmlNotes;
        protected bool _disableToast;

        /// <summary>
        /// Set around deletes the add-in makes itself, so the delete checks let them through.
        /// </summary>
        public bool suppressEvent;

        /// <summary>
        /// Only stores references; no event is subscribed until AttachEventHandlers is called.
        /// </summary>
        public DocumentEventHandler(ModelDoc2 modDoc, SwAddin addin, ILogger logger, Template template, Dictionary<string, string> xmlNotes, bool disableToast)
        {
            document = modDoc;
            userAddin = addin;
            iSwApp = addin.SwApp;
            _logger = logger;
            _template = template;
            _xmlNotes = xmlNotes;
            _disableToast = disableToast;
        }

        /// <summary>
        /// The base subscribes to nothing and reports success. Each subclass overrides this and
        /// DetachEventHandlers with its own document type's events.
        /// </summary>
        public virtual bool AttachEventHandlers()
        {
            return true;
        }

        public virtual bool DetachEventHandlers()
        {
            return true;
        }

        /// <summary>
        /// Runs during Save and Save As. Only a document whose notes were read into the cache is
        /// written, since the writer stores an empty stream for a document it has no entry for
        /// (e.g. one opened before the add-in loaded).
        /// </summary>
        protected int OnSaveToStorage()
        {
            // Always returns 0, even when the write fails. The failure is only logged.
            try
            {
                // The path is lowercased before lookup. For example, C:\Jobs\A.SLDDRW is found
                // under c:\jobs\a.slddrw.
                if (!_xmlNotes.ContainsKey(document.GetPathName().ToLower()))
                {
                    return 0;
                }
                ThirdPartyStorage.WriteXMLDwgNotesToStorage(iSwApp, document, _xmlNotes, _logger);
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred writing notes to the document");
            }
            finally
            {
                // Runs after every save attempt, including ones skipped by the early return. It
                // closes and flushes Serilog's static logger.
                Log.CloseAndFlush();
            }
            return 0;
        }

        /// <summary>
        /// A non-zero return cancels the delete.
        /// </summary>
        protected virtual int OnDeleteSelectionPre()
        {
            if (suppressEvent)
            {
                return 0;
            }

            try
            {
                // The true argument marks this as a delete check. A true result returns 1, which
                // cancels the whole delete. If the check throws, the error is logged and the
                // delete goes ahead.
                if (GTol.NotifyIfSelectOrDeleteVersaGTol(document, true, _disableToast))
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred checking the selection");
            }
            return 0;
        }

        /// <summary>
        /// Selecting a tolerance frame of the add-in is undone when the template does not allow
        /// editing it.
        /// </summary>
        protected int OnNewSelection()
        {
            // Nothing is checked while suppressed, when there is no template, or when the template
            // allows editing tolerance frames.
            if (suppressEvent || _template == null || _template.NoteSettings.AllowEditGTol)
            {
                return 0;
            }

            try
            {
                // The false argument marks this as a selection check. On a match the entire
                // selection is cleared, not only the frame.
                if (GTol.NotifyIfSelectOrDeleteVersaGTol(document, false, _disableToast))
                {
                    document.ClearSelection2(true);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred checking the selection");
            }
            return 0;
        }

        protected int OnDestroy(int destroyType)
        {
            // A hidden document stays tracked; it can be shown again.
            if (destroyType == (int)swDestroyNotifyType_e.swDestroyNotifyDestroy)
            {
                // The document's own subscriptions are removed first, and then the add-in drops
                // its tracking of the document.
                DetachEventHandlers();
                userAddin.DetachModelEventHandler(document);
                try
                {
                    // A failure here is logged, and OnDestroy still returns 0.
                    ThirdPartyStorage.RemoveXMLDwgNotesFromDictionary(document, ref _xmlNotes);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "An error occurred releasing the document");
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Casting in the constructor means a document that is not a part fails with
    /// InvalidCastException when the handler is created.
    /// </summary>
    public class PartEventHandler : DocumentEventHandler
    {
        private PartDoc doc;

        public PartEventHandler(ModelDoc2 modDoc, SwAddin addin, ILogger logger, Template template, Dictionary<string, string> xmlNotes, bool disableToast)
            : base(modDoc, addin, logger, template, xmlNotes, disableToast)
        {
            doc = (PartDoc)modDoc;
        }

        public override bool AttachEventHandlers()
        {
            // These four subscriptions must match the four removals in DetachEventHandlers, member
            // for member.
            doc.SaveToStorageNotify += new DPartDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify += new DPartDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify += new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 += new DPartDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.SaveToStorageNotify -= new DPartDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify -= new DPartDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify -= new DPartDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 -= new DPartDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }
    }

    /// <summary>
    /// Same as PartEventHandler, but cast to AssemblyDoc, so it must be given an assembly document.
    /// </summary>
    public class AssemblyEventHandler : DocumentEventHandler
    {
        private AssemblyDoc doc;

        public AssemblyEventHandler(ModelDoc2 modDoc, SwAddin addin, ILogger logger, Template template, Dictionary<string, string> xmlNotes, bool disableToast)
            : base(modDoc, addin, logger, template, xmlNotes, disableToast)
        {
            doc = (AssemblyDoc)modDoc;
        }

        public override bool AttachEventHandlers()
        {
            doc.SaveToStorageNotify += new DAssemblyDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify += new DAssemblyDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify += new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 += new DAssemblyDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.SaveToStorageNotify -= new DAssemblyDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify -= new DAssemblyDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify -= new DAssemblyDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 -= new DAssemblyDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }
    }

    /// <summary>
    /// Drawings also refresh their QR image before a save and protect it from deletion when the
    /// drawing template enables it.
    /// </summary>
    public class DrawingEventHandler : DocumentEventHandler
    {
        private DrawingDoc doc;

        public DrawingEventHandler(ModelDoc2 modDoc, SwAddin addin, ILogger logger, Template template, Dictionary<string, string> xmlNotes, VersaNoteLicenseInfo versaNoteLicenseInfo, bool disableToast)
            : base(modDoc, addin, logger, template, xmlNotes, disableToast)
        {
            doc = (DrawingDoc)modDoc;
        }

        public override bool AttachEventHandlers()
        {
            // Save and Save As both run OnDrawingSave. The file name argument is not used.
            doc.FileSaveNotify += new DDrawingDocEvents_FileSaveNotifyEventHandler(OnDrawingSave);
            doc.FileSaveAsNotify2 += new DDrawingDocEvents_FileSaveAsNotify2EventHandler(OnDrawingSave);
            doc.SaveToStorageNotify += new DDrawingDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify += new DDrawingDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify += new DDrawingDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 += new DDrawingDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }

        public override bool DetachEventHandlers()
        {
            doc.FileSaveNotify -= new DDrawingDocEvents_FileSaveNotifyEventHandler(OnDrawingSave);
            doc.FileSaveAsNotify2 -= new DDrawingDocEvents_FileSaveAsNotify2EventHandler(OnDrawingSave);
            doc.SaveToStorageNotify -= new DDrawingDocEvents_SaveToStorageNotifyEventHandler(OnSaveToStorage);
            doc.DeleteSelectionPreNotify -= new DDrawingDocEvents_DeleteSelectionPreNotifyEventHandler(OnDeleteSelectionPre);
            doc.NewSelectionNotify -= new DDrawingDocEvents_NewSelectionNotifyEventHandler(OnNewSelection);
            doc.DestroyNotify2 -= new DDrawingDocEvents_DestroyNotify2EventHandler(OnDestroy);
            return true;
        }

        /// <summary>
        /// The QR image carries property values, so it is rebuilt before the save.
        /// </summary>
        private int OnDrawingSave(string fileName)
        {
            if (_template != null)
            {
                try
                {
                    // Set so that deletes made while the QR image is rebuilt pass both delete
                    // checks. The finally block clears it even when AddQRCode throws.
                    suppressEvent = true;
                    QrCode.AddQRCode(document, _template, null, _logger);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "An error occurred updating the QR code");
                }
                finally
                {
                    suppressEvent = false;
                }
            }
            // Returns 0 whether or not the rebuild succeeded.
            return 0;
        }

        /// <summary>
        /// The QR check runs first. If it cancels, the tolerance check in the base is never
        /// reached. If it throws, the error is logged and the base check still decides.
        /// </summary>
        protected override int OnDeleteSelectionPre()
        {
            // QrCode.SuppressQRDeleteMessage skips the QR check and the base tolerance check
            // alike.
            if (suppressEvent || QrCode.SuppressQRDeleteMessage)
            {
                return 0;
            }

            try
            {
                // A null template info counts as QR disabled, and that is passed on to
                // NotifyIfDeleteIxvadorQR.
                DwgTemplateInfo dwgTemplateInfo = General.GetDwgTemplateInfo(document, _template);
                bool enableQR = dwgTemplateInfo != null && dwgTemplateInfo.EnableQR;
                if (QrCode.NotifyIfDeleteIxvadorQR(document, enableQR, _disableToast))
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred checking the selection");
            }
            return base.OnDeleteSelectionPre();
        }
    }
}

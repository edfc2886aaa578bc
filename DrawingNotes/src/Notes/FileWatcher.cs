/*
 * Watches drawing files on disk for attribute changes and, when one occurs, queues a note-table
 * update check and a sheet-format check onto the dispatcher of the thread that built the watcher.
 * AddFile starts one FileSystemWatcher per file and also stores the path, open-document table,
 * logger and XML notes that the change handler reads later. RemoveFile refreshes those shared
 * fields from the active document and drops a watcher. The static UpdateNoteTables.CheckInProgress
 * flag keeps a second handler out of the queuing step while another is inside it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using SolidWorks.Interop.sldworks;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using DrawingNotes.Notes;
using DrawingNotesXML;
using Serilog;

namespace DrawingNotes.Notes
{
    class FileWatcher
    {
        string _activeFilePath;
        Hashtable _openDocs;
        UpdateParams _updateParams;
        ILogger _logger;
        Dictionary<string, string> _xmlNotes;
        /// <summary>
        /// Holds one watcher per AddFile call so that RemoveFile can find and drop it later.
        /// </summary>
        List<FileSystemWatcher> files;
        bool runningCheck;
        Template _template;
        bool isChanging = true;
        bool _disableToast;
        System.Windows.Threading.Dispatcher _dispatcher;

        public FileWatcher(UpdateParams updateParams, Template template, bool disableToast)
        {
            files = new List<FileSystemWatcher>();
            _updateParams = updateParams;
            _template = template;
            _disableToast = disableToast;
            // FileSystemWatcher raises events on thread-pool threads, so the handler queues its
            // SolidWorks work back onto this dispatcher, taken from the thread that runs the
            // constructor.
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }
        public void AddFile(string activeFilePath, Hashtable openDocs, ILogger logger, Dictionary<string, string> xmlNotes)
        {
            // Each call overwrites the shared fields, so every watcher's handler uses the values
            // from the most recent AddFile or RemoveFile call.
            this._activeFilePath = activeFilePath;
            this._logger = logger;
            this._openDocs = openDocs;
            _xmlNotes = xmlNotes;
            var file = new FileSystemWatcher();
            file.Path = Path.GetDirectoryName(activeFilePath);
            // The filter is the exact file name, so each watcher reports changes to a single file.
            file.Filter = Path.GetFileName(activeFilePath);
            // Only attribute changes raise Changed; content writes alone do not match this filter.
            file.NotifyFilter = NotifyFilters.Attributes;
            file.Changed += new FileSystemEventHandler(OnChanged);
            file.EnableRaisingEvents = true;
            files.Add(file);
        }

        public void RemoveFile(string path, Hashtable openDocs,Dictionary<string, string> xmlNotes)
        {
            ModelDoc2 swDwg = _updateParams.iSwApp.ActiveDoc;
            // The shared active path is reset to the current active document, not to the removed
            // path.
            _activeFilePath = swDwg.GetPathName();
            this._openDocs = openDocs;
            _xmlNotes = xmlNotes;
            try
            {
                // The match is against each watcher's Path, which AddFile set to the directory, so
                // the first watcher in that folder is dropped. If none matches, IndexOf(null)
                // gives -1, RemoveAt throws, and the empty catch ignores it.
                var removedFile = (files.IndexOf(files.FirstOrDefault(x => x.Path == path)));
                files.RemoveAt(removedFile);
            }
            catch (Exception)
            {
            }
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Taken when the event fires; the sheet-format check below uses this document, while
            // the note check reads ActiveDoc again when its queued action runs.
            ModelDoc2 swFile = _updateParams.iSwApp.ActiveDoc;
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
            
            FileInfo file = new FileInfo(e.FullPath);
            // Work proceeds only when the file still exists, is writable, and no other check holds
            // the shared flag.
            if (file.Exists && !file.IsReadOnly && !UpdateNoteTables.CheckInProgress) 
            {
                UpdateNoteTables.CheckInProgress = true;
                try
                {
                    // The dispatcher used here is the one captured when this watcher was created.
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        // _openDocs is indexed by the document object that is active when the
                        // queued action runs.
                        UpdateNoteTables.CheckCurrentDrawingForUpdates(_updateParams,
                                _xmlNotes, _openDocs[_updateParams.iSwApp.ActiveDoc], _activeFilePath, _template);
                    }));

                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        SWxMethods.General.CheckAndUpdateSheetFormat(swFile, _template, _disableToast);
                    }));
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "Error checking for migration data/sheet format updates");
                }
                finally { Log.CloseAndFlush(); }
                UpdateNoteTables.CheckInProgress = false;
            }
        }
    }
}

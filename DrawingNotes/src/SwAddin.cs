/*
 * Hosts the Versa Note add-in inside SolidWorks. Registration writes the add-in keys to the
 * registry. ConnectToSW then loads the note template and licence manager, builds the menu, toolbar
 * and command tabs, and attaches per-document event handlers that are kept in openDocs. Command
 * callbacks, named by string in AddCommandMgr, open WPF dialogs and the linked-note property
 * manager page, each gated by template settings and the licence tier in VersaNoteLicenseInfo.
 * SwIdleNotify is the hub for deferred work: first-load licence and update checks, background
 * threads that track the active drawing's sheets, post-open processing, and notifications raised
 * by background tasks. The serialized notes dictionary _xmlNotes is passed by ref to every view
 * model, storage call and ComVisible interop method.
 */
using Analytics;
using CheckVersion;
using DrawingNotes.Models;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using Microsoft.Win32;
using Notification.Wpf;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using SolidWorksTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using VersaNote.Interop;
using VersaNoteLicense;

namespace DrawingNotes
{
    [Guid("BB75C0FD-3720-45E5-8B80-2ACB34900F7E"), ComVisible(true)]
    [SwAddin(Description = "Versa Note AddIn", Title = "Versa Note", LoadAtStartup = true)]
    [ProgId("VersaNoteAddin")]
    public partial class SwAddin : ISwAddin, ISwPEManager
    {
        /// <summary>
        /// Set in ConnectToSW and cleared at the end of the first SwIdleNotify, so licence
        /// activation, the licence check, the update check and the trial reminder run once per
        /// session, after SolidWorks first becomes idle.
        /// </summary>
        private bool _addinLoading;
        /// <summary>
        /// The SolidWorks application passed to ConnectToSW; DisconnectFromSW releases it and sets
        /// it to null, so no member can use it after disconnect.
        /// </summary>
        private ISldWorks iSwApp;
        private ICommandManager iCmdMgr;
        /// <summary>
        /// The cookie from ConnectToSW; it identifies this add-in to SetAddinCallbackInfo and
        /// GetCommandManager.
        /// </summary>
        private int addinID;
        /// <summary>
        /// Created on first use by AddCommandMgr to turn embedded PNG resources into icon files,
        /// and disposed in RemoveCommandMgr.
        /// </summary>
        private SolidWorksTools.File.BitmapHandler iBmp;

        /// <summary>
        /// Command group ID; together with the item IDs below, GetGroupDataFromRegistry and
        /// CreateCommandGroup2 use it to match this toolbar with the layout SolidWorks stored in an
        /// earlier session.
        /// </summary>
        public const int mainCmdGroupID = 10;
        /// <summary>
        /// User IDs of the nine command items. AddCommandMgr compares the stored set with these, so
        /// adding, removing or renumbering an item makes SolidWorks rebuild the group instead of
        /// reusing the stored layout.
        /// </summary>
        public const int mainItemID0 = 20;
        public const int mainItemID1 = 21;
        public const int mainItemID2 = 22;
        public const int mainItemID3 = 23;
        public const int mainItemID4 = 24;
        public const int mainItemID5 = 25;
        public const int mainItemID6 = 26;
        public const int mainItemID7 = 27;
        public const int mainItemID8 = 28;
        public const int flyoutGroupID = 91;

        private CreateTrial _createTrialView;
        /// <summary>
        /// Built at the end of ConnectToSW; FileOpenNotify and FileCloseNotify register and
        /// unregister each file with it, passing openDocs and _xmlNotes.
        /// </summary>
        private FileWatcher _fileWatcher;
        /// <summary>
        /// Loaded from the key store in AutoActivateLicense on the first idle call.
        /// HandleCreateTrialNotification writes a new trial key into it, and ClickOpenFlagPMP reads
        /// its TrialKey.
        /// </summary>
        private LicenseKeys _licenseKeys;
        public VersaNoteLicenseManager LicenseManager;
        /// <summary>
        /// Current licence state. It is replaced by licence checks, trial creation and activation,
        /// some of which run on pool threads, and is passed by ref to
        /// ValidateLicenseTierandAdminStatus, so callbacks read whatever result was stored last.
        /// </summary>
        public VersaNoteLicenseInfo VersaNoteLicenseInfo;
        /// <summary>
        /// The deserialized note template. It stays null until LoadTemplateGlobalSettings finds an
        /// existing file, and callers such as FlagEnable and OpenNotes treat null as no template.
        /// </summary>
        private Template _template;
        /// <summary>
        /// Copies of template NoteSettings taken in LoadTemplateGlobalSettings; they change only
        /// when the template is reloaded.
        /// </summary>
        private bool _autoCapitalize;
        private bool _allowModelNotes;
        private bool _flagNotesEnabled;
        private bool _launchOnDwgCreation;
        /// <summary>
        /// True when the template disables toasts or local toasts are disabled; it is passed to the
        /// HelperMethods.ShowToast calls and the views.
        /// </summary>
        private bool _disableToast;
        private string _migrateExportPath;
        private SldWorks SwEventPtr;
        /// <summary>
        /// Property manager page for linked and flag notes. AddPMP creates a new one for the active
        /// document, and RemovePMP drops the reference.
        /// </summary>
        public FlagNotePMP _flagNotePMP;
        private bool _disableLocalToast;
        /// <summary>
        /// Set by FileOpenNotify and consumed by the next SwIdleNotify, which attaches the handler
        /// and runs the update and sheet-format checks once the document has finished opening.
        /// </summary>
        private bool _docLoading;
        private string _docLoadingName;
        /// <summary>
        /// Set by OnFileNew for drawings; the next idle call clears it and may open the editor.
        /// </summary>
        private bool _newDrawingCreated;
        /// <summary>
        /// Set by background tasks when trial creation or a licence check finishes. SwIdleNotify
        /// clears them and shows the results, so the UI work runs from the idle callback instead of
        /// the pool thread.
        /// </summary>
        private bool _showCreateTrialNotifications;
        private bool _showLicenseCheckNotifications;
        /// <summary>
        /// Busy flags for the worker threads that SwIdleNotify starts. Each worker sets its flag on
        /// entry and clears it near its end, and the idle callback does not start a thread while
        /// its flag is set.
        /// </summary>
        public bool CheckingSheetOrder;
        public bool ReadingSheetAnnotations;
        public bool ReadingSheetDatums;

        private NotificationManager _notificationManager = new NotificationManager((System.Windows.Threading.Dispatcher)null);
        private ILogger _logger = EventLogger.CreateLogger(_applicationName);
        private bool _showTrialReminder = true;
        /// <summary>
        /// Serialized note data shared by ref with every view model, storage call and interop call;
        /// those calls read and update it in place.
        /// </summary>
        private Dictionary<string, string> _xmlNotes = new Dictionary<string, string>();
        /// <summary>
        /// Maps a lower-cased document path to the List&lt;string&gt; of sheet names last seen.
        /// AddOrUpdateSheetOrderList uses it to detect renamed, reordered, added or removed sheets,
        /// and FileCloseNotify removes the entry.
        /// </summary>
        private Hashtable _sheetOrder = new Hashtable();
        /// <summary>
        /// Maps a lower-cased document path to a Dictionary of sheet name to sheet template
        /// filename; it is used to detect a changed sheet format.
        /// </summary>
        private Hashtable _sheetTemplates = new Hashtable();
        /// <summary>
        /// Maps each ModelDoc2 with attached events to its DocumentEventHandler. The editor,
        /// transfer and interop paths look up the active document's handler here.
        /// </summary>
        private Hashtable openDocs = new Hashtable();
        /// <summary>
        /// This field is static, so it is set before the instance initializers above that use it to
        /// name the logger.
        /// </summary>
        private static string _applicationName = Assembly.GetExecutingAssembly().GetName().Name;

        public ISldWorks SwApp
        {
            get { return iSwApp; }
        }

        public ICommandManager CmdMgr
        {
            get { return iCmdMgr; }
        }

        public Hashtable OpenDocs
        {
            get { return openDocs; }
        }

        /// <summary>
        /// Setting true forces _disableToast on. Setting false restores the template's DisableToast
        /// value, which reads _template and so needs a loaded template.
        /// </summary>
        public bool DisableLocalToast
        {
            get { return _disableLocalToast; }
            set
            {
                _disableLocalToast = value;
                if (_disableLocalToast)
                {
                    _disableToast = true;
                    return;
                }
                _disableToast = _template.NoteSettings.DisableToast;
            }
        }

        public SwAddin()
        {
        }

        /// <summary>
        /// Run by COM registration. It writes the SolidWorks add-in key under HKLM with the
        /// attribute's description and title, and a startup key under HKCU. The startup key's DWORD
        /// is 1 when LoadAtStartup is true and 0 otherwise.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // Looks for the SwAddin attribute on this class. If it is absent, swAttr stays null,
            // the first SetValue that reads it throws NullReferenceException, and the first catch
            // reports that exception.
            SwAddinAttribute swAttr = null;
            Type type = typeof(SwAddin);
            foreach (Attribute attr in type.GetCustomAttributes(false))
            {
                if (attr is SwAddinAttribute)
                {
                    swAttr = attr as SwAddinAttribute;
                    break;
                }
            }

            try
            {
                RegistryKey hklm = Registry.LocalMachine;
                RegistryKey hkcu = Registry.CurrentUser;

                string keyname = "SOFTWARE\\SolidWorks\\Addins\\{" + t.GUID.ToString() + "}";
                // Creating a key under HKLM needs write access to that hive; a denied write lands
                // in the general catch and is shown in a message box.
                RegistryKey addinkey = hklm.CreateSubKey(keyname);
                addinkey.SetValue(null, 0);
                addinkey.SetValue("Description", swAttr.Description);
                addinkey.SetValue("Title", swAttr.Title);

                keyname = "Software\\SolidWorks\\AddInsStartup\\{" + t.GUID.ToString() + "}";
                addinkey = hkcu.CreateSubKey(keyname);
                addinkey.SetValue(null, Convert.ToInt32(swAttr.LoadAtStartup), RegistryValueKind.DWord);
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem registering this dll: SWattr is null. \n\"" + nl.Message + "\"");
                System.Windows.Forms.MessageBox.Show("There was a problem registering this dll: SWattr is null.\n\"" + nl.Message + "\"");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem registering the function: \n\"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Deletes both keys that RegisterFunction made. DeleteSubKey throws when a key is missing,
        /// and the catch reports it. If the HKLM deletion throws, the HKCU key is not reached and
        /// stays in place.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            try
            {
                RegistryKey hklm = Registry.LocalMachine;
                RegistryKey hkcu = Registry.CurrentUser;

                string keyname = "SOFTWARE\\SolidWorks\\Addins\\{" + t.GUID.ToString() + "}";
                hklm.DeleteSubKey(keyname);

                keyname = "Software\\SolidWorks\\AddInsStartup\\{" + t.GUID.ToString() + "}";
                hkcu.DeleteSubKey(keyname);
            }
            catch (NullReferenceException nl)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + nl.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + nl.Message + "\"");
            }
            catch (Exception e)
            {
                Console.WriteLine("There was a problem unregistering this dll: " + e.Message);
                System.Windows.Forms.MessageBox.Show("There was a problem unregistering this dll: \n\"" + e.Message + "\"");
            }
        }

        /// <summary>
        /// Called when SolidWorks loads the add-in. The order matters: the assembly resolver is
        /// hooked first so later dependency loads find DLLs beside the add-in. The template loads
        /// before the licence manager because a non-admin licence path comes from it. The hash
        /// tables are recreated before AttachEventHandlers fills openDocs.
        /// </summary>
        public bool ConnectToSW(object ThisSW, int cookie)
        {
            ResolveAppDomain();
            _addinLoading = true;
            iSwApp = (ISldWorks)ThisSW;
            addinID = cookie;

            // Registers this instance as the object on which SolidWorks invokes the callback and
            // enable methods named by string in AddCommandMgr.
            iSwApp.SetAddinCallbackInfo(0, this, addinID);

            // Sets TLS 1.2 as the protocol for HTTPS connections made through the .NET Framework
            // networking stack in this process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                // A failure here is only logged and leaves _template null, so loading continues
                // without a template.
                LoadTemplateGlobalSettings();
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred loading gloabl template settings");
            }
            finally
            {
                Log.CloseAndFlush();
            }

            // When PreferAdmin is set, the licence file path comes from the AdminLicenseFile
            // registry value and the template's LicenseFilePath is ignored. Otherwise the template
            // path is used, which is null when no template loaded.
            bool preferAdmin = LicenseSettings.GetBoolRegValue("PreferAdmin", true);
            string licenseFilePath = _template?.LicenseFilePath;
            if (preferAdmin)
            {
                licenseFilePath = LicenseSettings.GetRegValue("AdminLicenseFile", true);
            }
            LicenseManager = new VersaNoteLicenseManager(licenseFilePath, preferAdmin);

            // The command manager must exist before AddCommandMgr builds the group and tabs.
            iCmdMgr = iSwApp.GetCommandManager(cookie);
            AddCommandMgr();

            SwEventPtr = (SldWorks)iSwApp;
            // Fresh tables for this session; AttachEventHandlers then walks every open document
            // and adds its handler to openDocs.
            openDocs = new Hashtable();
            _sheetOrder = new Hashtable();
            _sheetTemplates = new Hashtable();
            AttachEventHandlers();

            _logger.Verbose("Loading Versa Note Add-in");

            try
            {
                if (_template != null)
                {
                    // Usage statistics are sent only when a Diagnostics key exists for this
                    // application under the current user's 64-bit registry view and the template
                    // allows sharing; without a template nothing is sent. SendUsageAsync is async
                    // void, so it starts without being awaited.
                    RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    RegistryKey diagnosticsKey = baseKey.OpenSubKey("SOFTWARE\\Vendor Software\\" + _applicationName + "\\Diagnostics", false);
                    if (diagnosticsKey != null && _template.NoteSettings.ShareUsageStats)
                    {
                        SendUsageAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred sending usage statistics");
            }
            finally
            {
                Log.CloseAndFlush();
            }

            // Collects the application name, template, licence info, logger and export path as
            // they stand now, for the FileWatcher.
            UpdateParams updateParams = new UpdateParams
            {
                AppName = _applicationName,
                iSwApp = iSwApp,
                Logger = _logger,
                MigrateExportPath = _migrateExportPath,
                Template = _template,
                VersaNoteLicenseInfo = VersaNoteLicenseInfo
            };
            _fileWatcher = new FileWatcher(updateParams, _template, _disableToast);

            return true;
        }

        /// <summary>
        /// Takes the template path from the "Template Path" registry value, or from the stored
        /// setting when that value is empty or null. An empty fallback leaves everything unchanged.
        /// A missing file is logged and also leaves the previous template and settings in place; a
        /// null fallback counts as missing, because File.Exists returns false for null. This method
        /// runs again from several commands and from AttachModelDocEventHandler, so edits to the
        /// template file are picked up then.
        /// </summary>
        public void LoadTemplateGlobalSettings()
        {
            string templatePath = HelperMethods.GetRegValue("Template Path", false);
            if (templatePath == "" || templatePath == null)
            {
                templatePath = Settings.Default.StoredTemplatePath;
            }

            if (templatePath != "")
            {
                if (!File.Exists(templatePath))
                {
                    _logger.Error("Template not found", "The following template file was not found: " + templatePath);
                    Log.CloseAndFlush();
                    return;
                }

                // Writes the path back so that a path taken from the fallback becomes the registry
                // value, and the stored setting (read by the QR code) names the same template.
                HelperMethods.SetRegValue("Template Path", templatePath);
                Settings.Default.StoredTemplatePath = templatePath;
                _template = NoteDeserializer.ReadXMLTemplate(templatePath, false);
                // These copies are what the enable callbacks, the tooltips and the new-drawing
                // check read.
                _flagNotesEnabled = _template.NoteSettings.EnableFlagNotes;
                _autoCapitalize = _template.NoteSettings.AutoCapitalize;
                _allowModelNotes = _template.NoteSettings.AllowModelNotes;
                _launchOnDwgCreation = _template.NoteSettings.LaunchOnDwgCreation;
                _disableToast = _template.NoteSettings.DisableToast;
                // The setter forces _disableToast on when local toasts are disabled, and otherwise
                // resets it from the template value assigned just above.
                DisableLocalToast = HelperMethods.IsLocalToastDisabled();
                if (DisableLocalToast)
                {
                    _disableToast = true;
                }
            }
        }

        /// <summary>
        /// Hooks AssemblyResolve for the whole AppDomain. A request whose full name equals the
        /// add-in's own assembly gets the loaded instance. Any other name is looked up as Name.dll
        /// in the add-in's folder, without checking version or culture; for example, a request for
        /// Serilog with any version loads Serilog.dll from beside the add-in. Returning null lets
        /// the runtime report the failure. Each call adds another handler.
        /// </summary>
        private void ResolveAppDomain()
        {
            Assembly addinAssembly = Assembly.GetExecutingAssembly();
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                AssemblyName requestedName = new AssemblyName(e.Name);
                if (requestedName.FullName == addinAssembly.FullName)
                {
                    return addinAssembly;
                }

                string addinFolder = Path.GetDirectoryName(addinAssembly.Location);
                string assemblyPath = Path.Combine(addinFolder, requestedName.Name + ".dll");
                if (File.Exists(assemblyPath))
                {
                    return Assembly.LoadFrom(assemblyPath);
                }
                return null;
            };
        }

        /// <summary>
        /// Tears down in the reverse order of ConnectToSW. The command group and tab, the property
        /// page reference and the event handlers go before the COM references they use are
        /// released.
        /// </summary>
        public bool DisconnectFromSW()
        {
            RemoveCommandMgr();
            RemovePMP();
            DetachEventHandlers();

            Marshal.ReleaseComObject(iCmdMgr);
            iCmdMgr = null;
            Marshal.ReleaseComObject(iSwApp);
            iSwApp = null;

            // Two rounds of collect and wait let the finalizers of runtime callable wrappers run,
            // releasing the remaining COM references before SolidWorks unloads the add-in.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The lease is released only when FixedLicense is false. With no template the
            // null-conditional comparison is null == false, which evaluates to false, so nothing
            // is released. The release runs on a pool thread without being awaited.
            if (_template?.FixedLicense == false)
            {
                Task.Run(() =>
                {
                    LicenseManager.ReleaseLeaseAsync(VersaNoteLicenseInfo);
                });
            }

            return true;
        }

        /// <summary>
        /// SolidWorks passes a class factory here at load. A failure to set the partner key is
        /// logged and does not stop the add-in.
        /// </summary>
        public void IdentifyToSW(object ClassFactory)
        {
            ISwPEClassFactory classFactory = (ISwPEClassFactory)ClassFactory;
            object result = null;
            try
            {
                classFactory.SetPartnerKey("YOUR_PARTNER_KEY", out result);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error setting Partner Key");
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Builds the command group, its menu and toolbar items, and a three-button command tab for
        /// parts, assemblies and drawings. Each item names a callback and an enable method of this
        /// class by string, and SolidWorks calls them on the object set in SetAddinCallbackInfo.
        /// Renaming those methods therefore breaks the buttons without a compile error.
        /// </summary>
        public void AddCommandMgr()
        {
            if (iBmp == null)
            {
                iBmp = new SolidWorksTools.File.BitmapHandler();
            }

            ICommandGroup cmdGroup;
            Assembly thisAssembly;
            int[] cmdIndex = new int[9];
            string toolTip = _applicationName + " add-in";

            thisAssembly = Assembly.GetAssembly(GetType());

            int cmdGroupErr = 0;
            bool ignorePrevious = false;

            object registryIDs;
            // When SolidWorks kept data for this group from an earlier session and the stored IDs
            // differ from knownIDs, ignorePrevious makes CreateCommandGroup2 discard the stored
            // layout. For example, stored IDs {20..27} against the nine known IDs {20..28} differ
            // in count, so the group is rebuilt.
            bool getDataResult = iCmdMgr.GetGroupDataFromRegistry(mainCmdGroupID, out registryIDs);

            int[] knownIDs = new int[] { mainItemID0, mainItemID1, mainItemID2, mainItemID3, mainItemID4, mainItemID5, mainItemID6, mainItemID7, mainItemID8 };

            if (getDataResult && !CompareIDs((int[])registryIDs, knownIDs))
            {
                ignorePrevious = true;
            }

            // Six sizes each for the item icon strip and the main group icon. The resource names
            // must match resources embedded in this assembly, and the image index passed to
            // AddCommandItem2 picks a position in the strip.
            string[] icons = new string[6];
            string[] mainIcons = new string[6];

            icons[0] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_20.png", thisAssembly);
            mainIcons[0] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_20.png", thisAssembly);
            icons[1] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_32.png", thisAssembly);
            mainIcons[1] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_32.png", thisAssembly);
            icons[2] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_40.png", thisAssembly);
            mainIcons[2] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_40.png", thisAssembly);
            icons[3] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_64.png", thisAssembly);
            mainIcons[3] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_64.png", thisAssembly);
            icons[4] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_96.png", thisAssembly);
            mainIcons[4] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_96.png", thisAssembly);
            icons[5] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.Toolbar_128.png", thisAssembly);
            mainIcons[5] = iBmp.CreateFileFromResourceBitmap("DrawingNotes.Images.CheckIcon_128.png", thisAssembly);

            // ignorePrevious decides whether the stored group is reused or discarded; cmdGroupErr
            // receives the error code.
            cmdGroup = iCmdMgr.CreateCommandGroup2(mainCmdGroupID, _applicationName, toolTip, "", -1, ignorePrevious, ref cmdGroupErr);
            cmdGroup.IconList = icons;
            cmdGroup.MainIconList = mainIcons;

            // Tooltips carry licence hints: a Personal licence sees that linked notes need
            // Professional or Enterprise.
            string flagHint = "Add Linked Note Annotations";
            if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal)
            {
                flagHint += "\r\n\r\nThis feature requires a Professional or Enterprise license.";
            }

            // With Enterprise or an active trial, the transfer hint says model notes are disabled
            // by the administrator when AllowModelNotes is off; when it is on, the hint says the
            // feature is Enterprise-only. Every other tier is told it needs an Enterprise licence.
            string transferHint = "Transfer drawing notes to model file";
            if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Enterprise || VersaNoteLicenseInfo.ActiveTrial)
            {
                if (!_allowModelNotes)
                {
                    transferHint += "\r\n\r\nModel notes have been disabled by your administrator.";
                }
                else
                {
                    transferHint += "\r\n\r\nThis feature is available exclusively to Enterprise license users.";
                }
            }
            else
            {
                transferHint += "\r\n\r\nThis feature requires an Enterprise license.";
            }

            // The editor, linked-annotation and transfer commands appear on both the menu and the
            // toolbar; the rest are menu-only, separated by spacers.
            int menuToolbarOption = (int)(swCommandItemType_e.swMenuItem | swCommandItemType_e.swToolbarItem);
            int menuOption = (int)swCommandItemType_e.swMenuItem;

            // Each index is stored in the slot matching its mainItemID number, not in call order,
            // so cmdIndex[0], [6] and [7] can be turned into command IDs for the tab box below.
            cmdIndex[0] = cmdGroup.AddCommandItem2("Versa Note Editor", -1, "Add/Modify Notes", "Versa Note Editor", 0, "ClickOpenNotes", "AlwaysEnable", mainItemID0, menuToolbarOption);
            cmdIndex[6] = cmdGroup.AddCommandItem2("Linked Note Annotations", -1, flagHint, "Linked Note Annotations", 7, "ClickOpenFlagPMP", "FlagEnable", mainItemID6, menuToolbarOption);
            cmdIndex[7] = cmdGroup.AddCommandItem2("Transfer Notes To Model", -1, transferHint, "Transfer Notes To Model", 8, "ClickTransferNotes", "TransferEnable", mainItemID7, menuToolbarOption);
            cmdGroup.AddSpacer2(-1, menuOption);
            cmdIndex[1] = cmdGroup.AddCommandItem2("License Information", -1, "License", "License", 2, "LoadLicenseForm", "AlwaysEnable", mainItemID1, menuOption);
            cmdIndex[3] = cmdGroup.AddCommandItem2("Select Note Template File", -1, "Note Template", "Note Template", 3, "BrowseNoteTemplate", "AlwaysEnable", mainItemID3, menuOption);
            cmdGroup.AddSpacer2(-1, menuOption);
            cmdIndex[2] = cmdGroup.AddCommandItem2("Versa Note Admin", -1, "Open Versa Note Admin", "Open Versa Note Admin", 1, "OpenNoteBuilder", "AlwaysEnable", mainItemID2, menuOption);
            cmdIndex[8] = cmdGroup.AddCommandItem2("Versa Magic", -1, "Open Versa Magic", "Open Versa Magic", 0, "OpenVersaMagic", "AlwaysEnable", mainItemID8, menuOption);
            cmdGroup.AddSpacer2(-1, menuOption);
            cmdIndex[4] = cmdGroup.AddCommandItem2("Versa Note User Guide", -1, "Help", "Help", 6, "OpenHelp", "AlwaysEnable", mainItemID4, menuOption);
            cmdGroup.AddSpacer2(-1, menuOption);
            cmdIndex[5] = cmdGroup.AddCommandItem2("About " + _applicationName, -1, "About", "About", 4, "ShowAbout", "AlwaysEnable", mainItemID5, menuOption);

            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            cmdGroup.Activate();

            bool bResult;

            int[] docTypes = new int[] { (int)swDocumentTypes_e.swDocASSEMBLY, (int)swDocumentTypes_e.swDocDRAWING, (int)swDocumentTypes_e.swDocPART };

            // For each document type, & binds tighter than |. An existing tab is therefore dropped
            // when ignorePrevious is set, or when a tab exists but no group data was stored. A
            // missing or dropped tab is recreated with the editor, linked-annotation and transfer
            // buttons.
            foreach (int type in docTypes)
            {
                CommandTab cmdTab = iCmdMgr.GetCommandTab(type, _applicationName);

                if (cmdTab != null & !getDataResult | ignorePrevious)
                {
                    iCmdMgr.RemoveCommandTab(cmdTab);
                    cmdTab = null;
                }

                if (cmdTab == null)
                {
                    cmdTab = iCmdMgr.AddCommandTab(type, _applicationName);

                    CommandTabBox cmdBox = cmdTab.AddCommandTabBox();

                    // The tab buttons take their IDs from the command group, so they fire the same
                    // callbacks and enable methods as the matching menu items.
                    int[] cmdIDs = new int[3];
                    int[] TextType = new int[3];

                    cmdIDs[0] = cmdGroup.get_CommandID(cmdIndex[0]);
                    TextType[0] = 2;

                    cmdIDs[1] = cmdGroup.get_CommandID(cmdIndex[6]);
                    TextType[1] = 2;

                    cmdIDs[2] = cmdGroup.get_CommandID(cmdIndex[7]);
                    TextType[2] = 2;

                    bResult = cmdBox.AddCommands(cmdIDs, TextType);
                }
            }

            thisAssembly = null;
        }

        /// <summary>
        /// Disposes the icon handler, then removes the command group and the drawing tab by name.
        /// It is called from DisconnectFromSW while the command manager is still held.
        /// </summary>
        public void RemoveCommandMgr()
        {
            iBmp.Dispose();
            iCmdMgr.RemoveCommandGroup(mainCmdGroupID);
            CommandTab cmdTab = iCmdMgr.GetCommandTab((int)swDocumentTypes_e.swDocDRAWING, _applicationName);
            iCmdMgr.RemoveCommandTab(cmdTab);
        }

        /// <summary>
        /// Compares two ID sets without regard to order. Sorted copies are compared by count, then
        /// element by element; for example, {22,20,21} matches {20,21,22}, while {20,21} fails on
        /// count. Duplicates count, so {20,20} does not match {20,21}. The callers' arrays are not
        /// reordered.
        /// </summary>
        public bool CompareIDs(int[] storedIDs, int[] addinIDs)
        {
            List<int> storedList = new List<int>(storedIDs);
            List<int> addinList = new List<int>(addinIDs);

            addinList.Sort();
            storedList.Sort();

            if (addinList.Count != storedList.Count)
            {
                return false;
            }

            for (int i = 0; i < addinList.Count; i++)
            {
                if (addinList[i] != storedList[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a new FlagNotePMP for the active document, seeded with any selected linked
        /// annotation and the document's handler from openDocs. It replaces any earlier page
        /// reference.
        /// </summary>
        public bool AddPMP()
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            LinkedAnnInfo linkedAnnInfo = LinkedFlagAnns.GetSelectedLinkedAnnInfo(swModel);
            DocumentEventHandler docHandler = openDocs[iSwApp.ActiveDoc];
            _flagNotePMP = new FlagNotePMP(this, docHandler, _autoCapitalize, linkedAnnInfo, _template);
            return true;
        }

        /// <summary>
        /// Only drops the reference; no call is made on the page itself.
        /// </summary>
        public bool RemovePMP()
        {
            _flagNotePMP = null;
            return true;
        }

        /// <summary>
        /// Menu callback for the editor. Without a template, it first shows the template picker
        /// modally and reloads settings. Without a valid licence, when CheckIfLicenseKeyExists
        /// reports no key for either argument and the picker was not closed with X, it shows the
        /// CreateTrial window and requests a trial on a pool thread; the next idle call reports the
        /// result and opens the editor. With a valid licence, it reloads the template and opens the
        /// editor.
        /// </summary>
        public void ClickOpenNotes()
        {
            bool clickedXButton = false;

            if (_template == null)
            {
                TemplateSelectViewModel templateSelectViewModel = new TemplateSelectViewModel(this, _applicationName, _logger);
                TemplateSelectView templateSelectView = new TemplateSelectView();
                templateSelectViewModel.OnRequestClose += (s, e) => templateSelectView.Close();
                templateSelectView.DataContext = templateSelectViewModel;
                templateSelectView.ShowDialog();
                clickedXButton = templateSelectViewModel.ClickedXbutton;
                LoadTemplateGlobalSettings();
            }

            if (!VersaNoteLicenseInfo.LicenseValid)
            {
                if (!VersaNoteLicenseManager.CheckIfLicenseKeyExists(false) && !VersaNoteLicenseManager.CheckIfLicenseKeyExists(true) && !VersaNoteLicenseInfo.LicenseValid && !clickedXButton)
                {
                    _createTrialView = new CreateTrial();
                    _createTrialView.Topmost = true;
                    _createTrialView.Show();

                    // The trial request is not awaited here; the window stays open until
                    // HandleCreateTrialNotification closes it from SwIdleNotify.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1);
                        VersaNoteLicenseInfo = await CreateTrialAsync();
                        _showCreateTrialNotifications = true;
                    });
                }
            }
            else
            {
                LoadTemplateGlobalSettings();
                OpenNotes();
            }
        }

        /// <summary>
        /// Checks the licence first when it is not valid, then computes the tier status against the
        /// template. A model that is not a drawing needs Enterprise or an active trial; otherwise
        /// the editor still opens, but with saving disabled and a flyout showing the licence
        /// message. The method stops with a toast when no document is active or no template is
        /// loaded. Exceptions inside the try block are logged and shown.
        /// </summary>
        private async void OpenNotes()
        {
            if (!VersaNoteLicenseInfo.LicenseValid)
            {
                await CheckLicenseAsync();
            }

            LicenseTierandAdminStatus licenseStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref VersaNoteLicenseInfo, false);

            try
            {
                ModelDoc2 swModel = iSwApp.ActiveDoc;
                if (swModel != null)
                {
                    if (swModel.GetType() != (int)swDocumentTypes_e.swDocDRAWING && VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier != PurchasedLicenseTier.Enterprise && !VersaNoteLicenseInfo.ActiveTrial)
                    {
                        licenseStatus = new LicenseTierandAdminStatus { Valid = false, message = StandardMessages.InvalidLicenseForModel() };
                    }
                }
                else
                {
                    HelperMethods.ShowToast("No Active File", "Versa Note allows you to add or modify notes in drawing files. Please open a drawing or model and try again ", NotificationType.Information, false, false, null, _disableToast, 4);
                    return;
                }

                swModel.ClearSelection2(true);

                if (_template == null)
                {
                    HelperMethods.ShowToast("Template Not Found", "The specified template file could not be found", NotificationType.Warning, false, false, null, _disableToast, 4);
                    return;
                }

                AddPMP();

                DocumentEventHandler docHandler = openDocs[iSwApp.ActiveDoc];
                // The view model and the property page get the same document handler, and
                // _xmlNotes is passed by ref, so edits in the editor land in the shared
                // dictionary.
                NotesViewModel notesViewModel = new NotesViewModel(_logger, ref _xmlNotes, VersaNoteLicenseInfo, _applicationName, iSwApp, docHandler, _flagNotePMP, false, false, null, this);
                NotesView notesView = new NotesView(_disableToast);
                notesViewModel.OnRequestClose += (s, e) => notesView.Close();

                if (!licenseStatus.Valid)
                {
                    notesViewModel.EnableSave = false;
                    notesViewModel.ShowFlyout("Invalid Versa Note license", false, false, licenseStatus.message, 3000);
                }

                notesView.DataContext = notesViewModel;
                notesView.ShowDialog();

                // The property manager page is kept after the editor closes only when it was not
                // closed with X, linked or flag notes are enabled, the tier is not Personal and
                // the view is not a 2D annotation view.
                if (notesViewModel.xButton)
                {
                    RemovePMP();
                    return;
                }

                if (!_template.NoteSettings.LinkedAnns && !_template.NoteSettings.EnableFlagNotes)
                {
                    RemovePMP();
                    return;
                }

                if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Personal)
                {
                    RemovePMP();
                    return;
                }

                if (General.Is2DannotationView(swModel))
                {
                    RemovePMP();
                    return;
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred");
                StandardMessages.ErrorMessage(ex);
            }
        }

        /// <summary>
        /// With a valid licence, it validates the tier against the template and opens the
        /// linked-note page, which reports an invalid tier itself. Without a valid licence, a
        /// message box asks for a licence only when TrialKey is not empty; otherwise nothing
        /// happens.
        /// </summary>
        public void ClickOpenFlagPMP()
        {
            if (VersaNoteLicenseInfo.LicenseValid)
            {
                LicenseTierandAdminStatus licenseStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref VersaNoteLicenseInfo, false);
                OpenFlagPMP(licenseStatus);
                return;
            }

            if (_licenseKeys.TrialKey != "")
            {
                System.Windows.Forms.MessageBox.Show("A product license has not been activated." + Environment.NewLine + Environment.NewLine + "Please enter a valid license to use this add-in.", _applicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Reads the stored drawing notes; a read failure is logged and treated like a drawing with
        /// no notes. Notes count as present when any sheet's DwgNote has non-zero length, so sheets
        /// holding 0 and 3 notes qualify. After the dialog, a cancel ends silently. If the transfer
        /// reports a view with flag notes, that sheet is activated and the linked-note page opened;
        /// otherwise a success toast is shown.
        /// </summary>
        public void ClickTransferNotes()
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            AllDwgNotes allDwgNotes = null;

            try
            {
                allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, _logger, true, null);
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, ex.Message);
            }

            bool hasNotes = false;
            if (allDwgNotes?.SheetNotes != null)
            {
                foreach (SheetNotes sheetNotes in allDwgNotes.SheetNotes)
                {
                    if (sheetNotes.DwgNote.Length != 0)
                    {
                        hasNotes = true;
                        break;
                    }
                }
            }

            if (!hasNotes)
            {
                HelperMethods.ShowToast("Drawing Has No Notes", "The active drawing does not have notes to be transferred.", NotificationType.Warning, false, false, null, _disableToast, 4);
                return;
            }

            TransferView transferView = new TransferView();
            DocumentEventHandler docHandler = openDocs[iSwApp.ActiveDoc];
            TransferViewModel transferViewModel = new TransferViewModel(iSwApp, _logger, ref _xmlNotes, VersaNoteLicenseInfo, docHandler, _disableToast);
            transferViewModel.OnRequestClose += (s, e) => transferView.Close();
            transferView.DataContext = transferViewModel;
            transferView.ShowDialog();

            if (transferViewModel.UserCancelled)
            {
                return;
            }

            if (transferViewModel.AnnViewWithFlagNotes != "")
            {
                General.ActivateSheet(iSwApp.ActiveDoc, transferViewModel.AnnViewWithFlagNotes, true);
                HelperMethods.ShowToast("Flag notes detected", "Note transfer successful. Click to add note flags, if required.", NotificationType.Information, false, false, null, _disableToast, 4);
                ClickOpenFlagPMP();
                return;
            }

            HelperMethods.ShowToast("Note Transfer Successful", "Drawing notes have been successfully transferred to the active model", NotificationType.Information, false, false, null, _disableToast, 4);
        }

        /// <summary>
        /// Creates the property page first, so the page exists even when the licence check returns
        /// early. A notes view model is built here only to list the current sheet's flag notes from
        /// the stored drawing notes. With no sheet notes or an empty list, a warning is shown whose
        /// title depends on whether flag notes are enabled; otherwise the page opens for the
        /// current annotation view at the first note (index 0).
        /// </summary>
        private void OpenFlagPMP(LicenseTierandAdminStatus licenseTierandAdminStatus)
        {
            try
            {
                AddPMP();

                ModelDoc2 swModel = iSwApp.ActiveDoc;
                DocumentEventHandler docHandler = openDocs[iSwApp.ActiveDoc];
                NotesViewModel notesViewModel = new NotesViewModel(_logger, ref _xmlNotes, VersaNoteLicenseInfo, _applicationName, iSwApp, docHandler, _flagNotePMP, true, true, null, this);

                if (!licenseTierandAdminStatus.Valid)
                {
                    System.Windows.MessageBox.Show(licenseTierandAdminStatus.message, _applicationName, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }

                AllDwgNotes allDwgNotes = null;
                try
                {
                    allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, _logger, true, null);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, ex.Message);
                }

                int sheetIndex = General.GetCurrentSheetIndex(swModel, null, "");
                ObservableCollection<NoteModel> flagNotes = new ObservableCollection<NoteModel>(notesViewModel.GetFlagNoteList(swModel, allDwgNotes, sheetIndex));

                if (allDwgNotes.SheetNotes == null || flagNotes.Count == 0)
                {
                    if (_template.NoteSettings.EnableFlagNotes)
                    {
                        HelperMethods.ShowToast("No Flag Notes Found", StandardMessages.LinkedAnnMessage(General.ActiveDocIsDwg(swModel), true), NotificationType.Warning, false, false, null, _disableToast, 4);
                    }
                    else
                    {
                        HelperMethods.ShowToast("No Linked Notes Found", StandardMessages.LinkedAnnMessage(General.ActiveDocIsDwg(swModel), false), NotificationType.Warning, false, false, null, _disableToast, 4);
                    }
                    return;
                }

                string annotationView = General.GetCurrentAnnotationView(swModel);
                LinkedFlagAnns.ShowFlagPMP(flagNotes, 0, _flagNotePMP, _template.NoteSettings.EnableFlagNotes, annotationView);
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred");
                StandardMessages.ErrorMessage(ex);
            }
        }

        /// <summary>
        /// Shows the licence dialog modally with the template, the licence manager and this add-in;
        /// failures are logged and shown as a licence error.
        /// </summary>
        public void LoadLicenseForm()
        {
            try
            {
                LicenseInfoView licenseInfoView = new LicenseInfoView();
                LicenseInfoViewModel licenseInfoViewModel = new LicenseInfoViewModel(_template, LicenseManager, this);
                licenseInfoViewModel.OnRequestClose += (s, e) => licenseInfoView.Close();
                licenseInfoView.DataContext = licenseInfoViewModel;
                licenseInfoView.ShowDialog();
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "An error occurred");
                StandardMessages.LicenseErrorMessage(ex);
            }
        }

        /// <summary>
        /// Finds the template location from the active document and _xmlNotes, and opens the admin
        /// tool with it.
        /// </summary>
        public void OpenNoteBuilder()
        {
            var templateLocation = HelperMethods.GetTemplateLocationFromOpenFile(iSwApp.ActiveDoc, ref _xmlNotes, _logger);
            HelperMethods.OpenAdmin(templateLocation);
        }

        public void OpenVersaMagic()
        {
            HelperMethods.OpenVersaMagic();
        }

        /// <summary>
        /// A cancelled or empty choice does nothing. A chosen path is written to the registry
        /// before LoadTemplateGlobalSettings runs, and that method reads the registry first, so the
        /// new file becomes the template. The licence is then validated against the new template; a
        /// mismatch shows an error toast whose click opens the vendor website.
        /// </summary>
        public void BrowseNoteTemplate()
        {
            try
            {
                string templatePath = HelperMethods.BrowseTemplatePath("");
                if (templatePath != null && templatePath != "")
                {
                    HelperMethods.SetRegValue("Template Path", templatePath);
                    LoadTemplateGlobalSettings();

                    LicenseTierandAdminStatus licenseStatus = VersaNoteLicenseManager.ValidateLicenseTierandAdminStatus(_template, false, ref VersaNoteLicenseInfo, false);
                    if (!licenseStatus.Valid)
                    {
                        Action openWebsite = () => Process.Start("https://www.vendor.example/");
                        HelperMethods.ShowToast("License Template Mismatch", licenseStatus.message, NotificationType.Error, false, true, openWebsite, _disableToast, 4);
                    }
                    else
                    {
                        HelperMethods.ShowToast("Template Loaded", "The Versa Note template path has been updated", NotificationType.Information, false, false, null, _disableToast, 4);
                    }
                }
            }
            catch (Exception ex)
            {
                StandardMessages.ErrorMessage(ex);
            }
        }

        public void OpenHelp()
        {
            HelperMethods.OpenUserGuide();
        }

        /// <summary>
        /// Shows the executing assembly's version and the licence info in the modal About dialog.
        /// </summary>
        public void ShowAbout()
        {
            Assembly assembly = typeof(SwAddin).Assembly;
            Version version = assembly.GetName().Version;
            AboutViewModel aboutViewModel = new AboutViewModel(_applicationName, version.ToString(), VersaNoteLicenseInfo, _disableToast);
            AboutView aboutView = new AboutView();
            aboutViewModel.OnRequestClose += (s, e) => aboutView.Close();
            aboutView.DataContext = aboutViewModel;
            aboutView.ShowDialog();
        }

        /// <summary>
        /// Enable callback for commands with no preconditions. It returns 1, the value the other
        /// enable methods use for an enabled command; they return 0 to grey the command out.
        /// </summary>
        public int AlwaysEnable()
        {
            return 1;
        }

        /// <summary>
        /// Enables the linked-annotation command only with an active document, a loaded template
        /// that turns on linked or flag notes, and an Enterprise, Professional or trial licence.
        /// For example, a Personal licence with a template that enables flag notes returns 0.
        /// </summary>
        public int FlagEnable()
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            if (swModel == null)
            {
                return 0;
            }

            if (_template == null)
            {
                return 0;
            }

            if (_template.NoteSettings.LinkedAnns || _template.NoteSettings.EnableFlagNotes)
            {
                if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Enterprise || VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Professional || VersaNoteLicenseInfo.ActiveTrial)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Enables transfer only for an active drawing, when the template allows model notes and
        /// the licence is Enterprise or a trial. A part or assembly returns 0 even with an
        /// Enterprise licence.
        /// </summary>
        public int TransferEnable()
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            if (swModel == null)
            {
                return 0;
            }

            if (swModel.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                return 0;
            }

            if (!_allowModelNotes)
            {
                return 0;
            }

            if (VersaNoteLicenseInfo.PurchasedLicenseInfo.PurchasedLicenseTier == PurchasedLicenseTier.Enterprise || VersaNoteLicenseInfo.ActiveTrial)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 1 only when the active document is a drawing, and 0 with no document or for a
        /// part or assembly.
        /// </summary>
        public int NotesEnable()
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            if (swModel == null)
            {
                return 0;
            }

            if (swModel.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Attaches application events first, then a handler for every document already open.
        /// </summary>
        public bool AttachEventHandlers()
        {
            AttachSwEvents();
            AttachEventsToAllDocuments();
            return true;
        }

        /// <summary>
        /// Walks the open documents from GetFirstDocument through GetNext and attaches handlers
        /// only to documents not yet in openDocs. It can therefore run on every file open or new
        /// file without duplicating handlers.
        /// </summary>
        public void AttachEventsToAllDocuments()
        {
            ModelDoc2 modDoc = (ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                {
                    AttachModelDocEventHandler(modDoc);
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
        }

        /// <summary>
        /// Runs on a thread started by SwIdleNotify for the active drawing, keyed by its
        /// lower-cased path. On first sight it records the sheet order. Later calls compare the
        /// current order with the stored one and act only on the first change found, checked in the
        /// order rename, reorder, add, remove; the sheet-indexed data in _xmlNotes and the template
        /// map is moved before the new order is stored. The method then tracks each sheet's
        /// template file and refreshes note tables when the current sheet's template differs from
        /// the recorded one.
        /// </summary>
        public void AddOrUpdateSheetOrderList(DocumentEventHandler docHandler)
        {
            CheckingSheetOrder = true;

            ModelDoc2 swModel = iSwApp.ActiveDoc;
            if (swModel != null)
            {
                string pathName = swModel.GetPathName();
                try
                {
                    Dictionary<string, string> sheetTemplates = (Dictionary<string, string>)_sheetTemplates[pathName.ToLower()];
                    if (sheetTemplates == null)
                    {
                        sheetTemplates = new Dictionary<string, string>();
                    }

                    List<string> sheetOrder = General.GetSheetOrder(swModel);
                    List<string> storedSheetOrder = (List<string>)_sheetOrder[pathName.ToLower()];
                    string templateFilename;

                    // The first time a document is seen, the order is stored and change detection
                    // is skipped. For example, a stored [Sheet1, Sheet2] against a current
                    // [Sheet1, Sheet2, Sheet3] on a later call counts as an added sheet.
                    if (!_sheetOrder.Contains(pathName.ToLower()))
                    {
                        _sheetOrder.Add(pathName.ToLower(), sheetOrder);
                    }
                    else
                    {
                        bool sheetRenamed = General.SheetRenamed(sheetOrder, storedSheetOrder);
                        bool sheetOrderChanged = General.SheetOrderChanged(sheetOrder, storedSheetOrder);
                        bool sheetAdded = General.SheetAdded(sheetOrder, storedSheetOrder);
                        bool sheetRemoved = General.SheetRemoved(sheetOrder, storedSheetOrder);

                        // A rename only replaces the stored list; no stored data is moved.
                        if (sheetRenamed)
                        {
                            _sheetOrder[pathName.ToLower()] = sheetOrder;
                        }
                        else if (sheetOrderChanged)
                        {
                            ThirdPartyStorage.SwapStoredSheetIndicies(swModel, storedSheetOrder, sheetOrder, ref sheetTemplates, ref _xmlNotes);
                            _sheetOrder[pathName.ToLower()] = sheetOrder;
                        }
                        else if (sheetAdded)
                        {
                            ThirdPartyStorage.ShiftStoredSheetIndiciesOnAddSheet(swModel, storedSheetOrder, sheetOrder, ref sheetTemplates, ref _xmlNotes);
                            _sheetOrder[pathName.ToLower()] = sheetOrder;
                        }
                        else if (sheetRemoved)
                        {
                            ThirdPartyStorage.ShiftStoredSheetIndiciesOnRemoveSheet(swModel, storedSheetOrder, sheetOrder, ref sheetTemplates, ref _xmlNotes, _logger);
                            _sheetOrder[pathName.ToLower()] = sheetOrder;
                        }
                    }

                    // Returns the current sheet's template filename, and may also fill
                    // sheetTemplates through the ref.
                    templateFilename = General.GetSheetTemplateFilename(swModel, ref sheetTemplates);

                    // The map is stored only on first sight of a document with a non-empty
                    // template name. If that name is empty, the map built here is not kept, and
                    // the next call starts a new one.
                    if (!_sheetTemplates.ContainsKey(pathName.ToLower()) && templateFilename != "")
                    {
                        _sheetTemplates.Add(pathName.ToLower(), sheetTemplates);
                    }
                    else
                    {
                        string sheetName = General.GetCurrentSheetName(swModel);
                        if (sheetTemplates.ContainsKey(sheetName))
                        {
                            string storedTemplate = sheetTemplates[sheetName];
                            // A recorded template that is non-empty and different means the
                            // sheet's format changed. Stored notes are reread, a view model with
                            // no window is filled with the template settings, and the current
                            // sheet is queued and its tables updated before the new name is
                            // recorded. Without a document handler this is skipped and the old
                            // name stays, so the check repeats on later calls.
                            if (storedTemplate != null && storedTemplate != "" && storedTemplate != templateFilename && docHandler != null)
                            {
                                AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, _logger, true, null);
                                NotesViewModel notesViewModel = new NotesViewModel(_logger, ref _xmlNotes, VersaNoteLicenseInfo, _applicationName, iSwApp, docHandler, null, false, true, null, null);
                                notesViewModel.PopulateUIMethods(true, false, null, false);
                                notesViewModel.PopulateSettingsFields(_template);

                                int sheetIndex = General.GetCurrentSheetIndex(swModel, null, "");
                                UpdateNoteTables.AddToUpdateSheets(swModel, sheetIndex, ref allDwgNotes);
                                UpdateNoteTables.AutoUpdateTables(iSwApp, notesViewModel, _xmlNotes, _logger, allDwgNotes, docHandler, true);

                                sheetTemplates[sheetName] = templateFilename;
                                if (_sheetTemplates.ContainsKey(pathName.ToLower()))
                                {
                                    _sheetTemplates[pathName.ToLower()] = sheetTemplates;
                                }
                            }
                        }
                        else
                        {
                            // A sheet seen for the first time is recorded with its template; when
                            // the document already has an entry, this is the same map object held
                            // in _sheetTemplates.
                            sheetTemplates.Add(sheetName, templateFilename);
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "Error update sheet order");
                }
                finally
                {
                    Log.CloseAndFlush();
                }
            }

            // The flag is cleared before the pause, so the next idle call may start another run
            // while this thread is still sleeping.
            CheckingSheetOrder = false;
            Thread.Sleep(750);
        }

        /// <summary>
        /// Worker thread that stores the current sheet's annotations into _xmlNotes through
        /// ThirdPartyStorage; failures are logged. The flag is cleared only after the 750 ms pause,
        /// so idle calls do not start another such thread while this one runs or pauses.
        /// </summary>
        public void ReadSheetAnnotations()
        {
            ReadingSheetAnnotations = true;

            ModelDoc2 swModel = iSwApp.ActiveDoc;
            if (swModel != null)
            {
                int sheetIndex = General.GetCurrentSheetIndex(swModel, null, "");
                try
                {
                    ThirdPartyStorage.StoreSheetAnnotations(swModel, sheetIndex, ref _xmlNotes);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "Error reading sheet annotations");
                }
                finally
                {
                    Log.CloseAndFlush();
                }
            }

            Thread.Sleep(750);
            ReadingSheetAnnotations = false;
        }

        /// <summary>
        /// Same pattern for the current sheet's datums. SwIdleNotify starts it only when the active
        /// document is a drawing.
        /// </summary>
        public void GetSheetDatums()
        {
            ReadingSheetDatums = true;

            ModelDoc2 swModel = iSwApp.ActiveDoc;
            int sheetIndex = General.GetCurrentSheetIndex(swModel, null, "");
            try
            {
                ThirdPartyStorage.StoreDrawingDatums(swModel, sheetIndex, ref _xmlNotes);
            }
            catch (Exception ex)
            {
                EventLogger.LogError(_logger, ex, "Error reading sheet Datums");
            }
            finally
            {
                Log.CloseAndFlush();
            }

            Thread.Sleep(750);
            ReadingSheetDatums = false;
        }

        /// <summary>
        /// Returns false for null or for document types other than part, assembly and drawing. It
        /// returns true when the document is already tracked or a handler was attached. The
        /// template is reloaded first, so the new handler receives the current template, settings
        /// and toast flag, and, for drawings, the licence info.
        /// </summary>
        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            if (modDoc == null)
            {
                return false;
            }

            DocumentEventHandler docHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                try
                {
                    LoadTemplateGlobalSettings();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "An error occurred");
                }
                finally
                {
                    Log.CloseAndFlush();
                }

                switch (modDoc.GetType())
                {
                    case (int)swDocumentTypes_e.swDocPART:
                        docHandler = new PartEventHandler(modDoc, this, _logger, _template, _xmlNotes, _disableToast);
                        break;
                    case (int)swDocumentTypes_e.swDocASSEMBLY:
                        docHandler = new AssemblyEventHandler(modDoc, this, _logger, _template, _xmlNotes, _disableToast);
                        break;
                    case (int)swDocumentTypes_e.swDocDRAWING:
                        docHandler = new DrawingEventHandler(modDoc, this, _logger, _template, _xmlNotes, VersaNoteLicenseInfo, _disableToast);
                        break;
                    default:
                        return false;
                }

                // Events are attached before the document is added to openDocs. If
                // AttachEventHandlers throws, the document stays untracked and a later
                // AttachEventsToAllDocuments tries again.
                docHandler.AttachEventHandlers();
                openDocs.Add(modDoc, docHandler);
            }
            return true;
        }

        /// <summary>
        /// Only removes the document from openDocs; no call is made on its handler.
        /// </summary>
        public bool DetachModelEventHandler(ModelDoc2 modDoc)
        {
            openDocs.Remove(modDoc);
            return true;
        }

        /// <summary>
        /// Detaches application events, then each document handler. Copying the keys to an array
        /// first means the loop does not enumerate openDocs, so openDocs can change during the
        /// calls without breaking the loop. Entries are not removed here.
        /// </summary>
        public bool DetachEventHandlers()
        {
            DetachSwEvents();

            DocumentEventHandler docHandler;
            int numKeys = openDocs.Count;
            object[] keys = new object[numKeys];

            openDocs.Keys.CopyTo(keys, 0);
            foreach (ModelDoc2 key in keys)
            {
                docHandler = (DocumentEventHandler)openDocs[key];
                docHandler.DetachEventHandlers();
            }
            return true;
        }

        public int OnDocChange()
        {
            return 0;
        }

        public int OnDocLoad(string docTitle, string docPath)
        {
            return 0;
        }

        /// <summary>
        /// Idle callback. The first call after load activates the licence if requested, starts a
        /// background licence check, checks for updates and may show the trial reminder. Every call
        /// starts worker threads for an active drawing, finishes deferred work for a just-opened
        /// file or a new drawing, and shows notifications that background tasks flagged. It returns
        /// 0.
        /// </summary>
        public int SwIdleNotify()
        {
            if (_addinLoading)
            {
                try
                {
                    AutoActivateLicense();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "An error occurred auto-activating license");
                }
                finally
                {
                    Log.CloseAndFlush();
                }

                try
                {
                    // The licence check runs on a pool thread, and its continuation only raises
                    // _showLicenseCheckNotifications for a later idle call. This catch covers
                    // starting the task, not exceptions thrown inside it.
                    Task.Run(() => CheckLicenseAsync().ContinueWith(task =>
                    {
                        _showLicenseCheckNotifications = true;
                    }));
                }
                catch (Exception ex)
                {
                    StandardMessages.LicenseErrorMessage(ex);
                    EventLogger.LogError(_logger, ex, "An error occurred retrieving licensing info");
                }
                finally
                {
                    Log.CloseAndFlush();
                }

                try
                {
                    // The update check runs unless a template is loaded whose CheckUpdates setting
                    // is true; without a template it runs.
                    bool checkForUpdates = true;
                    if (_template != null && _template.NoteSettings.CheckUpdates)
                    {
                        checkForUpdates = false;
                    }
                    if (checkForUpdates)
                    {
                        HelperMethods.CheckForUpdates(false, _disableToast);
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError(_logger, ex, "An error occurred checking for updates");
                }
                finally
                {
                    Log.CloseAndFlush();
                }

                // The trial reminder shows once per session, when more than seven days have passed
                // since the last recorded trial run. For example, a last run eight days ago shows
                // it; six days ago does not.
                if (VersaNoteLicenseInfo.ActiveTrial)
                {
                    DateTime now = DateTime.Now;
                    DateTime lastTrialRunDate = UsageInfo.GetLastTrialRunDate(_applicationName);
                    if (now > lastTrialRunDate.AddDays(7) && _showTrialReminder)
                    {
                        _showTrialReminder = false;
                        HelperMethods.ShowToast("Versa Note", "We've missed you! Check out Versa Note to see how it can improve your model & drawing note workflow.", NotificationType.Information, false, true, null, _disableToast, 4);
                    }
                }

                _addinLoading = false;
            }

            // docHandler is looked up before the loading block below, so it belongs to the
            // document active now, or is null when that document has no entry yet.
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            DocumentEventHandler docHandler = null;
            if (swModel != null)
            {
                docHandler = (DocumentEventHandler)openDocs[swModel];
            }

            // For an active drawing that is not still loading, each of the three workers gets its
            // own new thread unless its busy flag shows a run in progress.
            if (iSwApp.ActiveDoc != null && !_docLoading && General.ActiveDocIsDwg(swModel))
            {
                if (!CheckingSheetOrder)
                {
                    Thread sheetOrderThread = new Thread(() => AddOrUpdateSheetOrderList(docHandler));
                    sheetOrderThread.Start();
                }

                if (!ReadingSheetAnnotations)
                {
                    Thread annotationsThread = new Thread(() => ReadSheetAnnotations());
                    annotationsThread.Start();
                }

                if (!ReadingSheetDatums)
                {
                    Thread datumsThread = new Thread(() => GetSheetDatums());
                    datumsThread.Start();
                }
            }

            // FileOpenNotify runs while the file is still opening. The handler attach, the table
            // update check and the sheet format check therefore wait for this idle call; the
            // update check can open the editor through the callback.
            if (_docLoading)
            {
                _docLoading = false;
                ModelDoc2 loadedDoc = iSwApp.GetOpenDocument(_docLoadingName);
                AttachModelDocEventHandler(loadedDoc);

                UpdateParams updateParams = new UpdateParams
                {
                    AppName = _applicationName,
                    iSwApp = iSwApp,
                    Logger = _logger,
                    MigrateExportPath = _migrateExportPath,
                    Template = _template,
                    VersaNoteLicenseInfo = VersaNoteLicenseInfo
                };
                // Passed as a delegate so UpdateNoteTables can open the editor through this
                // add-in.
                Action openEditor = () => OpenEditor();
                UpdateNoteTables.CheckCurrentDrawingForUpdates(updateParams, _xmlNotes, docHandler, _docLoadingName, _template, openEditor);
                General.CheckAndUpdateSheetFormat(loadedDoc, _template, _disableToast);
                _docLoadingName = "";
            }

            // A new drawing opens the editor on this idle call when the licence is valid and the
            // template asks for it.
            if (_newDrawingCreated)
            {
                _newDrawingCreated = false;
                if (VersaNoteLicenseInfo.LicenseValid && _launchOnDwgCreation)
                {
                    OpenEditor();
                }
            }

            // Each flag is cleared before its handler runs, so each result is shown once, from the
            // idle callback.
            if (_showCreateTrialNotifications)
            {
                _showCreateTrialNotifications = false;
                HandleCreateTrialNotification();
            }

            if (_showLicenseCheckNotifications)
            {
                _showLicenseCheckNotifications = false;
                HandleLicenseCheckNotifications(false);
            }

            return 0;
        }

        /// <summary>
        /// Marks the file as loading for SwIdleNotify, attaches handlers to any untracked
        /// documents, applies the lock flag to the stored notes, and registers the file with the
        /// watcher.
        /// </summary>
        private int FileOpenNotify(string FileName)
        {
            _docLoading = true;
            _docLoadingName = FileName;
            AttachEventsToAllDocuments();
            CheckAndSetNotesLocked(FileName);
            _fileWatcher.AddFile(FileName, openDocs, _logger, _xmlNotes);
            return 0;
        }

        /// <summary>
        /// Unregisters the file from the watcher and drops its cached sheet order and template map,
        /// using the same lower-cased path they were stored under. openDocs is not changed here.
        /// </summary>
        private int FileCloseNotify(string FileName, int reason)
        {
            _fileWatcher.RemoveFile(FileName, openDocs, _xmlNotes);

            if (_sheetOrder.ContainsKey(FileName.ToLower()))
            {
                _sheetOrder.Remove(FileName.ToLower());
            }

            if (_sheetTemplates.ContainsKey(FileName.ToLower()))
            {
                _sheetTemplates.Remove(FileName.ToLower());
            }
            return 0;
        }

        /// <summary>
        /// A new document gets handlers at once; for a drawing, the idle callback may then open the
        /// editor.
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            AttachEventsToAllDocuments();
            if (docType == (int)swDocumentTypes_e.swDocDRAWING)
            {
                _newDrawingCreated = true;
            }
            return 0;
        }

        public int OnModelChange()
        {
            return 0;
        }

        /// <summary>
        /// Reads the opened file's stored notes and sets LockedNotes from the document's lock
        /// property. Only a locked result is serialized back through WriteXMLDwgNotesToDictionary;
        /// an unlocked result is not written.
        /// </summary>
        private void CheckAndSetNotesLocked(string filename)
        {
            ModelDoc2 swModel = SwApp.GetOpenDocumentByName(filename);
            AllDwgNotes allDwgNotes = ThirdPartyStorage.ReadXMLDwgNotes(swModel, ref _xmlNotes, _logger, true, null);
            allDwgNotes.LockedNotes = General.GetLockNotesProperty(swModel, _logger);
            if (allDwgNotes.LockedNotes)
            {
                string notesXml = NoteSerializer.SerializeXMLDwgNotes(allDwgNotes);
                ThirdPartyStorage.WriteXMLDwgNotesToDictionary(swModel, notesXml, ref _xmlNotes);
            }
        }

        /// <summary>
        /// Updates VersaNoteLicenseInfo and returns it; with no template the licence counts as
        /// fixed. For a fixed licence with neither a purchase key nor a trial key, it returns a
        /// default value and leaves the field unchanged. Otherwise it loads the file info, marks it
        /// invalid so ValidateLicenseKey runs, and keeps that info if validation throws. For a
        /// floating licence, a missing file sets an error notification; otherwise a lease is
        /// requested, and a thrown request keeps the previous info.
        /// </summary>
        private async Task<VersaNoteLicenseInfo> CheckLicenseAsync()
        {
            bool fixedLicense = true;
            if (_template != null)
            {
                fixedLicense = _template.FixedLicense;
            }

            if (fixedLicense)
            {
                LicenseKeys licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();
                if (licenseKeys.PurchKey == null || licenseKeys.PurchKey == "")
                {
                    if (licenseKeys.TrialKey == null || licenseKeys.TrialKey == "")
                    {
                        return default(VersaNoteLicenseInfo);
                    }
                }

                VersaNoteLicenseInfo = LicenseManager.GetLicenseFileInfo();
                VersaNoteLicenseInfo.LicenseValid = false;

                if (!VersaNoteLicenseInfo.LicenseValid)
                {
                    try
                    {
                        VersaNoteLicenseInfo = await LicenseManager.ValidateLicenseKey(licenseKeys.PurchKey, licenseKeys.TrialKey, true);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                if (!LicenseManager.LicenseFileExists)
                {
                    VersaNoteLicenseInfo.NotifyTitle = "License Error";
                    VersaNoteLicenseInfo.NotifyMessage = "License file not found at specified path. Please check the path specified in the notes template file and try again.";
                    VersaNoteLicenseInfo.NotifyType = NotifyType.Error;
                    return VersaNoteLicenseInfo;
                }

                try
                {
                    VersaNoteLicenseInfo = await LicenseManager.RequestLeaseAsync(_template.CustomerId, LicenseManager.PublicKey, LicenseManager.PreferAdmin);
                }
                catch
                {
                }
            }

            return VersaNoteLicenseInfo;
        }

        /// <summary>
        /// A notification message takes priority. It is shown as a Warning or Error toast when
        /// NotifyType says so, and Information otherwise; clicking it opens NotifyClickDestination
        /// when one is set. Failing that, an invalid licence with a response message increments the
        /// licence-error usage counter and shows an error toast. With neither message, nothing is
        /// shown; errors while showing are ignored.
        /// </summary>
        private void HandleLicenseCheckNotifications(bool initialLoad)
        {
            if (VersaNoteLicenseInfo.NotifyMessage != "" && VersaNoteLicenseInfo.NotifyMessage != null)
            {
                try
                {
                    Action clickAction = null;
                    if (VersaNoteLicenseInfo.NotifyClickDestination != "" && VersaNoteLicenseInfo.NotifyClickDestination != null)
                    {
                        clickAction = () => Process.Start(VersaNoteLicenseInfo.NotifyClickDestination);
                    }

                    NotificationType notificationType = NotificationType.Information;
                    if (VersaNoteLicenseInfo.NotifyType == NotifyType.Warning)
                    {
                        notificationType = NotificationType.Warning;
                    }
                    else if (VersaNoteLicenseInfo.NotifyType == NotifyType.Error)
                    {
                        notificationType = NotificationType.Error;
                    }

                    HelperMethods.ShowToast(VersaNoteLicenseInfo.NotifyTitle, VersaNoteLicenseInfo.NotifyMessage, notificationType, false, true, clickAction, _disableToast, 4);
                }
                catch (Exception)
                {
                }
            }
            else if (!VersaNoteLicenseInfo.LicenseValid && VersaNoteLicenseInfo.ResponseMessage != "" && VersaNoteLicenseInfo.ResponseMessage != null)
            {
                UsageInfo.IncrementUsageCounter(UsageInfo.UsageType_e.LicenseError, _applicationName);
                HelperMethods.ShowToast("License Error", VersaNoteLicenseInfo.ResponseMessage, NotificationType.Error, false, false, null, _disableToast, 4);
            }
        }

        /// <summary>
        /// Runs on a pool thread. It uses the stored user email or asks for one. A blank answer
        /// logs the cancellation and returns a default result, which HandleCreateTrialNotification
        /// treats as no trial. A given email is stored before the trial key is requested with the
        /// installed version.
        /// </summary>
        private async Task<VersaNoteLicenseInfo> CreateTrialAsync()
        {
            VersaNoteLicenseInfo licenseInfo = default(VersaNoteLicenseInfo);

            string userEmail = VersaNoteLicenseManager.GetUserEmail();
            if (userEmail == "" || userEmail == null)
            {
                // This runs on a pool thread (ClickOpenNotes); the prompt is a window, so it is
                // shown on the thread of the CreateTrial window.
                _createTrialView.Dispatcher.Invoke(() =>
                {
                    PromptUserEmail promptUserEmail = new PromptUserEmail();
                    promptUserEmail.ShowDialog();
                    userEmail = promptUserEmail.EmailTextbox.Text;
                });

                if (userEmail == "" || userEmail == null)
                {
                    _logger.Information("Unsuccessful Trial registration, user cancelled");
                    Log.CloseAndFlush();
                    return licenseInfo;
                }

                VersaNoteLicenseManager.StoreUserEmail(userEmail);
            }

            licenseInfo = await LicenseManager.CreateTrialKeyAsync(_applicationName, VersionChecker.FindInstalledVersion(_applicationName), userEmail, _logger);
            return licenseInfo;
        }

        private void HandleCreateTrialNotification()
        {
            _createTrialView.Close();

            // Without an active trial the request failed (a failed or cancelled request returns an
            // empty result), and the editor stays locked; the failure is shown when a title was
            // supplied. Otherwise the licence is marked valid and the editor opens.
            if (!VersaNoteLicenseInfo.ActiveTrial)
            {
                if (VersaNoteLicenseInfo.NotifyTitle != "" && VersaNoteLicenseInfo.NotifyTitle != null)
                {
                    HelperMethods.ShowToast(VersaNoteLicenseInfo.NotifyTitle, VersaNoteLicenseInfo.NotifyMessage, NotificationType.Error, false, false, null, false, 4);
                }
                return;
            }

            // The new trial is marked valid and its key kept in _licenseKeys, so later commands
            // see a trial key. The activation event is sent without waiting, and the editor opens.
            VersaNoteLicenseInfo.LicenseValid = true;
            _licenseKeys.TrialKey = VersaNoteLicenseInfo.Key;
            SendActivationAsync();
            OpenNotes();
        }

        /// <summary>
        /// Loads _licenseKeys on every call. It does more only when the "Activate License" registry
        /// value is "1": it activates the purchase key and revalidates both keys. When the purchase
        /// is active, the registry flag is cleared so activation does not repeat, and a failure to
        /// clear it is ignored. Any other result is logged with its NotifyMessage.
        /// </summary>
        private async void AutoActivateLicense()
        {
            _licenseKeys = VersaNoteLicenseManager.GetLicenseKeys();
            string activateLicense = HelperMethods.GetRegValue("Activate License", false);
            if (activateLicense == "1")
            {
                await LicenseManager.ActivateLicense(_licenseKeys.PurchKey);

                VersaNoteLicenseInfo = await LicenseManager.ValidateLicenseKey(_licenseKeys.PurchKey, _licenseKeys.TrialKey, true);

                if (VersaNoteLicenseInfo.ActivePurch)
                {
                    try
                    {
                        HelperMethods.SetRegValue("Activate License", false);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    EventLogger.LogError(_logger, new Exception(VersaNoteLicenseInfo.NotifyMessage), "Auto-Activate license error");
                }
            }
        }

        /// <summary>
        /// Logs a usage event with the installed version and user email. On a success status other
        /// than 100 Continue, the report date is stored and the JSON error log deleted; otherwise
        /// both are left as they are.
        /// </summary>
        private async void SendUsageAsync()
        {
            string installedVersion = VersionChecker.FindInstalledVersion(_applicationName);
            string userEmail = VersaNoteLicenseManager.GetUserEmail();
            HttpResponseMessage response = await VersaNoteAnalytics.LogEventAsync(LogType_e.Usage, userEmail, installedVersion);
            if (response.StatusCode != HttpStatusCode.Continue && response.IsSuccessStatusCode)
            {
                UsageInfo.StoreLastUsageReportDate(_applicationName);
                UsageInfo.DeleteJSONerrorLog(_applicationName);
            }
        }

        /// <summary>
        /// Logs the trial activation event; the response is not inspected.
        /// </summary>
        private async void SendActivationAsync()
        {
            string installedVersion = VersionChecker.FindInstalledVersion(_applicationName);
            string userEmail = VersaNoteLicenseManager.GetUserEmail();
            await VersaNoteAnalytics.LogEventAsync(LogType_e.Activation, userEmail, installedVersion);
        }

        /// <summary>
        /// ComVisible entry point for outside callers. It forwards to InteropApiMethods with the
        /// active document's update parameters and the shared _xmlNotes, so the added note lands in
        /// the same dictionary the editor uses.
        /// </summary>
        [ComVisible(true)]
        public AddCustomNoteResult AddCustomNote(int sheetIndex, string noteText, int noteIndex = -1, bool subNote = false, string parentId = "", bool linkNote = false, bool suppressTableRefresh = false, bool resetTablePosition = false)
        {
            AddCustomNoteResult result = InteropApiMethods.AddCustomNote(iSwApp, sheetIndex, noteText, noteIndex, subNote, parentId, linkNote, GetInteropUpdateParams(), ref _xmlNotes, _logger, suppressTableRefresh, resetTablePosition);
            return result;
        }

        /// <summary>
        /// Forwards the sheet index and reset flag with the active document's update parameters; no
        /// logger is passed.
        /// </summary>
        [ComVisible(true)]
        public RefreshNoteTablesResult RefreshNoteTables(int sheetIndex, bool resetTablePosition = false)
        {
            RefreshNoteTablesResult result = InteropApiMethods.RefreshNoteTables(iSwApp, sheetIndex, GetInteropUpdateParams(), ref _xmlNotes, resetTablePosition);
            return result;
        }

        /// <summary>
        /// Same forwarding pattern, with the note identified by noteId.
        /// </summary>
        [ComVisible(true)]
        public DeleteCustomNoteResult DeleteCustomNote(int sheetIndex, string noteId, bool suppressTableRefresh = false, bool resetTablePosition = false)
        {
            DeleteCustomNoteResult result = InteropApiMethods.DeleteCustomNote(iSwApp, sheetIndex, noteId, GetInteropUpdateParams(), ref _xmlNotes, _logger, suppressTableRefresh, resetTablePosition);
            return result;
        }

        /// <summary>
        /// Uses the active document directly instead of UpdateParams.
        /// </summary>
        [ComVisible(true)]
        public GetSheetNotesResult GetAllSheetNotes(int sheetIndex)
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            GetSheetNotesResult result = InteropApiMethods.GetSheetNotes(swModel, sheetIndex, ref _xmlNotes, _logger);
            return result;
        }

        /// <summary>
        /// Same as GetAllSheetNotes, for the linked annotations on the given sheet.
        /// </summary>
        [ComVisible(true)]
        public GetLinkedAnnotationsResult GetLinkedAnnotationsOnSheet(int sheetIndex)
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            GetLinkedAnnotationsResult result = InteropApiMethods.GetLinkedAnnotationsOnSheet(swModel, sheetIndex, ref _xmlNotes, _logger);
            return result;
        }

        /// <summary>
        /// Also used as the open-editor callback for CheckCurrentDrawingForUpdates and for new
        /// drawings. It runs the same licence and template checks as the menu command, without the
        /// template picker or the trial prompt.
        /// </summary>
        [ComVisible(true)]
        public void OpenEditor()
        {
            OpenNotes();
        }

        /// <summary>
        /// intNotificationType is cast straight to NotificationType, so callers must pass that
        /// enum's integer values; the cast does not reject an out-of-range number. This call passes
        /// false where the other toast calls pass _disableToast.
        /// </summary>
        [ComVisible(true)]
        public void ShowToastNotification(string title, string message, int intNotificationType, int delaySeconds)
        {
            NotificationType notificationType = (NotificationType)intNotificationType;
            HelperMethods.ShowToast(title, message, notificationType, false, false, null, false, delaySeconds);
        }

        /// <summary>
        /// Re-points linked annotations in the active document from prevNoteId to newNoteId through
        /// InteropApiMethods.
        /// </summary>
        [ComVisible(true)]
        public UpdatedLinkedAnnotationResult UpdatedLinkedAnnotationNoteId(string prevNoteId, string newNoteId)
        {
            ModelDoc2 swModel = iSwApp.ActiveDoc;
            UpdatedLinkedAnnotationResult result = InteropApiMethods.UpdateLinkedAnnotations(swModel, prevNoteId, newNoteId, ref _xmlNotes, _logger);
            return result;
        }

        /// <summary>
        /// Same forwarding pattern as AddCustomNote, with toggle flags for sub-note and linked-note
        /// state.
        /// </summary>
        [ComVisible(true)]
        public UpdatedCustomNoteResult UpdateCustomNote(int sheetIndex, string noteId, string newNoteText, bool toggleSubNote = false, bool toggleLinkNote = false, bool suppressTableRefresh = false, bool resetTablePosition = false)
        {
            UpdatedCustomNoteResult result = InteropApiMethods.UpdateCustomNote(iSwApp, sheetIndex, noteId, newNoteText, toggleSubNote, toggleLinkNote, GetInteropUpdateParams(), ref _xmlNotes, _logger, suppressTableRefresh, resetTablePosition);
            return result;
        }

        /// <summary>
        /// Built fresh on each call, so every interop call sees the current template and licence
        /// info and the handler of the document active at that moment. That handler is null when
        /// the document is not in openDocs, and MigrateExportPath is not set here.
        /// </summary>
        private UpdateParams GetInteropUpdateParams()
        {
            UpdateParams updateParams = new UpdateParams
            {
                AppName = _applicationName,
                DocHandler = openDocs[iSwApp.ActiveDoc],
                iSwApp = iSwApp,
                Logger = _logger,
                Template = _template,
                VersaNoteLicenseInfo = VersaNoteLicenseInfo
            };
            return updateParams;
        }
    }
}

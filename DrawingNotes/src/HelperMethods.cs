/*
 * Provides shared helpers for the drawing-notes add-in: constants for menu labels, note tokens and
 * icon paths; registry and user-settings access; toast and message display; external process
 * launches; and the note-numbering and note-text routines that turn stored sheet notes into table
 * rows. BuildTableNotes is the main data path. It walks the stored notes for one sheet, uses
 * BuildNoteTextFromSegments and GetFullNoteNum for each note, and renumbers the notes in place as
 * it goes. CheckForUpdates and several other callers route their messages through ShowToast, which
 * uses one shared notification manager. Registry helpers read and write values under a single
 * per-user subkey, and the toast-disable flag is stored there too.
 */
using Analytics;
using CheckVersion;
using DrawingNotes.Notes.Enums;
using DrawingNotes.SWxMethods;
using Notification.Wpf;
using Serilog;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace DrawingNotes
{
    /// <summary>
    /// Holds the Refresh extension method, so the class has to stay static, non-generic and
    /// non-nested for that method to compile.
    /// </summary>
    public static class HelperMethods
    {
        // CONSTANTS
        public const string SAMPLE_ID = "9a9a9a9a";
        /// <summary>
        /// Relative image paths used as ContextMenuModel.ImagePath. SYSTEMICONPATH is the icon for
        /// every link option and system property entry built below.
        /// </summary>
        public const string DWGICONPATH = "Images/DwgIconSmall.png";
        public const string MODELICONPATH = "Images/PartIconSmall.png";
        public const string SYSTEMICONPATH = "Images/GearIconSmall.png";

        // CONFIGURATION SETTINGS
        public const string VNT_PATH = "Template Path";
        public const string TOAST_LOCAL = "Disable Toast";
        // GENERIC CONST
        public const string APPNAME = "Versa Note";
        public const string ACTIVATE_LICENSE_KEY = "Activate License";
        // LINK OPTIONS
        public const string BOM_LINK_ITEM = "Link BOM Item";
        public const string ASSY_COMP_PROP = "Link Child Property";
        // SYSTEM PROPERTIES
        public const string SW_SUMMARY_AUTHOR = "SW-Author(Author)";
        public const string SW_SUMMARY_COMMENT = "SW-Comments(Comments)";
        public const string SW_SUMMARY_CREATEDDATE = "SW-Created Date(Created Date)";
        public const string SW_SUMMARY_KEYWORDS = "SW-Keywords(Keywords)";
        public const string SW_SUMMARY_SAVEDBY = "SW-Last Saved By(Last Saved By)";
        public const string SW_SUMMARY_SAVEDATE = "SW-Last Saved Date(Last Saved Date)";
        public const string SW_SUMMARY_SUBJECT = "SW-Subject(Subject)";
        public const string SW_SUMMARY_TITLE = "SW-Title(Title)";
        public const string SW_DWGPATH = "SW-Folder Name(Folder Name)";
        public const string SW_DWGFILENAME = "SW-File Name(File Name)";
        public const string SW_TOTALSHEETS = "SW-Total Sheets(Total Sheets)";
        // GTOL SYMBOLS
        public const string GTOL_ANGULARITY = "<GGTOL-ANGULAR>";
        public const string GTOL_ANGULARITY_IMAGE = "Images\\GTol_Angularity.png";
        public const string GTOL_AXIS = "<GGTOL-AXIS>";
        public const string GTOL_AXIS_IMAGE = "Images\\GTol_Axis.png";
        public const string GTOL_ROUNDNESS = "<GGTOL-CIRC>";
        public const string GTOL_ROUNDNESS_IMAGE = "Images\\GTol_Roundness.png";
        public const string GTOL_CONCENTRICITY = "<GGTOL-CONC>";
        public const string GTOL_CONCENTRICITY_IMAGE = "Images\\GTol_Concentricity.png";
        public const string GTOL_CYLINDRICITY = "<GGTOL-CYL>";
        public const string GTOL_CYLINDRICITY_IMAGE = "Images\\GTol_Cylindricity.png";
        public const string GTOL_FLATNESS = "<GGTOL-FLAT>";
        public const string GTOL_FLATNESS_IMAGE = "Images\\GTol_Flatness.png";
        public const string GTOL_LONG = "<GGTOL-LONG>";
        public const string GTOL_LONG_IMAGE = "Images\\GTol_Long.png";
        public const string GTOL_LINEPROFILE = "<GGTOL-LPROF>";
        public const string GTOL_LINEPROFILE_IMAGE = "Images\\GTol_ProfileLine.png";
        public const string GTOL_PARALELLISM = "<GGTOL-PARA>";
        public const string GTOL_PARALELLISM_IMAGE = "Images\\GTol_Parallelism.png";
        public const string GTOL_PERPENDICULARITY = "<GGTOL-PERP>";
        public const string GTOL_PERPENDICULARITY_IMAGE = "Images\\GTol_Perpendicularity.png";
        public const string GTOL_POSITION = "<GGTOL-POSI>";
        public const string GTOL_POSITION_IMAGE = "Images\\GTol_Position.png";
        public const string GTOL_SURFPROFILE = "<GGTOL-SPROF>";
        public const string GTOL_SURFPROFILE_IMAGE = "Images\\GTol_ProfileSurf.png";
        public const string GTOL_RUNOUT = "<GGTOL-SRUN>";
        public const string GTOL_RUNOUT_IMAGE = "Images\\GTol_Runout.png";
        public const string GTOL_STRAIGHTNESS = "<GGTOL-STRAIGHT>";
        public const string GTOL_STRAIGHTNESS_IMAGE = "Images\\GTol_Straightness.png";
        public const string GTOL_SYMMETRY = "<GGTOL-SYMMETRY>";
        public const string GTOL_SYMMETRY_IMAGE = "Images\\GTol_Symmetry.png";
        public const string GTOL_TOTALRUNOUT = "<GGTOL-TRUN>";
        public const string GTOL_TOTALRUNOUT_IMAGE = "Images\\GTol_TotalRunout.png";
        public const string SYMBOL_INSP_BOX = "<INSP-IBN>";
        public const string SYMBOL_INSP_BOX_IMAGE = "Images\\Inspection.png";
        public const string SYMBOL_INSP_BOX2 = "<INSP-IBP>";
        public const string SYMBOL_INSP_BOX2_IMAGE = "Images\\Inspection2.png";
        public const string SYMBOL_CL = "<MOD-CL>";
        public const string SYMBOL_CL_IMAGE = "Images\\Centerline.png";
        public const string SYMBO_DIA = "<MOD-DIAM>";
        public const string SYMBO_DIA_IMAGE = "Images\\Diameter.png";

        /// <summary>
        /// A single manager shared by every ShowToast call. Its initializer runs before the class
        /// is first used.
        /// </summary>
        private static Notification.Wpf.NotificationManager _notificationManager = new Notification.Wpf.NotificationManager();

        /// <summary>
        /// Adds a dot only when the last character is not already one, so "3" becomes "3." and "3."
        /// is returned unchanged. The input needs at least one character, because Substring reads
        /// the last position.
        /// </summary>
        public static string AddTrailingDot(string annText)
        {
            string returnVal = annText;
            if (annText.Substring(annText.Length - 1, 1) != ".")
            {
                returnVal = returnVal + ".";
            }
            return returnVal;

        }
        /// <summary>
        /// Removes exactly one trailing dot, so "3.." becomes "3.". Like AddTrailingDot, the input
        /// needs at least one character.
        /// </summary>
        public static string RemoveTrailingDot(string annText)
        {
            string returnVal = annText;
            if (annText.Substring(annText.Length - 1, 1) == ".")
            {
                returnVal = annText.Substring(0, annText.Length - 1);
            }
            return returnVal;
        }
        /// <summary>
        /// Shows a file dialog limited to .vnt files and returns the chosen path. If the user
        /// cancels, the dialog's FileName is empty, so an empty string is returned.
        /// RestoreDirectory puts the process's current directory back after the dialog closes.
        /// </summary>
        public static string BrowseTemplatePath(string initPath = "")
        {
            string filePath = "";
            string filter = "Versa Note Template (*.vnt)|*.vnt";
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filter;
            ofd.Title = "Select Versa Note template file";
            ofd.RestoreDirectory = true;
            ofd.ShowDialog();
            filePath = ofd.FileName;

            return filePath;

        }
        /// <summary>
        /// Builds the table rows for one sheet in stored order. Notes are renumbered in place on
        /// the stored objects, so allDwgNotes keeps the new NoteNum, SubNum and SubNote values
        /// after the call. In transfer mode, datum, GTol and BOM-linked notes are dropped and the
        /// numbers after them close up. initialNum sets the number the first kept note should get.
        /// </summary>
        public static List<DrawingNotes.Notes.Structures.NoteTableSourceData> BuildTableNotes(ref DrawingNotesXML.AllDwgNotes allDwgNotes, ModelDoc2 swDwg, int sheetNum, bool transferMode, int initialNum = 1)
        {
            List<DrawingNotes.Notes.Structures.NoteTableSourceData> returnValue = new List<DrawingNotes.Notes.Structures.NoteTableSourceData>();
            
            // With no stored sheets there is nothing to number, and an empty list is returned.
            if (allDwgNotes.SheetNotes == null)
            {
                return returnValue;
            }

            // Amount subtracted from every later note number on the sheet. It grows once for each
            // skipped top-level note, and the first-note logic below can reset or lower it.
            int deletedNoteCount = 0; // used to pickup missing numbers from moves or deletes
            
            foreach (DrawingNotesXML.SheetNotes sheetNotes in allDwgNotes.SheetNotes)
            {
                // Only sheets whose stored index equals sheetNum contribute. Notes on other sheets
                // are neither returned nor renumbered.
                if (sheetNotes.NoteHeader.SheetIndex == sheetNum)
                {
                    // Becomes false at the first note that is numbered. Column breaks and skipped
                    // notes leave it set.
                    bool firstNote = true;
                    // pull note definition by looping through sheetNotes to build source
                    foreach (DrawingNotesXML.DwgNote dwgNote in sheetNotes.DwgNote)
                    {
                        // In transfer mode, notes that cannot become plain table rows are left
                        // out. Their numbers then disappear from the sequence, and
                        // deletedNoteCount closes that gap.
                        if (transferMode)
                        {
                            if (dwgNote.NoteType == DrawingNotesXML.NoteTypes_e.DATUM.ToString()
                                    || dwgNote.NoteType == DrawingNotesXML.NoteTypes_e.GTol.ToString()
                                    || dwgNote.BomLinkItems != null) // pattern note (DATUM)
                            {
                                // Only top-level notes add to the gap. A skipped subnote shares
                                // its parent's number, so removing it frees no number.
                                if (!dwgNote.SubNote)
                                {
                                    deletedNoteCount++;
                                }
                                continue;
                            }
                        }
                        
                        DrawingNotes.Notes.Structures.NoteTableSourceData tableSource = new DrawingNotes.Notes.Structures.NoteTableSourceData();

                        tableSource.Text = BuildNoteTextFromSegments(dwgNote);
                        tableSource.Flag = dwgNote.FlagNote;
                        tableSource.Preserved = dwgNote.Preserved;
                        tableSource.SheetNum = sheetNum;
                        tableSource.NoteID = dwgNote.NoteID;
                        tableSource.ContTableHeaderText = dwgNote.ContTableHeaderText;
                        tableSource.ContTableBorder = dwgNote.ContTableBorder;
                        tableSource.ContTableHideNumColumn = dwgNote.ContTableHideNumColumn;
                        // Throws if the stored NoteType text is not a member name of NoteTypes_e.
                        tableSource.NoteType = (DrawingNotesXML.NoteTypes_e)Enum.Parse(typeof(DrawingNotesXML.NoteTypes_e), dwgNote.NoteType);
                        // A column break is stored without a number and passes through unnumbered.
                        if (tableSource.NoteType == DrawingNotesXML.NoteTypes_e.NewColumn)
                        {
                            returnValue.Add(tableSource);
                            continue;
                        }

                        // Runs once per sheet, at the first note that will be numbered. It fixes
                        // the offset for the rest of the sheet and forces that note to be a
                        // top-level note.
                        if (firstNote)
                        {
                            firstNote = false;
                            // get the initial note numbers from the first note on the sheet
                            if (initialNum > 1)
                            {
                                // Overwrites any gap counted so far, so the first kept note lands
                                // exactly on initialNum. Example: initialNum 5 and a first note
                                // "8." give an offset of 3, so "8." becomes "5." and "9." becomes
                                // "6.".
                                deletedNoteCount = Convert.ToInt16(dwgNote.NoteNum.Replace(".", "")) - initialNum;
                            }

                            // A subnote shares its parent's number, so promoting it to top level
                            // needs the next number. Example: with an offset of 0, a first subnote
                            // under "3." gives -1, and 3 - (-1) makes it "4.".
                            if (dwgNote.SubNote) // if the top note is a subnote, reset it to a top note
                            {
                                deletedNoteCount--;
                            }
                            // These resets change the stored note itself. GetFullNoteNum below
                            // therefore sees no sub number for this note.
                            dwgNote.SubNum = "";
                            dwgNote.SubNote = false;
                        }

                        // Parses the digits of the stored number, applies the offset and adds back
                        // a trailing dot. Example: "7." with an offset of 2 becomes "5.".
                        // Convert.ToInt16 throws on a number above 32767 or on text without
                        // digits.
                        dwgNote.NoteNum = string.Format("{0}.", Convert.ToInt16(dwgNote.NoteNum.Replace(".", "")) - deletedNoteCount);
                        
                        // currently only used for TRANSFER TABLE NOTES command on drawing note click
                        tableSource.NoteNum = dwgNote.NoteNum;
                        tableSource.SubNum = dwgNote.SubNum;
                        tableSource.SubNote = dwgNote.SubNote;
                        // Example: NoteNum "5." and SubNum "2." give "5.2.". A top-level note just
                        // keeps "5.".
                        tableSource.FullNoteNum = GetFullNoteNum(dwgNote.NoteNum, dwgNote.SubNum);

                        // GTol notes reach this point only outside transfer mode, because transfer
                        // mode skips them above. The tolerance and datums are copied together with
                        // the renumbered NoteNum.
                        if (dwgNote.NoteType == DrawingNotesXML.NoteTypes_e.GTol.ToString())
                        {
                            tableSource.GTolInfo = new DrawingNotes.Notes.Structures.GTolInfo()
                            {
                                AddGTol = true,
                                Tolerance = dwgNote.GTolInfo.Tolerance,
                                Datum1 = dwgNote.GTolInfo.Datum1,
                                Datum2 = dwgNote.GTolInfo.Datum2,
                                Datum3 = dwgNote.GTolInfo.Datum3,
                                NoteID = dwgNote.NoteID,
                                NoteNum = dwgNote.NoteNum,
                                SubNote = dwgNote.SubNote
                            };
                        }
                        // Numbered notes and column breaks both end up in the list in stored
                        // order, so column positions in the table follow the stored sequence.
                        returnValue.Add(tableSource);
                    }
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Joins the note's text segments with single spaces into one string. Segment 0 is always
        /// read. Segments at indexes 1 through 8 are added when the array is long enough and the
        /// slot is not null, and any further segments are ignored. Example: segments "A", "B", null
        /// give "A B".
        /// </summary>
        public static string BuildNoteTextFromSegments(DrawingNotesXML.DwgNote dwgNote)
        {
            // TextSegment has to hold at least one element, or this line throws.
            string textString = dwgNote.TextSegment[0].SegmentValue; // by default, it is always the first segment
            
            List<DrawingNotesXML.LinkItem> linkItems =null;
            if (dwgNote.BomLinkItems != null)
            {
                linkItems = dwgNote.BomLinkItems.ToList();
            }
            List<DrawingNotesXML.LinkItem> childPropLinks = null;
            if (dwgNote.ChildPropLinks != null)
            {
                childPropLinks=dwgNote.ChildPropLinks.ToList();
            }

            // Each block below adds one further segment. A null slot is skipped without leaving an
            // extra space.
            if(dwgNote.TextSegment.Length>1)
            {
                if (dwgNote.TextSegment[1] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[1].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 2)
            {
                if (dwgNote.TextSegment[2] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[2].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 3)
            {
                if (dwgNote.TextSegment[3] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[3].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 4)
            {
                if (dwgNote.TextSegment[4] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[4].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 5)
            {
                if (dwgNote.TextSegment[5] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[5].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 6)
            {
                if (dwgNote.TextSegment[6] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[6].SegmentValue;
                }
            }

            if (dwgNote.TextSegment.Length > 7)
            {
                if (dwgNote.TextSegment[7] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[7].SegmentValue;
                }
            }
            // Index 8 is the last segment read, so a ninth segment is included but a tenth or
            // later one is not.
            if (dwgNote.TextSegment.Length > 8)
            {
                if (dwgNote.TextSegment[8] != null)
                {
                    textString = textString + " " + dwgNote.TextSegment[8].SegmentValue;
                }
            }

            return textString;
        }
        /// <summary>
        /// Always joins all eight model values with one space between each, including empty ones.
        /// Example: Seg1Value "A" with the other seven empty gives "A" followed by seven spaces.
        /// </summary>
        public static string BuildNoteDisplayTextFromSegments(DrawingNotes.Models.NoteModel noteModel)
        {
            string textString = noteModel.Seg1Value; // by default it is always the first segment
            textString = textString + " " + noteModel.Seg2Value;
            textString = textString + " " + noteModel.Seg3Value;
            textString = textString + " " + noteModel.Seg4Value;
            textString = textString + " " + noteModel.Seg5Value;
            textString = textString + " " + noteModel.Seg6Value;
            textString = textString + " " + noteModel.Seg7Value;
            textString = textString + " " + noteModel.Seg8Value;
            
            return textString;
        }
        /// <summary>
        /// Compares the installed version with the latest published one and may show a toast.
        /// Because the method is async void, callers cannot await it, and any exception is
        /// swallowed by the catch below. When the installed version cannot be compared, nothing is
        /// shown, even for a manual check.
        /// </summary>
        public async static void CheckForUpdates(bool manualCheck = false, bool disableToast = false)
        {
            // run a check version key, must pass current version of program
            // returns string version if update available, empty string if not
            
            try
            {
                // using the version checker library
                string currentVersion = CheckVersion.VersionChecker.FindInstalledVersion(APPNAME);
                string newVersion;

                // get latest version
                newVersion = await CheckVersion.VersionChecker.GetLatestVersion();

                // get total number of option 1, 2,and 3 launches of program
                // can use this to bug user for update
                int totalLaunches = UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.GlobalNew, APPNAME);
                // Adds the counts of the three launch types into one total, which controls how
                // often the update prompt appears.
                totalLaunches += UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.GlobalCopy, APPNAME);
                totalLaunches += UsageInfo.GetUsageCounter(UsageInfo.UsageType_e.GlobalMigrate, APPNAME);

                // An empty result means no newer version or a failed lookup. Neither case shows
                // anything, even when manualCheck is set.
                if (newVersion != "") // returns empty string if no update necessary or failure
                {
                    // Compares with the patch part removed, so a release that differs only in its
                    // patch number never triggers the prompt. A manual check reports up to date in
                    // that case.
                    if (CheckVersion.VersionChecker.GetVersionWithoutPatch(currentVersion)
                        < CheckVersion.VersionChecker.GetVersionWithoutPatch(newVersion))
                    {
                        // Example: totals of 0, 5 and 10 show the prompt, and 11 does not. A
                        // manual check always shows it.
                        if (totalLaunches % 5 == 0 || manualCheck)  // every 5 launches, update available pop
                        {
                            // The click action opens the release-notes page with the system's
                            // default handler.
                            System.Action onCLickAction = () => { System.Diagnostics.Process.Start("https://vendor.example/versa-note-release-notes"); }; // href
                            // windowArea false and extraLong true send this to the screen-level
                            // toast for 8 seconds. With disableToast set, ShowToast shows an
                            // OK/Cancel message box instead, and the page opens only on OK.
                            ShowToast("Versa Note Update Available", "A new version of Versa Note is available! Click for more information.",
                                         NotificationType.Information, false, true, onCLickAction, disableToast);
                                
                        }
                    }
                    else
                    {
                        // The up-to-date message is only for a manual check. Automatic checks stay
                        // silent.
                        if (manualCheck)
                        {
                            ShowToast("Versa Note is up to date", "", NotificationType.Information, false, false, null, disableToast);
                        }
                    }
                }
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Concatenates the two strings, so "5." and "2." give "5.2.". The default empty subNum
        /// returns the note number unchanged.
        /// </summary>
        public static string GetFullNoteNum(string noteNum, string subNum = "")
        {
            return noteNum + subNum;
        }
        /// <summary>
        /// Reads one value from the application's per-user subkey, or from its Admin subkey when
        /// admin is true. Returns an empty string when the key or value is missing or any error
        /// occurs.
        /// </summary>
        public static string GetRegValue(string regKey, bool admin = false)
        {
            // looks for regkey in current user registry
            
            string returnValue = "";
            try
            {
                // Uses the 64-bit registry view, so reads and writes land in the same place
                // whatever the process bitness. Every registry helper here does the same.
                Microsoft.Win32.RegistryKey baseRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
                string subKey = @"SOFTWARE\DordaFen\Versa Note";
                if (admin)
                {
                    subKey = @"SOFTWARE\DordaFen\Versa Note\Admin";
                }

                // OpenSubKey opens read-only and returns null when the subkey does not exist. That
                // case falls through to the empty result.
                baseRegKey = baseRegKey.OpenSubKey(subKey);
                if (baseRegKey != null)
                {
                    // Convert.ToString returns an empty string for a missing (null) value. A DWORD
                    // value comes back as its number text, for example "1".
                    returnValue = Convert.ToString(baseRegKey.GetValue(regKey));
                }

            }
            catch (Exception) { }
            return returnValue;
        }
        /// <summary>
        /// Writes a boolean as a DWORD. Errors are swallowed, so a failed write is silent.
        /// </summary>
        public static void SetRegValue(string regKey, bool regValue)
        {
            // write a regkey under current user
            try
            {
                Microsoft.Win32.RegistryKey baseRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
                string subKey = @"SOFTWARE\DordaFen\Versa Note";
                // CreateSubKey opens the subkey if it exists and creates it otherwise, so the
                // first write on a new machine also works.
                baseRegKey = baseRegKey.CreateSubKey(subKey);
                baseRegKey.SetValue(regKey, regValue, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same as the boolean overload, but stores the value as a registry string.
        /// </summary>
        public static void SetRegValue(string regKey, string regValue)
        {
            // write a regkey under current user
            try
            {
                Microsoft.Win32.RegistryKey baseRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
                string subKey = @"SOFTWARE\DordaFen\Versa Note";
                baseRegKey = baseRegKey.CreateSubKey(subKey);
                baseRegKey.SetValue(regKey, regValue, Microsoft.Win32.RegistryValueKind.String);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns the inner text of the first border element in the code. Example: "&lt;border
        /// a=1&gt;12&lt;/border&gt;" gives "12". The lazy match stops at the first closing tag. If
        /// there is no match, the input comes back unchanged.
        /// </summary>
        public static string GetNoteNumFromFlagCode(string flagCode)
        {
            // parse the note number from a flag border code

            string pattern = "<border[^>]*>(.*?)</border>";
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(flagCode, pattern);
            if (match.Success && match.Groups.Count > 1)
            {
                return match.Groups[1].Value;
            }
            return flagCode; // fallback in case parsing fails
        }
        /// <summary>
        /// Looks up table placement settings for the drawing template of the active document. The
        /// returned object keeps sheetFormatDefined false unless a matching template entry exists,
        /// so callers can tell real values from defaults.
        /// </summary>
        public static SheetFormatTableParameters GetSheetFormatTableParametersFromTemplate(ModelDoc2 swDoc, DrawingNotesXML.NoteSettings templateSettings)
        {
            SheetFormatTableParameters sheetFormatParameters = new SheetFormatTableParameters();

            string activeDwgTemplatePath = General.GetDwgTemplatePath(swDoc);
            // With no template path for the document, the empty parameters are returned.
            if (activeDwgTemplatePath == null)
            {
                return sheetFormatParameters;
            }

            // Matches on file name only and ignores case, so entries from different folders match
            // when their file names agree, for example "Std.DRWDOT" and "std.drwdot". The first
            // match wins. A null DwgTemplateInfo list gives null and so the empty parameters.
            DrawingNotesXML.DwgTemplateInfo activeDwgTemplate = templateSettings.DwgTemplateInfo?.FirstOrDefault(x=>System.IO.Path.GetFileName(x.TemplatePath).ToLower()==
                                                                                            System.IO.Path.GetFileName(activeDwgTemplatePath).ToLower());
            if (activeDwgTemplate == null)
            {
                return sheetFormatParameters;
            }
            
            // Marks the parameters as coming from the template, so callers know the coordinates
            // below are set.
            sheetFormatParameters.sheetFormatDefined = true;
            // Each stored placement value is divided by 1000 before use.
            sheetFormatParameters.tableXcoord = activeDwgTemplate.xCoord/1000;
            sheetFormatParameters.tableYcoord = activeDwgTemplate.yCoord/1000;
            sheetFormatParameters.columnXoffset=activeDwgTemplate.xColumnOffset/1000;
            sheetFormatParameters.columnYoffset = activeDwgTemplate.yColumnOffset/1000;
            sheetFormatParameters.tableMaxWidth = activeDwgTemplate.maxWidth/1000;
            sheetFormatParameters.tableRowSpacing = activeDwgTemplate.RowSpacing / 1000;
            // The default category is copied only when the template enables it. Otherwise the
            // parameter keeps its initial value.
            if (activeDwgTemplate.UseDefaultCategory)
            {
                sheetFormatParameters.defaultCategoryId = activeDwgTemplate.DefaultCategoryID;
            }

            return sheetFormatParameters;
        }
        /// <summary>
        /// Returns the template path last recorded in the document's stored sheet notes. Returns an
        /// empty string when there is no document, no stored notes or no note header. _xmlNotes is
        /// passed through to the storage read.
        /// </summary>
        public static string GetTemplateLocationFromOpenFile(ModelDoc2 swDoc,ref Dictionary<string,string> _xmlNotes, ILogger logger)
        {
            if (swDoc == null)
            {
                return "";
            }

            // find sheet notes setting from open file
            DrawingNotesXML.SheetNotes sheetNotes = ThirdPartyStorage.GetSheetNotes(swDoc, ref _xmlNotes, logger);
            string templateLocation = "";
            if (sheetNotes != null)
            {
                if (sheetNotes.NoteHeader != null)
                {
                    templateLocation = sheetNotes.NoteHeader.LastKnownTemplatePath;
                }

            }
            return templateLocation;
        }
        /// <summary>
        /// Starts the admin executable that sits in the same folder as this assembly and passes it
        /// a template path. When no path is given, the path stored in the registry is used.
        /// </summary>
        public static void OpenAdmin(string templateLocation = "")
        {
            // get version admin path
            var currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string directoryPath = System.IO.Path.GetDirectoryName(currentPath);
            string adminPath = System.IO.Path.Combine(directoryPath, "Versa Note Admin.exe");

            try
            {
                // GetRegValue already returns an empty string on failure, so a missing registry
                // value passes an empty quoted argument.
                if (templateLocation == "" || templateLocation == null)
                {
                    templateLocation = GetRegValue(VNT_PATH);
                }
            }
            catch { }

            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = adminPath;
                // The quotes keep a path with spaces together as a single command-line argument.
                p.StartInfo.Arguments = "\"" + templateLocation + "\""; 
                p.Start();
            }
            catch (Exception ex)
            {
                // Failure to start, for example when the executable is missing, is reported
                // through the standard error message rather than thrown.
                StandardMessages.ErrorMessage(ex);
            }
        }
        /// <summary>
        /// Opens the user guide page with the system's default handler. There is no catch, so a
        /// failure to launch reaches the caller.
        /// </summary>
        public static void OpenUserGuide()
        {
            System.Diagnostics.Process.Start("https://vendor.example/versa-note-user-guide/");
        }
        /// <summary>
        /// Tries two launch methods in turn and stops at the first that starts. Errors from both
        /// attempts are swallowed, so the method never throws.
        /// </summary>
        public static void OpenVersaMagic()
        {
            // this allows Versa Note to open Versa Magic
            // if Versa Magic is localized, the Application folder path is in the within the Environment path
            try
            {
                // if the PATH environment variable is set, this will work
                System.Diagnostics.Process.Start(@"VersaMagic.exe");
                return;
            }
            catch (Exception) { }


            // Fallback: runs a script stored next to this assembly when launching by bare file
            // name fails.
            try
            {
                string combinedPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                System.Diagnostics.Process.Start(System.IO.Path.Combine(combinedPath, "VersaMagic.vbs"));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Maps the selected text to a theme, saves it in user settings and returns it. Only the
        /// exact text of Theme_e.Dark gives Dark. Any other input, including null, gives Light.
        /// </summary>
        public static Notes.Enums.Theme_e StoreAppearance(string selectedAppearance)
        {
            Notes.Enums.Theme_e selectedTheme = Notes.Enums.Theme_e.Light;
            if (selectedAppearance == Notes.Enums.Theme_e.Dark.ToString())
            {
                selectedTheme = Notes.Enums.Theme_e.Dark;
            }
            // store selected items in user settings
            Settings.Default.SelectedTheme = selectedTheme.ToString();
            // Save persists the choice, so it is restored in the next session.
            Settings.Default.Save();

            return selectedTheme;
        }
        /// <summary>
        /// Refreshes the default view over the collection, so sorting, filtering and grouping are
        /// reapplied to the current items without changing the collection.
        /// </summary>
        public static void Refresh<T>(this ObservableCollection<T> value)
        {
            CollectionViewSource.GetDefaultView(value).Refresh();
            
        }
        /// <summary>
        /// Builds the assembly link menu. Each flag removes its entry, so setting both returns an
        /// empty collection.
        /// </summary>
        public static ObservableCollection<Notes.ContextMenuModel> ReturnAssyLinkOptions(bool omitBomLinks, bool omitChildLinks)
        {
            ObservableCollection<Notes.ContextMenuModel> contextMenuItemSource = new ObservableCollection<Notes.ContextMenuModel>();
            if (!omitBomLinks)
            {
                contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                    { DisplayText = BOM_LINK_ITEM, SWspecialText = "", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "Link BOM Item Value" });
            }
            if (!omitChildLinks)
            {
                contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                    { DisplayText = ASSY_COMP_PROP, SWspecialText = "", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "Assembly Component Property" });
            }

            return contextMenuItemSource;
        }
        /// <summary>
        /// Appends the eleven system property entries to the given collection, or to a new one when
        /// null is passed. The same collection is returned. Calling it twice on one collection adds
        /// the entries twice.
        /// </summary>
        public static ObservableCollection<Notes.ContextMenuModel> ReturnSystemProperties(ObservableCollection<Notes.ContextMenuModel> systemFieldList = null)
        {
            if (systemFieldList == null)
            {
                systemFieldList = new ObservableCollection<Notes.ContextMenuModel>();
            }
            
            // these are generic SW summary properties
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_AUTHOR, SWspecialText = $"{SW_SUMMARY_AUTHOR}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_COMMENT, SWspecialText = $"{SW_SUMMARY_COMMENT}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_CREATEDDATE, SWspecialText = $"{SW_SUMMARY_CREATEDDATE}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_KEYWORDS, SWspecialText = $"{SW_SUMMARY_KEYWORDS}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_SAVEDBY, SWspecialText = $"{SW_SUMMARY_SAVEDBY}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_SAVEDATE, SWspecialText = $"{SW_SUMMARY_SAVEDATE}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_SUBJECT, SWspecialText = $"{SW_SUMMARY_SUBJECT}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_SUMMARY_TITLE, SWspecialText = $"{SW_SUMMARY_TITLE}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_DWGPATH, SWspecialText = $"{SW_DWGPATH}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_DWGFILENAME, SWspecialText = $"{SW_DWGFILENAME}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });
            systemFieldList.Add(new Notes.ContextMenuModel() 
                    { DisplayText = SW_TOTALSHEETS, SWspecialText = $"{SW_TOTALSHEETS}", 
                        ItemType = Notes.Enums.ContextMenuType_e.System, ImagePath = SYSTEMICONPATH, IconToolTipText = "System Property" });

            return systemFieldList;

        }
        /// <summary>
        /// Builds the GTol symbol menu in a fixed order. Each entry carries its token as
        /// SWspecialText and its matching image.
        /// </summary>
        public static ObservableCollection<Notes.ContextMenuModel> ReturnGTolItems()
        {
            ObservableCollection<Notes.ContextMenuModel> contextMenuItemSource = new ObservableCollection<Notes.ContextMenuModel>();

            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Angularity", SWspecialText = GTOL_ANGULARITY, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_ANGULARITY_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Axis", SWspecialText = GTOL_AXIS, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_AXIS_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Concentricity", SWspecialText = GTOL_CONCENTRICITY, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_CONCENTRICITY_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Cylindricity", SWspecialText = GTOL_CYLINDRICITY, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_CYLINDRICITY_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Flatness", SWspecialText = GTOL_FLATNESS, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_FLATNESS_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Profile of a Line", SWspecialText = GTOL_LINEPROFILE, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_LINEPROFILE_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Profile of a Surface", SWspecialText = GTOL_SURFPROFILE, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_SURFPROFILE_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Longitudinal Section Profile", SWspecialText = GTOL_LONG, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_LONG_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Parallelism", SWspecialText = GTOL_PARALELLISM, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_PARALELLISM_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Perpendicularity", SWspecialText = GTOL_PERPENDICULARITY, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_PERPENDICULARITY_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Position", SWspecialText = GTOL_POSITION, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_POSITION_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Roundness", SWspecialText = GTOL_ROUNDNESS, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_ROUNDNESS_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Straightness", SWspecialText = GTOL_STRAIGHTNESS, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_STRAIGHTNESS_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Symmetry", SWspecialText = GTOL_SYMMETRY, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_SYMMETRY_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Runout", SWspecialText = GTOL_RUNOUT, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_RUNOUT_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Total Runout", SWspecialText = GTOL_TOTALRUNOUT, ItemType = Notes.Enums.ContextMenuType_e.GTol, ImagePath = GTOL_TOTALRUNOUT_IMAGE });


            return contextMenuItemSource;
        }
        /// <summary>
        /// Builds the four-entry symbol menu. Each entry carries its token as SWspecialText and its
        /// matching image.
        /// </summary>
        public static ObservableCollection<Notes.ContextMenuModel> ReturnSymbolItems()
        {
            ObservableCollection<Notes.ContextMenuModel> contextMenuItemSource = new ObservableCollection<Notes.ContextMenuModel>();

            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Centerline Symbol", SWspecialText = SYMBOL_CL, 
                            ItemType = Notes.Enums.ContextMenuType_e.Symbols, ImagePath = SYMBOL_CL_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Diameter Symbol", SWspecialText = SYMBO_DIA, 
                            ItemType = Notes.Enums.ContextMenuType_e.Symbols, ImagePath = SYMBO_DIA_IMAGE });

            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Inspection Box", SWspecialText = SYMBOL_INSP_BOX, 
                            ItemType = Notes.Enums.ContextMenuType_e.Symbols, ImagePath = SYMBOL_INSP_BOX_IMAGE });
            contextMenuItemSource.Add(new Notes.ContextMenuModel() 
                        { DisplayText = "Inspection Box w/ Text", SWspecialText = SYMBOL_INSP_BOX2, 
                            ItemType = Notes.Enums.ContextMenuType_e.Symbols, ImagePath = SYMBOL_INSP_BOX2_IMAGE });

            return contextMenuItemSource;
        }
        /// <summary>
        /// Replaces every "$PRPSHEET" with "$PRP" in segments 0 through 8 of every note on every
        /// sheet, so links point to the model's custom properties. Example: "$PRPSHEET" becomes
        /// "$PRP". The notes are changed in place.
        /// </summary>
        public static void UpdateCustomPropLinksToModel(ref DrawingNotesXML.SheetNotes[] allSheetNotes)
        {
            // need to replace $PRPSHEET with $PRP when migrating from older version where a prop with 
            // same name is on the sheet and the model. NoteModel.cs would confuse which $PRPSHEET had the value
            // for custom properties to the active model
            
            foreach (DrawingNotesXML.SheetNotes sheetNotes in allSheetNotes)
            {
                foreach (DrawingNotesXML.DwgNote dwgNote in sheetNotes.DwgNote)
                {
                    // Segment 0 is changed without a null check, so each note needs a first
                    // segment with a value. Later segments are skipped when their value is null.
                    dwgNote.TextSegment[0].SegmentValue= dwgNote.TextSegment[0].SegmentValue.Replace("$PRPSHEET", "$PRP");
                    if (dwgNote.TextSegment.Length>1)
                    {
                        if(dwgNote.TextSegment[1].SegmentValue != null)
                        {
                            dwgNote.TextSegment[1].SegmentValue=dwgNote.TextSegment[1].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 2)
                    {
                        if (dwgNote.TextSegment[2].SegmentValue != null)
                        {
                            dwgNote.TextSegment[2].SegmentValue = dwgNote.TextSegment[2].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 3)
                    {
                        if (dwgNote.TextSegment[3].SegmentValue != null)
                        {
                            dwgNote.TextSegment[3].SegmentValue = dwgNote.TextSegment[3].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 4)
                    {
                        if (dwgNote.TextSegment[4].SegmentValue != null)
                        {
                            dwgNote.TextSegment[4].SegmentValue = dwgNote.TextSegment[4].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 5)
                    {
                        if (dwgNote.TextSegment[5].SegmentValue != null)
                        {
                            dwgNote.TextSegment[5].SegmentValue = dwgNote.TextSegment[5].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 6)
                    {
                        if (dwgNote.TextSegment[6].SegmentValue != null)
                        {
                            dwgNote.TextSegment[6].SegmentValue = dwgNote.TextSegment[6].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 7)
                    {
                        if (dwgNote.TextSegment[7].SegmentValue != null)
                        {
                            dwgNote.TextSegment[7].SegmentValue = dwgNote.TextSegment[7].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                    if (dwgNote.TextSegment.Length > 8)
                    {
                        if (dwgNote.TextSegment[8].SegmentValue != null)
                        {
                            dwgNote.TextSegment[8].SegmentValue = dwgNote.TextSegment[8].SegmentValue.Replace("$PRPSHEET", "$PRP");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shows a message in one of three ways. With windowArea, it uses the notification
        /// manager's "WindowArea" area. Without windowArea, it uses a screen-level toast, or a
        /// modal message box when disableScreenArea is set. onClickAction runs when the toast is
        /// clicked, or on OK in the message box.
        /// </summary>
        public static void ShowToast(string title, string message, Notification.Wpf.NotificationType notificationType, bool windowArea = true, bool extraLong = false, Action onClickAction = null, bool disableScreenArea=false, int delaySeconds = 4)
        {
            // show balloon near version when popped out 
            TimeSpan stayTime = TimeSpan.FromSeconds(delaySeconds);
            // extraLong overrides delaySeconds with a fixed 8 seconds. Otherwise the toast stays
            // for delaySeconds, 4 by default.
            if (extraLong)
            {
                stayTime = TimeSpan.FromSeconds(8);
            }
            // Callers like CheckForUpdates use windowArea false so the message appears even when
            // no add-in window is open.
            if (!windowArea)
            {
                if (!disableScreenArea)
                {
                    _notificationManager.Show(new Notification.Wpf.NotificationContent
                    {
                        Title = title,
                        Message = message,
                        Type = notificationType
                    }, "", stayTime, onClickAction, null, true, true);
                }
                else
                {
                    // Maps Warning and Error to the matching icon. Every other notification type
                    // uses the information icon.
                    MessageBoxIcon messageBoxIcon = MessageBoxIcon.Information;
                    if (notificationType == NotificationType.Warning)
                    {
                        messageBoxIcon = MessageBoxIcon.Warning;
                    }
                    else if (notificationType == NotificationType.Error)
                    {
                        messageBoxIcon = MessageBoxIcon.Error;
                    }
                    System.Windows.Forms.MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
                    // With a click action, the box offers Cancel as well, so the user can decline.
                    // Without one, it shows OK only and nothing runs afterwards.
                    if (onClickAction != null)
                    {
                        messageBoxButtons = MessageBoxButtons.OKCancel;
                    }
                    DialogResult result = MessageBox.Show(message, title, messageBoxButtons, messageBoxIcon);

                    if (onClickAction!=null)
                    {
                        if (result == DialogResult.OK)
                        {
                            onClickAction.Invoke();
                        }
                    }
                }


            }
            else
            {
                // An empty area name, as in the screen-level branch above, is the manager's
                // default area. "WindowArea" names a separate area, which a window has to provide
                // for this branch to show.
                _notificationManager.Show(new Notification.Wpf.NotificationContent
                {
                    Title = title,
                    Message = message,
                    Type = notificationType
                }, "WindowArea", stayTime, onClickAction, null, true, true);
            }
        }
        /// <summary>
        /// Copies the material, coating and finish note values of one sheet into document custom
        /// properties. It runs only for drawings and only when the template is present and marked
        /// Migrated. Each label is handled on its own, so a failure on one still lets the others
        /// run.
        /// </summary>
        public static void StoreMaterialCoatingFinish(ModelDoc2 swDwg, DrawingNotesXML.Template template, DrawingNotesXML.SheetNotes sheetNotes,ILogger logger)
        {
            // gets the labels for material, commins and finish from the VN notes and strems them in custom document properties

            if (template == null)
            {
                return;
            }
            if (!template.Migrated)
            {
                return;
            }
            // ModelDoc2.GetType returns the document type code here. Part and assembly documents
            // return early.
            if (swDwg.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                return; // model does not have VN notes
            }

            // Labels matched at the start of a note's first segment, ignoring case. The text
            // without the colon becomes part of the property name.
            List<string> mcfLabels =new List<string> { "Material:", "Coating:", "Finish:" };
            int sheetNum = sheetNotes.NoteHeader.SheetIndex;
            foreach (string label in mcfLabels)
            {
                try
                {
                    // Checks if the note on the sheet starts with the specified text
                    DrawingNotesXML.DwgNote dwgNote = sheetNotes.DwgNote.FirstOrDefault(x=>x.TextSegment[0].SegmentValue.ToLower().StartsWith(label.ToLower()));
                    if (dwgNote != null)
                    {
                        // Example: "Material: Steel" on sheet 2 stores "Steel" in the property
                        // "VN_Material_Sheet2". The empty configuration name targets the
                        // document-level custom properties, and DeleteAndAdd replaces any earlier
                        // value.
                        string noteValue=BuildNoteTextFromSegments(dwgNote);
                        // Removes every occurrence of the label, ignoring case, not only the
                        // leading one, and then trims spaces.
                        noteValue = System.Text.RegularExpressions.Regex.Replace(noteValue, label, "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();
                        
                        // add the custom property
                        CustomPropertyManager swDocCustomProp = swDwg.Extension.CustomPropertyManager[""];
                        // add to the top model only - not named drawings
                        swDocCustomProp.Add3($"VN_{label.Replace(":", "").Trim()}_Sheet{sheetNum}", (int)swCustomInfoType_e.swCustomInfoText, noteValue, (int)swCustomPropertyAddOption_e.swCustomPropertyDeleteAndAdd);
                    }

                }
                catch (Exception ex)
                {
                    // The error is logged and the loop continues with the next label.
                    EventLogger.LogError(logger, ex, $"Failed to set VN_{label} property");
                }
            }
        }
        /// <summary>
        /// Returns true only when the per-user toast value exists and converts to true. A missing
        /// subkey or value gives false, and a value that cannot be converted also gives false.
        /// </summary>
        public static bool IsLocalToastDisabled()
        {
            bool disable = false;

            // get toast disable registry key
            Microsoft.Win32.RegistryKey localKeyFirst = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            
            // A missing subkey returns false before any value is read.
            Microsoft.Win32.RegistryKey appKey = localKeyFirst.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note", true);
            if (appKey == null)
            {
                return false;
            }
            // DisableToastLocal stores 1 or 0, so this reads back as an integer.
            object objVal = appKey.GetValue(TOAST_LOCAL);

            if (objVal != null)
            {
                try
                {
                    // Any nonzero integer converts to true. A string value converts only when it
                    // reads as a boolean, such as "True".
                    disable = Convert.ToBoolean(objVal);
                }
                catch (Exception) { }
            }
            return disable;
        }
        /// <summary>
        /// Stores the toast-disable flag as 1 or 0 under the per-user subkey and creates the subkey
        /// if needed. Unlike the other registry writers it has no catch, so registry errors reach
        /// the caller.
        /// </summary>
        public static void DisableToastLocal(bool value)
        {
            Microsoft.Win32.RegistryKey localKeyFirst = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            
            Microsoft.Win32.RegistryKey appKey = localKeyFirst.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note",true);
            if (appKey == null)
            {
                // does not exist create subkey
                appKey = localKeyFirst.CreateSubKey(@"SOFTWARE\DordaFen\Versa Note", true);
            }
            // An int value without a stated kind is written as a DWORD. IsLocalToastDisabled then
            // converts it back.
            appKey.SetValue(TOAST_LOCAL, Convert.ToInt32(value));
        }
        /// <summary>
        /// Returns the next number as [note number, sub number], both with trailing dots. Example:
        /// note "4." gives ["5.", null] for a new top note. With nextSubNum it gives ["4.", "3."]
        /// when SubNum is "2.", and ["4.", "1."] when SubNum is empty.
        /// </summary>
        public static string[] GetNextNoteNum(DrawingNotesXML.DwgNote note, bool nextSubNum)
        {
            string[] returnVal=new string[2];

            // Strips every dot and parses the rest as a 16-bit number. Text without digits, or a
            // value over 32767, throws.
            int unformattedNoteNum = Convert.ToInt16(note.NoteNum.Replace(".", ""));
            if (!nextSubNum)
            {
                unformattedNoteNum++; // increment note num
            }
            else
            {
                // increment subnum
                if (note.SubNum == "" || note.SubNum == null)
                {
                    // A note without a sub number starts its subnotes at "1.".
                    returnVal[1] = "1.";
                }
                else
                {
                    // Example: SubNum "2." parses to 2 and becomes "3.".
                    int unformattedSubNum = Convert.ToInt16(note.SubNum.Replace(".", ""));
                    unformattedSubNum++;
                    returnVal[1] = unformattedSubNum.ToString()+".";
                }
            }

            returnVal[0] = unformattedNoteNum.ToString() + ".";
            return returnVal;
        }
        
        /// <summary>
        /// Changes only ASCII a to z. Accented and other letters stay as they are, so "abc-é"
        /// becomes "ABC-é".
        /// </summary>
        public static string ReturnUpperCaseText(string text)
        {
            // upper case all lower case letters
            string returnVal= new string(text.Select(c => (c >= 'a' && c <= 'z') ? char.ToUpperInvariant(c) : c).ToArray());
            return returnVal;
        }
        /// <summary>
        /// Upper-cases only the text just typed, for use when a field's value changes. It handles
        /// growth only: if the new value is the same length or shorter, it is returned unchanged,
        /// and existing lowercase text outside the insertion is kept.
        /// </summary>
        public static string ReturnUpperCaseDeltaText(string oldValue, string newValue)
        {
            // Starting from empty, the whole new value counts as typed and is upper-cased.
            if (string.IsNullOrEmpty(oldValue))
            {
                // If the old value is empty, simply return the upper case version of the new value
                return ReturnUpperCaseText(newValue);
            }

            // Handles a single contiguous insertion or replacement. Prefix and suffix scans find
            // the new text, and only that text is upper-cased. Example: "AB" to "AxB" gives "AXB".
            if (newValue.Length > oldValue.Length)
            {
                // Find where the text has been added
                int indexOfInsertion = 0;
                // Counts matching characters from the front. Example: "ab" to "axyb" stops at
                // index 1, where 'b' meets 'x'.
                while (indexOfInsertion < oldValue.Length && oldValue[indexOfInsertion] == newValue[indexOfInsertion])
                {
                    indexOfInsertion++;
                }

                // Extract the part of newValue that has been inserted
                int suffixLength = 0;
                // Counts matching characters from the end, limited so it cannot overlap the shared
                // prefix. In the example, the final 'b' matches, giving a suffix length of 1.
                while (suffixLength < oldValue.Length - indexOfInsertion && oldValue[oldValue.Length - 1 - suffixLength] == newValue[newValue.Length - 1 - suffixLength])
                {
                    suffixLength++;
                }
                // New length minus prefix minus suffix. In the example, 4 - 1 - 1 = 2 selects
                // "xy", and the result is "aXYb".
                int insertedLength = newValue.Length - indexOfInsertion - suffixLength;
                string insertedText = newValue.Substring(indexOfInsertion, insertedLength);

                // Rebuild the text with the modified inserted part
                return newValue.Substring(0, indexOfInsertion) + ReturnUpperCaseText(insertedText) + newValue.Substring(indexOfInsertion + insertedLength);
            }

            // If no addition is detected (such as deletion), return the new value as is
            return newValue;
        }

    }
}

/*
 * Keeps per-user tour progress in the current user's registry and builds and launches the guided
 * tours of the admin window, plus two toast notifications. Each tour name becomes two registry
 * values, one ending in _Completed and one in _Dismissed, both stored under one Tour subkey. Reads
 * go through GetTourCompleted, and SetTourComplete, SetTourDismissed and ResetTour write or clear
 * those values. Each Start method builds a Tour from a private step list and starts it. The Excel
 * template classes at the end are plain data holders for note and category rows, with five text
 * segments alternating with four fields.
 */
using Notification.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using ThinkSharp.FeatureTouring.Models;

namespace ThinkSharp.FeatureTouring.Touring
{
    public static class TourStarter
    {
        /// <summary>
        /// Name of the subkey created under the product key when the Tour subkey is missing, so the
        /// created path matches the path that every method opens.
        /// </summary>
        public const string TOUR_KEY = "Tour";
        public const string ADMIN_TOUR_KEY1A = "AdminNotesTour1A";
        public const string ADMIN_TOUR_KEY1B = "AdminNotesTour1B";
        public const string ADMIN_TOUR_KEY1C = "AdminNotesTour1C";
        public const string ADMIN_TOUR2_KEY = "AdminCategoriesTour";
        public const string ADMIN_TOUR3_KEY = "AdminImportTour";
        public const string ADMIN_TOUR4_KEY = "AdminSettingsTour";
        /// <summary>
        /// Not a tour: this name uses the same _Completed scheme so the one-time "Tour Dismissed"
        /// toast can record that it has already been shown.
        /// </summary>
        public const string DISMISSED_MESSAGE = "DismissedMessage";
        /// <summary>
        /// One manager shared by both toasts; they are shown in the notification area named
        /// "WindowArea".
        /// </summary>
        private static readonly NotificationManager _notificationManager = new NotificationManager();

        /// <summary>
        /// Read only when GetIntroSteps builds its list; when true, one extra step about the sample
        /// notes is inserted as the third step.
        /// </summary>
        public static bool SampleTemplate { get; set; } = false;

        /// <summary>
        /// True only when all six admin tours count as done; DISMISSED_MESSAGE is not part of this
        /// check. With treatDismissedAsCompleted false, a tour that was only dismissed makes the
        /// result false.
        /// </summary>
        public static bool GetFullTourCompleted(bool treatDismissedAsCompleted = false)
        {
            // All six lookups run before the combined test, so each one opens the registry even
            // when an earlier tour is already incomplete.
            var tour1AComplete = GetTourCompleted(ADMIN_TOUR_KEY1A,treatDismissedAsCompleted);
            var tour1BComplete = GetTourCompleted(ADMIN_TOUR_KEY1B,treatDismissedAsCompleted);
            var tour1CComplete = GetTourCompleted(ADMIN_TOUR_KEY1C,treatDismissedAsCompleted);
            var tour2Complete = GetTourCompleted(ADMIN_TOUR2_KEY,treatDismissedAsCompleted);
            var tour3Complete = GetTourCompleted(ADMIN_TOUR3_KEY,treatDismissedAsCompleted);
            var tour4Complete = GetTourCompleted(ADMIN_TOUR4_KEY,treatDismissedAsCompleted);
            return tour1AComplete && tour1BComplete && tour1CComplete && tour2Complete && tour3Complete && tour4Complete;
        }

        /// <param name="treatDismissedAsCompleted">If true, a dismissed tour is considered completed</param>
        public static bool GetTourCompleted(string tourKeyName, bool treatDismissedAsCompleted = false)
        {
            // Stays false on every path that fails: a missing subkey, a missing value or a value
            // that cannot be converted.
            var tourCompleted = false;
            // Opens the current-user hive in its 64-bit view, the same view every other method
            // here uses, so reads and writes reach the same keys.
            var rKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);

            var tourKey = rKey.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note\Tour", true);
            if (tourKey == null)
                return false;


            // A _Completed value takes priority: when it exists, the _Dismissed value is never
            // read, even if _Completed holds 0.
            var result = tourKey.GetValue(tourKeyName + "_Completed");
            if (result != null)
            {
                try
                {
                    // The value is written as a DWord, so Convert.ToBoolean turns 1 into true and
                    // 0 into false; a value that cannot be converted throws and is swallowed,
                    // leaving false.
                    tourCompleted = Convert.ToBoolean(result);
                }
                catch (Exception ex)
                { }
            }
            else
            {
                // Example: for "AdminImportTour" with only AdminImportTour_Dismissed = 1, the
                // result is true when treatDismissedAsCompleted is true and false otherwise.
                var dismissed = tourKey.GetValue(tourKeyName + "_Dismissed");
                if (treatDismissedAsCompleted && dismissed != null) //count dismissed as completed
                {
                    try
                    {
                        tourCompleted = Convert.ToBoolean(dismissed);
                    }
                    catch (Exception ex)
                    { }
                }
            }

            return tourCompleted;
        }

        /// <summary>
        /// The drawing-notes editor's tour ends by handing over to this program, which is
        /// installed beside the editor: the editor window closes and this program starts on the
        /// editor's template, quoted as the add-in's OpenAdmin passes it.
        /// </summary>
        public static void CloseEditorAndOpenAdmin(System.Windows.Window editorWindow, string templatePath)
        {
            // The editor window closes before the new process starts.
            editorWindow.Close();
            // Starts the file at the executing assembly's location, with the template path wrapped
            // in double quotes so a path containing spaces arrives as a single argument.
            System.Diagnostics.Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location, "\"" + templatePath + "\"");
        }

        /// <summary>
        /// Marks a tour done and clears its dismissed flag, so a later GetTourCompleted sees only
        /// the completed state.
        /// </summary>
        public static void SetTourComplete(string tourKeyName)
        {
            var rKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var tourKey = rKey.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note\Tour", true);

            // Creates the product key and its Tour subkey on first use; CreateSubKey opens keys
            // that already exist, so this also works when only the parent exists.
            if (tourKey == null)
            {
                rKey = rKey.CreateSubKey(@"SOFTWARE\DordaFen\Versa Note", true);
                tourKey = rKey.CreateSubKey(TOUR_KEY, true);
            }


            // Stored as DWord 1, which GetTourCompleted converts to true.
            tourKey.SetValue(tourKeyName + "_Completed", 1, Microsoft.Win32.RegistryValueKind.DWord);

            try
            {
                // when the tour is set to completed, remove the dismissed key (if applicable)
                tourKey.DeleteValue(tourKeyName + "_Dismissed");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Dismisses all six admin tours without any toast, because each call passes true. A tour
        /// that is already completed keeps its state.
        /// </summary>
        public static void SetAllDismissed()
        {
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR_KEY1A, true);
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR_KEY1B, true);
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR_KEY1C, true);
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR2_KEY, true);
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR3_KEY, true);
            TourStarter.SetTourDismissed(TourStarter.ADMIN_TOUR4_KEY, true);
        }

        /// <summary>
        /// Records that the user dismissed a tour and, the first time any tour is dismissed, shows
        /// a toast explaining how to resume.
        /// </summary>
        public static void SetTourDismissed(string tourKeyName, bool hideDismissedNotification = false)
        {
            //check if already completed
            if (GetTourCompleted(tourKeyName))
            {
                return;
            }
                

            var rKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var tourKey = rKey.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note\Tour", true);

            if (tourKey == null)
            {
                rKey = rKey.CreateSubKey(@"SOFTWARE\DordaFen\Versa Note", true);
                tourKey = rKey.CreateSubKey(TOUR_KEY, true);
            }

            // Written even when _Dismissed already exists, which simply rewrites 1.
            tourKey.SetValue(tourKeyName + "_Dismissed", 1, Microsoft.Win32.RegistryValueKind.DWord);

            if (!hideDismissedNotification)
            {
                // The toast is shown at most once: after it is shown, DISMISSED_MESSAGE is marked
                // completed, and only ResetTour clears that mark again.
                if (!GetTourCompleted(DISMISSED_MESSAGE))
                {
                    _notificationManager.Show(new NotificationContent
                    {
                        Title = "Tour Dismissed",
                        Message = "To continue the tour where you left off, you can click the help button at any time.",
                        Type = NotificationType.Information
                    },
                       areaName: "WindowArea"
                    );
                    SetTourComplete(DISMISSED_MESSAGE);
                }   
            }
        }

        /// <summary>
        /// Clears both values for all six tours and for the toast marker, so every tour counts as
        /// not started and the dismissal toast can appear again.
        /// </summary>
        public static void ResetTour()
        {
            DeleteTourKeys(TourStarter.ADMIN_TOUR_KEY1A);
            DeleteTourKeys(TourStarter.ADMIN_TOUR_KEY1B);
            DeleteTourKeys(TourStarter.ADMIN_TOUR_KEY1C);
            DeleteTourKeys(TourStarter.ADMIN_TOUR2_KEY);
            DeleteTourKeys(TourStarter.ADMIN_TOUR3_KEY);
            DeleteTourKeys(TourStarter.ADMIN_TOUR4_KEY);
            DeleteTourKeys(TourStarter.DISMISSED_MESSAGE);
        }

        /// <summary>
        /// Removes the _Completed and _Dismissed values for one name; if the Tour subkey does not
        /// exist, there is nothing to clear.
        /// </summary>
        private static void DeleteTourKeys(string tourKeyName)
        {
            var rKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var tourKey = rKey.OpenSubKey(@"SOFTWARE\DordaFen\Versa Note\Tour", true);

            if (tourKey == null)
                return;

            // Each delete has its own try, so a missing _Completed value does not stop the
            // _Dismissed value from being deleted.
            try
            {
                tourKey.DeleteValue(tourKeyName + "_Completed");
            }
            catch (Exception ex) { }

            try
            {
                tourKey.DeleteValue(tourKeyName + "_Dismissed");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Shows a clickable toast for ten seconds; clicking it opens the setup-assistance web page
        /// through Process.Start.
        /// </summary>
        public static void ShowSetupAssistToast()
        {
            var url = "https://dordafen.ca/setup-assistance";
            var launchSetupAssist = new Action(()=> {
                System.Diagnostics.Process.Start(url);
            });

            _notificationManager.Show(new NotificationContent
            {
                Title = "Need Help?",
                Message = "Need help? Click here to request a customized note template",
                Type = NotificationType.Information
            },
               areaName: "WindowArea",
               expirationTime: TimeSpan.FromSeconds(10),
               onClick: launchSetupAssist
            );
        }

        /// <summary>
        /// First part of the notes introduction ("Section 1 of 3"); the next button is shown and
        /// kept enabled on every step.
        /// </summary>
        public static void StartAdminTour(object obj)
        {
            // This tour and the two other note sections all use the name "Introduction".
            var tour = new Tour
            {
                Name = "Introduction",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetIntroSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Builds five steps, or six when SampleTemplate is true. Every title carries the section
        /// prefix.
        /// </summary>
        private static List<Step> GetIntroSteps()
        {
            var msgArea = "Notes Section 1 of 3: ";
            var steps = new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_Intro.NotesList, msgArea + "Welcome", @"Welcome to the Versa Note Admin application, where you can define shared notes and control settings for all users.")
                ,new Step(NoteBuilder.Tour.ElementID_Intro.NotesTab, msgArea + "Notes Tab", @"Shared template notes are defined in the Notes tab.

Template notes are highly configurable and can be set up with drop down & user entry fields.")
          
            };

            // The optional step goes after the Notes Tab step and before the Add Note step, so its
            // position depends on the order of the Add calls below.
            if (SampleTemplate)
            {
                steps.Add(new Step(NoteBuilder.Tour.ElementID_Intro.NotesList, msgArea + "Sample Notes", @"The sample template includes a variety of notes to get you started"));
            }

            steps.Add( new Step(NoteBuilder.Tour.ElementID_Intro.AddNoteButton, msgArea + "Add Note", @"Click + to add a new template note. You can also add a general profile tolerance note by clicking the down arrow."));

            steps.Add( new Step(NoteBuilder.Tour.ElementID_Intro.NoteSegment1, msgArea + "Configure Note", @"Notes are comprised of alternating static text segments and drop down/user entry fields

Static text can be added here. To add multi-line text, click 'Shift-Enter'."));

            steps.Add( new Step(NoteBuilder.Tour.ElementID_Intro.NoteField1, msgArea + "Configure Note", @"Note field items are listed here. To add or modify field items, click the hamburger button.

Fields can also be set to allow user entry and/or field value selection can be set as optional."));
            
            return steps;
        }

        /// <summary>
        /// Second notes section, covering the field editor.
        /// </summary>
        public static void StartFieldTour(object obj)
        {
            var tour = new Tour
            {
                Name = "Introduction",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetFieldSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Three steps: the first two both point at the field editor text box, and the third points
        /// at the default toggle.
        /// </summary>
        private static List<Step> GetFieldSteps()
        {
            var msgArea = "Notes Section 2 of 3: ";
            return new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_FieldEditor.FieldEditorTextBox, msgArea + "Field Editor", @"Add field list items here, then press 'Enter' to add the item.")

               ,new Step(NoteBuilder.Tour.ElementID_FieldEditor.FieldEditorTextBox, msgArea + "Special Values", @"To add special values such as linked custom properties, linked BOM table items, or GTol symbols, right click in the textbox.")

               ,new Step(NoteBuilder.Tour.ElementID_FieldEditor.FieldDefaultButton, msgArea + "Default Toggle", @"Field items set as default will be pre-selected when the Versa Note Editor is opened in SolidWorks.")
            };
        }

        /// <summary>
        /// Third notes section; its opening step points back at the notes list that was used in
        /// section 1.
        /// </summary>
        public static void ContinueIntroTour(object obj)
        {
            var tour = new Tour
            {
                Name = "Introduction",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetContinuedIntroSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Eleven steps. The first step uses ElementID_Intro and the rest use ElementID_IntroCont.
        /// The text about four fields and five segments matches the Segment1–Segment5 and
        /// Field1–Field4 layout of SampleTemplate below.
        /// </summary>
        private static List<Step> GetContinuedIntroSteps()
        {
            var msgArea = "Notes Section 3 of 3: ";
            return new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_Intro.NotesList, msgArea + "Continue", @"Let's continue by highlighting more of the admin tool functionality")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.NoteSegment2, msgArea + "Configure Note", @"More static text can be added here")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.ShowField2, msgArea + "Configure Note", @"To add another note field, click + to add up to 4 fields and 5 static text segments per note.")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.DefaultButton, msgArea + "Default Toggle", @"Just like default field items, default notes will be pre-selected when the Versa Note Editor is opened in SolidWorks.")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.CategoryList, msgArea + "Note Categories", @"Notes can be assigned to one or more categories here.")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.CategoryFilter, msgArea + "Category Filter", @"To filter notes assigned to a specific category, select the category here.")

                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.CategoriesTab, msgArea + "Categories Tab", @"Categories are groups of notes that are typically assigned to a type of drawing or component, and they can be defined here.")
                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.ImportTab, msgArea + "Import Tab", @"Import notes from Excel or another Versa Note template file.")
                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.RecycleBinTab, msgArea + "Recycle Bin Tab", @"Deleted notes are sent to the recycle bin, and can later be restored if necessary.")
                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.QrCodeTab, msgArea + "QR Codes Tab", @"QR Codes can be set up and will automatically be added to drawings.")
                ,new Step(NoteBuilder.Tour.ElementID_IntroCont.SettingsTab, msgArea + "Settings Tab", @"Control the Versa Note settings for all users, set up SolidWorks drawing templates and more.")


            };
        }

        /// <summary>
        /// Started under the name "CategoriesTour"; its step titles carry no section prefix.
        /// </summary>
        public static void StartCategoriesTour(object obj)
        {
            var tour = new Tour
            {
                Name = "CategoriesTour",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetCategoriesSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Eight steps moving from the category list through default categories to linked property
        /// values.
        /// </summary>
        private static List<Step> GetCategoriesSteps()
        {
            return new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_Categories.CategoriesList, "Categories", @"Categories are groups of notes that are typically assigned to drawings or models for a given component type or manufacturing process.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.CategoryTextBox, "Add Category", @"New categories can be defined here, then press 'Enter' to add the category.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.DefaultCategory, "Default Category", @"Categories can be assigned by default, which will automatically pre-select that category when the Versa Note Editor is opened in a SolidWorks drawing or model.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.LinkedCategory, "Linked Categories", @"Categories can also be linked to drawing or model custom properties which will auto-selected the caetgory based on the custom property value

Linked categories can be used in combination with default categories as well. If a matching linked custom property value is found, that category will be assigned; if not, the default category will be assigned.")

                ,new Step(NoteBuilder.Tour.ElementID_Categories.PropertyButton, "Custom Properties", @"Click the hamburger icon to define model and drawing custom properties.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.PropertyList, "Linked Property", @"Select the linked custom property from the list.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.LinkValue, "Link Value", @"Enter the linked custom property value associated with each category.")
                ,new Step(NoteBuilder.Tour.ElementID_Categories.ShowNextValue, "Link Value", @"Optionally, click + to add a 2nd linked property value.")

            };
        }

        /// <summary>
        /// Started under the name "ImportTour".
        /// </summary>
        public static void StartImportTour(object obj)
        {
            var tour = new Tour
            {
                Name = "ImportTour",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetImportSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Four steps, following the import order: generate the Excel template, browse to the file,
        /// then import.
        /// </summary>
        private static List<Step> GetImportSteps()
        {
            return new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_Import.ImportList, "Import", @"Import existing notes using Excel or from another Versa Note template file.")
                ,new Step(NoteBuilder.Tour.ElementID_Import.ExcelButton, "Export Excel Template", @"Generate an Excel template to import your existing drawing notes.")
                ,new Step(NoteBuilder.Tour.ElementID_Import.ImportBrowse, "Select Import File", @"When you have finished populating the Excel template, save and close the file then click here to browse to the file and load the notes for import.

You can also import notes from another Versa Note template file if required.")
                ,new Step(NoteBuilder.Tour.ElementID_Import.ImportButton, "Import Notes", @"Click here to import selected notes")
            };
        }

        /// <summary>
        /// Started under the name "SettingsTour".
        /// </summary>
        public static void StartSettingsTour(object obj)
        {
            var tour = new Tour
            {
                Name = "SettingsTour",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetSettingsSteps().ToArray(),
            };
            tour.Start();
        }

        /// <summary>
        /// Seven steps: an overview, the template file, then the settings tabs, the button that
        /// reads the active template, and the license tab.
        /// </summary>
        private static List<Step> GetSettingsSteps()
        {
            return new List<Step>()
            {
                new Step(NoteBuilder.Tour.ElementID_Settings.SettingsOverview, "Versa Note Settings", @"These settings control the behaviour of Versa Note for all users, including note sequence, link options, note spacing and placement on drawings and much more.

For additional information about the options, hover over the information icons beside each setting.")

                ,new Step(NoteBuilder.Tour.ElementID_Settings.TemplatePath, "Template File", @"Notes and settings are stored in a Versa Note template file.

It is highly recommended that a single template file be used to store all drawing and model notes, and this same template file be shared by all users in a shared location that is accessible by all users.

Since each template, note and category is assigned unique ID #, switching between templates can cause issues and this practice is discouraged.")

                ,new Step(NoteBuilder.Tour.ElementID_Settings.BasicTab, "Basic Settings", @"Here in the basic tab, you'll find settings to control text case, reverse note order, allow multi-column notes, enable flag notes or linked annotations and more.")
                ,new Step(NoteBuilder.Tour.ElementID_Settings.AdvancedTab, "Advanced Settings", @"Control of settings such as note update behavior, note sequence options and more can be found in the Advanced section.")

                ,new Step(NoteBuilder.Tour.ElementID_Settings.TemplateTab, "Drawing Templates", @"Specify the note table insertion location for each SolidWorks sheet format as well as note spacing, note table width and more.")
                ,new Step(NoteBuilder.Tour.ElementID_Settings.SwxButton, "Active Template", @"Get the sheet format path from the active drawing in an open session of SolidWorks")

                ,new Step(NoteBuilder.Tour.ElementID_Settings.LicenseTab, "License/Update Settings", @"Miscellaneous settings such as diagnostics, license key activation, version updates and more can be found here.")
            };
        }
    }
}

namespace ExceLTemplate
{
    /// <summary>
    /// A template will be used in Excel to assist user with import process
    /// </summary>
    public class SampleTemplate
    {
        /// <summary>
        /// One note row for the Excel import template; all values are strings, and segments and
        /// fields alternate, ending with Segment5.
        /// </summary>
        public string AssignedID { get; set; }
        public string NoteNum { get; set; }
        public string Categories { get; set; }
        public string Segment1 { get; set; }
        public string Field1 { get; set; }
        public string Segment2 { get; set; }
        public string Field2 { get; set; }
        public string Segment3 { get; set; }
        public string Field3 { get; set; }
        public string Segment4 { get; set; }
        public string Field4 { get; set; }
        public string Segment5 { get; set; }

        /// <summary>
        /// The only property that is not a string; as a value type, it holds DateTime.MinValue
        /// until it is set.
        /// </summary>
        public DateTime TestDate { get; set; }
    }

    public class CategoryTemplate
    {
        public string CategoryName { get; set; }
        public string CategoryID { get; set; }
    }

    public class CategoryTemplateList
    {
        /// <summary>
        /// Not initialized, so it stays null until a list is assigned.
        /// </summary>
        public List<CategoryTemplate> categoryData { get; set; }   
    }

    public class SampleTemplateList
    {
        /// <summary>
        /// The template ID can be given only here, defaulting to an empty string, because the
        /// property's setter is private.
        /// </summary>
        public SampleTemplateList(string templateID = "")
        {
            TemplateID = templateID;
        }

       public string TemplateID { get; private set; }

        /// <summary>
        /// List comprising note info to use when generating sample notes
        /// </summary>
        public List<SampleTemplate> sampleData { get; set; }
    }
}

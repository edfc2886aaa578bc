/*
 * Tracks progress through two feature tours in the current user's registry and starts either tour
 * through the feature-touring library. One Tour subkey holds a "<tour>_Completed" and a
 * "<tour>_Dismissed" value for each tour. Reads go through GetTourCompleted, where a Completed
 * value takes precedence and a Dismissed value counts only when the caller asks for it. Writes
 * create the key path when it is missing. The static TourInProgress flag is raised when a tour
 * starts and cleared when one is completed or newly dismissed, and the main window checks it
 * before starting the second tour.
 */
using System.Collections.Generic;
using Notification.Wpf;
using ThinkSharp.FeatureTouring;
using StandAlone.Models;
using System;
using System.Windows;
using DrawingNotes;

namespace StandAlone.Tour
{
    public static class TourStarter
    {
        /// <summary>
        /// Name of the last subkey in the registry path, used when that path has to be created.
        /// </summary>
        public const string TOUR_KEY = "Tour";
        /// <summary>
        /// Tour names prefix the registry value names, for example DesktopIntro1_Completed.
        /// </summary>
        public const string DESKTOP_TOUR1 = "DesktopIntro1";
        public const string DESKTOP_TOUR2 = "DesktopIntro2";

        /// <summary>
        /// Set to true by the two start methods and to false by SetTourComplete and
        /// SetTourDismissed.
        /// </summary>
        public static bool TourInProgress { get; private set; }

        /// <summary>
        /// True only when both tours count as completed, with the flag passed on to each check.
        /// </summary>
        public static bool GetFullTourCompleted(bool treatDismissedAsCompleted = false)
        {
            bool i1 = GetTourCompleted(DESKTOP_TOUR1, treatDismissedAsCompleted);
            bool i2 = GetTourCompleted(DESKTOP_TOUR2, treatDismissedAsCompleted);

            if (i1 && i2)
                return true;
            else
                return false;
        }

        public static bool GetTourCompleted(string tourKeyName, bool treatDismissedAsCompleted = false)
        {
            bool i2 = false;

            // The 64-bit registry view is requested, so a 32-bit process reads the same location
            // as a 64-bit one.
            var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var subKey = baseKey.OpenSubKey("SOFTWARE\\DordaFen\\Versa Note\\Tour", true);

            // A missing key means nothing has been recorded, so every tour reads as not completed.
            if (subKey == null)
                return false;
            
            // Example: a stored DWORD 1 converts to true and 0 to false; a value that cannot be
            // converted leaves the result false.
            object v = subKey.GetValue(String.Format("{0}_Completed", tourKeyName));
            if(v != null)
            {
                try
                {
                    i2 = Convert.ToBoolean(v);
                }
                catch (Exception){}
            }
            else
            {
                // Dismissed is read only when no Completed value exists, and it counts only if the
                // caller asked for that; otherwise the result stays false.
                object v2 = subKey.GetValue(String.Format("{0}_Dismissed", tourKeyName));
                if (treatDismissedAsCompleted && v2 != null)
                {
                    try
                    {
                        i2 = Convert.ToBoolean(v2);
                    }
                    catch (Exception) { }
                }
            }
            return i2;
        }

        public static  void SetTourComplete(string tourKeyName)
        {
            // Completing a tour also clears the in-progress state.
            TourInProgress = false;

            var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var subKey = baseKey.OpenSubKey("SOFTWARE\\DordaFen\\Versa Note\\Tour", true);

            // Creates the key path one level at a time when it does not exist yet.
            if (subKey == null)
            {
                var key2 = baseKey.CreateSubKey("SOFTWARE\\DordaFen\\Versa Note", true);
                subKey = key2.CreateSubKey(TOUR_KEY, true);
            }

            subKey.SetValue(tourKeyName + "_Completed", 1);
            // Deleting a Dismissed value that is absent throws, and that exception is ignored.
            try
            {
                subKey.DeleteValue(tourKeyName + "_Dismissed");
            }
            catch (Exception){}
        }

        public static void SetAllDismissed()
        {
            // Marks both tours dismissed without showing the toast.
            SetTourDismissed(DESKTOP_TOUR1, true);
            SetTourDismissed(DESKTOP_TOUR2, true);
        }

        public static void SetTourDismissed(string tourKeyName, bool hideDismissedNotification = false)
        {
            // A completed tour is never marked dismissed, and its in-progress flag is left
            // untouched; a dismissed tour reads as unfinished here, so dismissing it again just
            // rewrites the value.
            if (GetTourCompleted(tourKeyName) == true)
                return;

            TourInProgress = false;

            var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var subKey = baseKey.OpenSubKey("SOFTWARE\\DordaFen\\Versa Note\\Tour", true);

            if (subKey == null)
            {
                var key2 = baseKey.CreateSubKey("SOFTWARE\\DordaFen\\Versa Note", true);
                subKey = key2.CreateSubKey(TOUR_KEY, true);
            }

            subKey.SetValue(tourKeyName + "_Dismissed", 1);

            // The toast tells the user the tour can be resumed from the help button;
            // SetAllDismissed suppresses it.
            if(hideDismissedNotification == false)
                HelperMethods.ShowToast("Tour Dismissed", "To continue the tour where you left off, you can click the help button at any time.", NotificationType.Information);
        }

        public static void ResetTour()
        {            
            // Removes both values for both tours but keeps the key, so each tour reads as not
            // completed again.
            DeleteTourKeys(TourStarter.DESKTOP_TOUR1);
            DeleteTourKeys(TourStarter.DESKTOP_TOUR2);
        }

        private static void DeleteTourKeys(string tourKeyName)
        {
            var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            var subKey = baseKey.OpenSubKey("SOFTWARE\\DordaFen\\Versa Note\\Tour", true);

            // There is nothing to delete when the key has never been created.
            if (subKey == null)
                return;

            // Each delete has its own guard, so a missing Completed value does not stop the
            // Dismissed value from being removed.
            try
            {
                subKey.DeleteValue(tourKeyName + "_Completed");
            }
            catch (Exception) { }
            try
            {
                subKey.DeleteValue(tourKeyName + "_Dismissed");
            }
            catch (Exception) { }
        }

        public static void StartIntroduction()
        {
            // Marking the tour as running before it starts stops the notes list from launching the
            // second tour in the meantime.
            TourInProgress = true;
            // The Next button is shown and enabled on every step, so the user can move on without
            // performing the highlighted action.
            ThinkSharp.FeatureTouring.Models.Tour t = new ThinkSharp.FeatureTouring.Models.Tour
            {
                Name = "Introduction",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetIntroSteps().ToArray()
            };
            t.Start();
        }

        private static List<ThinkSharp.FeatureTouring.Models.Step> GetIntroSteps()
        {
            // Steps run in list order; the main window's step-left handler for the last field of
            // ElementID_Intro records completion when the user leaves the final step.
            return new List<ThinkSharp.FeatureTouring.Models.Step>
            {
                new ThinkSharp.FeatureTouring.Models.Step(ElementID_Intro.OpenButton, "To Get Started...", "Click the browse button to select a SolidWorks file to add/modify notes."),
                new ThinkSharp.FeatureTouring.Models.Step(ElementID_Intro.RecentList, "Recent Files", "Recently opened documents can be accessed via the drop-down arrow to the right of the open buttom")
            };
        }

        public static void StartTour2()
        {
            // Uses the same setup as the introduction tour, with steps for the sheet list, the
            // category list and the add-notes button.
            TourInProgress = true;
            ThinkSharp.FeatureTouring.Models.Tour t = new ThinkSharp.FeatureTouring.Models.Tour
            {
                Name = "Tour2",
                ShowNextButtonDefault = true,
                EnableNextButtonAlways = true,
                Steps = GetTour2Steps().ToArray()
            };
            t.Start();
        }

        private static List<ThinkSharp.FeatureTouring.Models.Step> GetTour2Steps()
        {
            // Leaving the final AddNotesButton step is what marks this tour completed.
            return new List<ThinkSharp.FeatureTouring.Models.Step>
            {
                new ThinkSharp.FeatureTouring.Models.Step(ElementID_Intro2.SheetList, "Select Sheet", "Select a sheet to add/modify notes, or choose *UNSPECIFIED* to let the SolidWorks user choose the destination"),
                new ThinkSharp.FeatureTouring.Models.Step(ElementID_Intro2.CategoryList, "Select Category", "To add pre-defined groups of standard notes, select from the list of categories here"),
                new ThinkSharp.FeatureTouring.Models.Step(ElementID_Intro2.AddNotesButton, "Add Notes", "Click the check mark to save your changes. Note updates will be reflected when the drawing opened in SolidWorks.")
            }; 
        }

    }
}

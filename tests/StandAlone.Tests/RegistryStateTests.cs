using Microsoft.Win32;
using StandAlone;
using StandAlone.Tour;
using System;
using System.Linq;
using Xunit;

namespace StandAlone.Tests
{
    /// <summary>
    /// Per-user state the program keeps in the registry: the template path and tour progress.
    /// </summary>
    [Collection("Registry")]
    public class RegistryStateTests
    {
        private const string AppKey = @"SOFTWARE\DordaFen\Versa Note";

        private static void DeleteValues(string subKey, params string[] names)
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(subKey, true))
                foreach (string name in names)
                    key?.DeleteValue(name, false);
        }

        [Fact]
        public void TemplatePathIsSharedWithTheAddInUnderOneRoot()
        {
            // A value name of its own, so the user's template path and other test runs are untouched.
            string name = "StandAloneTest_" + Guid.NewGuid().ToString("N");
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + ".vnt");
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(AppKey).Dispose();
            try
            {
                // The start falls back to the sample template for a missing or unreadable value.
                Assert.Null(AppSettings.GetRegValue(name));

                // The add-in's template choice is what the next start of this program reads, and back.
                DrawingNotes.HelperMethods.SetRegValue(name, path);
                Assert.Equal(path, AppSettings.GetRegValue(name));
                AppSettings.SetRegValue(name, path + "2");
                Assert.Equal(path + "2", DrawingNotes.HelperMethods.GetRegValue(name));

                AppSettings.SetRegValue(name, "1", RegistryValueKind.DWord);
                Assert.Equal("", AppSettings.GetRegValue(name));
            }
            finally { DeleteValues(AppKey, name); }
        }

        [Fact]
        public void DismissedTourCountsAsDoneOnlyWhenAskedAndCompletionReplacesIt()
        {
            string tour = "StandAloneTestTour_" + Guid.NewGuid().ToString("N");
            try
            {
                TourStarter.SetTourDismissed(tour, true);
                Assert.False(TourStarter.GetTourCompleted(tour, false));
                Assert.True(TourStarter.GetTourCompleted(tour, true));

                TourStarter.SetTourComplete(tour);
                Assert.True(TourStarter.GetTourCompleted(tour, false));
                // Completion drops the dismissal, and a completed tour is not marked dismissed again.
                TourStarter.SetTourDismissed(tour, true);
                using (RegistryKey tourKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(AppKey + @"\" + TourStarter.TOUR_KEY))
                    Assert.Null(tourKey.GetValue(tour + "_Dismissed"));
            }
            finally { DeleteValues(AppKey + @"\" + TourStarter.TOUR_KEY, tour + "_Completed", tour + "_Dismissed"); }
        }

        [Fact]
        public void FullTourNeedsBothPartsAndResetStartsOver()
        {
            // The tour values of whoever runs the tests are put back afterwards.
            string tourKey = AppKey + @"\" + TourStarter.TOUR_KEY;
            string[] names = new[] { TourStarter.DESKTOP_TOUR1, TourStarter.DESKTOP_TOUR2 }
                .SelectMany(tour => new[] { tour + "_Completed", tour + "_Dismissed" }).ToArray();
            object[] saved;
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(tourKey))
                saved = names.Select(name => key?.GetValue(name)).ToArray();
            TourStarter.ResetTour();
            try
            {
                TourStarter.SetTourComplete(TourStarter.DESKTOP_TOUR1);
                Assert.False(TourStarter.GetFullTourCompleted(true));

                // Turning the tour off in settings dismisses both parts, which then count as done
                // only where dismissed counts.
                TourStarter.SetAllDismissed();
                Assert.True(TourStarter.GetFullTourCompleted(true));
                Assert.False(TourStarter.GetFullTourCompleted(false));

                TourStarter.ResetTour();
                Assert.False(TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR1, true));
                Assert.False(TourStarter.GetTourCompleted(TourStarter.DESKTOP_TOUR2, true));
            }
            finally
            {
                TourStarter.ResetTour();
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(tourKey))
                    for (int i = 0; i < names.Length; i++)
                        if (saved[i] != null)
                            key.SetValue(names[i], saved[i]);
            }
        }
    }
}

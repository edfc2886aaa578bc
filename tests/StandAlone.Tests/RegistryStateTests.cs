using Microsoft.Win32;
using StandAlone;
using StandAlone.Tour;
using System;
using Xunit;

namespace StandAlone.Tests
{
    /// <summary>
    /// Per-user state the program keeps in the registry: the template path and tour progress.
    /// </summary>
    [Collection("Registry")]
    public class RegistryStateTests
    {
        private static RegistryKey AppKey() =>
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\DordaFen\Versa Note");

        [Fact]
        public void TemplatePathChosenInSettingsIsReadBackAtStart()
        {
            // The template browse stores the path and the next start reads it from the same root.
            string stored = AppSettings.GetRegValue("Template Path");
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".vnt");
            AppSettings.SetRegValue("Template Path", path);

            Assert.Equal(path, AppSettings.GetRegValue("Template Path"));
            AppSettings.SetRegValue("Template Path", stored ?? "");
        }

        [Fact]
        public void MissingValueReadsAsNullAndNonStringValueAsEmpty()
        {
            string name = "StandAloneTest_" + Guid.NewGuid().ToString("N");
            AppKey();

            // The start falls back to the sample template for either result.
            Assert.Null(AppSettings.GetRegValue(name));
            AppKey().SetValue(name, 1, RegistryValueKind.DWord);
            Assert.Equal("", AppSettings.GetRegValue(name));
            AppKey().DeleteValue(name, false);
        }

        [Fact]
        public void DismissedTourCountsAsDoneOnlyWhenAskedAndCompletionReplacesIt()
        {
            string tour = "StandAloneTestTour_" + Guid.NewGuid().ToString("N");

            Assert.False(TourStarter.GetTourCompleted(tour, true));
            TourStarter.SetTourDismissed(tour, true);
            Assert.False(TourStarter.GetTourCompleted(tour, false));
            Assert.True(TourStarter.GetTourCompleted(tour, true));

            TourStarter.SetTourComplete(tour);
            Assert.True(TourStarter.GetTourCompleted(tour, false));
            Assert.Null(AppKey().OpenSubKey(TourStarter.TOUR_KEY).GetValue(tour + "_Dismissed"));
            // A completed tour is not marked dismissed again.
            TourStarter.SetTourDismissed(tour, true);
            Assert.Null(AppKey().OpenSubKey(TourStarter.TOUR_KEY).GetValue(tour + "_Dismissed"));
            Assert.False(TourStarter.TourInProgress);
        }

        [Fact]
        public void FullTourNeedsBothPartsAndResetStartsOver()
        {
            TourStarter.ResetTour();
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
    }
}

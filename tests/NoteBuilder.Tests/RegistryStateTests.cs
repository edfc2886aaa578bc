using DrawingNotes.Notes;
using Microsoft.Win32;
using System;
using ThinkSharp.FeatureTouring.Touring;
using Xunit;

namespace NoteBuilder.Tests
{
    /// <summary>
    /// Per-user state kept in the registry: recent symbols and tour progress.
    /// </summary>
    [Collection("Registry")]
    public class RegistryStateTests
    {
        private const string TourKey = @"SOFTWARE\DordaFen\Versa Note\Tour";

        [Fact]
        public void RecentSymbolsKeepTheFiveNewestNonKeyboardCharacters()
        {
            // Left open: Mono's file-backed registry then keeps this process's view of the key, so
            // another test process writing the same file cannot bring back an older list.
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\DordaFen\Versa Note");
            key.DeleteValue(SymbolMethods.RECENT_SYMBOLS, false);

            // Keyboard characters and library symbols are not recent symbols.
            SymbolMethods.CheckAndStoreSymbols(new[] { "°" }, "45° ±0.1 Ø10");
            Assert.Equal(new[] { "Ø", "±" }, SymbolMethods.GetRecentSymbols());

            SymbolMethods.CheckAndStoreSymbols(new string[0], "µ ≤ ≥ ⌀ ±");
            // Newest first; the oldest drop out, so "±" comes back in front once "Ø" and it fell off.
            Assert.Equal(new[] { "±", "⌀", "≥", "≤", "µ" }, SymbolMethods.GetRecentSymbols());
        }

        [Fact]
        public void DismissedTourCountsAsDoneOnlyWhenAskedAndCompletionReplacesIt()
        {
            string tour = "NoteBuilderTestTour_" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.False(TourStarter.GetTourCompleted(tour, true));
                TourStarter.SetTourDismissed(tour, true);
                Assert.False(TourStarter.GetTourCompleted(tour, false));
                Assert.True(TourStarter.GetTourCompleted(tour, true));

                TourStarter.SetTourComplete(tour);
                Assert.True(TourStarter.GetTourCompleted(tour, false));
                // A completed tour is not marked dismissed again.
                TourStarter.SetTourDismissed(tour, true);
                using (RegistryKey tourKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(TourKey))
                    Assert.Null(tourKey.GetValue(tour + "_Dismissed"));
            }
            finally
            {
                using (RegistryKey tourKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(TourKey, true))
                {
                    tourKey?.DeleteValue(tour + "_Completed", false);
                    tourKey?.DeleteValue(tour + "_Dismissed", false);
                }
            }
        }
    }
}

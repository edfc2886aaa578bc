using StandAlone.Models;
using System.Collections.Generic;
using Xunit;

namespace StandAlone.Tests
{
    /// <summary>
    /// The recent-documents list: its stored form and the entries the window's list shows.
    /// </summary>
    public class RecentDocumentsTests
    {
        [Fact]
        public void DefaultSettingsGiveAnEmptyListAndTheLightTheme()
        {
            var settings = new StandAlone.Properties.Settings();

            // The start splits the stored list on ';' and joins "<theme>.Steel".
            Assert.Equal("", settings.RecentDocuments);
            Assert.Equal("Light", settings.SelectedTheme);
        }

        [Fact]
        public void PreviewChangeIsAnnouncedToTheListButPathChangeIsNot()
        {
            var item = new RecentItem { FilePath = "C:\\parts\\bracket.slddrw" };
            var changed = new List<string>();
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            item.PreviewImage = null;
            item.FilePath = "";

            Assert.Equal(new[] { "PreviewImage" }, changed);
        }
    }
}

/*
 * Checks HelperMethods' pure helpers and its registry helpers. The BOM link code puts the property
 * named in the menu text after the colon, or "?" for *ANY*. The property list gains link entries
 * built only from model properties, and RemoveSystemPropertieFromCollection strips them off again.
 * The stored theme is Dark only when "Dark" is chosen. The registry test writes values with the
 * admin flag, reads them back with and without that flag, and deletes them from the admin subkey
 * afterwards.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using NoteBuilder.Models;
using System;
using System.Linq;
using Xunit;

namespace NoteBuilder.Tests
{
    /// <summary>
    /// The field editor's link codes and property lists, and the per-user settings the Settings
    /// tab writes and the licence check reads.
    /// </summary>
    public class HelperMethodsTests
    {
        [Theory]
        [InlineData("Linked BOM Item (*ANY*)", "<BOM_ITEM_#:?>")]
        [InlineData("Linked BOM Item (PART NUMBER)", "<BOM_ITEM_#:PART NUMBER>")]
        public void BomLinkCodeNamesThePropertyOrAnyItem(string menuText, string code)
        {
            Assert.Equal(code, HelperMethods.GetBomLinkCode(menuText));
        }

        [Fact]
        public void LinkOptionsAreAddedForModelPropertiesOnly()
        {
            // Only MATERIAL is a model property, so only it gets its own BOM and assembly-child
            // link entries; DRAWN BY appears just as itself.
            var props = new BindableCollection<FieldItemModel>
            {
                new FieldItemModel { ItemText = "MATERIAL", ModelProp = true, ItemType = Enums.FieldItemType_e.Custom },
                new FieldItemModel { ItemText = "DRAWN BY", ModelProp = false, ItemType = Enums.FieldItemType_e.Custom },
            };

            var list = HelperMethods.AddLinkOptionsToSwPropertyList(props);

            // The order is fixed: BOM entries for *ANY*, ITEM NO. and PART NUMBER come first. Then
            // come the per-property BOM entry and the assembly-child entries, with the original
            // properties last.
            Assert.Equal(new[]
            {
                "Linked BOM Item (*ANY*)", "Linked BOM Item (ITEM NO.)", "Linked BOM Item (PART NUMBER)", "Linked BOM Item (MATERIAL)",
                "Link Assy Child Property (*ANY*)", "Link Assy Child Property (MATERIAL)", "MATERIAL", "DRAWN BY"
            }, list.Select(i => i.ItemText));
            // Stripping the system entries gives back the custom properties.
            Assert.Equal(props, HelperMethods.RemoveSystemPropertieFromCollection(list));
            // list[3] is the MATERIAL BOM entry, and its link code is what ListContainsLinkItem
            // detects. Plain property names count as no link item.
            Assert.True(HelperMethods.ListContainsLinkItem(new BindableCollection<FieldItemModel>
            {
                new FieldItemModel { ItemText = HelperMethods.GetBomLinkCode(list[3].ItemText) }
            }));
            Assert.False(HelperMethods.ListContainsLinkItem(props));
        }

        [Theory]
        [InlineData("Dark", Enums.Theme_e.Dark)]
        [InlineData("Steel", Enums.Theme_e.Light)]
        public void StoredAppearanceIsDarkOnlyWhenDarkIsChosen(string selected, Enums.Theme_e stored)
        {
            Assert.Equal(stored, HelperMethods.StoreAppearance(selected));
        }

        [Fact]
        public void AdminSettingsAreKeptUnderTheAdminKey()
        {
            // A unique value name for each run keeps the user's own settings and other runs
            // untouched.
            string key = "NoteBuilderTest_" + Guid.NewGuid().ToString("N");
            try
            {
                HelperMethods.SetRegValue(key, @"C:\licences\admin.pem", true);
                HelperMethods.SetRegValue(key + "_Flag", true, true);

                Assert.Equal(@"C:\licences\admin.pem", HelperMethods.GetRegValue(key, true));
                Assert.True(HelperMethods.GetBoolRegValue(key + "_Flag", true));
                // Reading the same names without the admin flag finds nothing, giving an empty
                // string and false.
                Assert.Equal("", HelperMethods.GetRegValue(key));
                Assert.False(HelperMethods.GetBoolRegValue(key + "_Flag"));
            }
            finally
            {
                // The null-conditional calls keep cleanup from throwing if the admin subkey cannot
                // be opened.
                using (RegistryKey admin = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\DordaFen\Versa Note\Admin", true))
                {
                    admin?.DeleteValue(key, false);
                    admin?.DeleteValue(key + "_Flag", false);
                }
            }
        }
    }
}

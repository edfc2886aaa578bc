/*
 * Holds one list entry's text and display flags as a Caliburn.Micro PropertyChangedBase, so only
 * ItemText, IsDefault, ItemHidden and IncludePropertyName raise change notifications, while the
 * other properties are plain auto-properties. Equality and hashing both rest on ItemText alone, so
 * the item acts as its text in sets, dictionaries and list lookups.
 */
using Caliburn.Micro;

namespace NoteBuilder.Models
{
    /// <summary>
    /// One entry of a field, property, GTol or symbol list. Two items are equal when their text is
    /// equal, so list lookups find an item by its text.
    /// </summary>
    public class FieldItemModel : PropertyChangedBase
    {
        private string _itemText;
        private bool _isDefault;
        private bool _itemHidden;
        private bool _includePropertyName;

        public string ItemText
        {
            get { return _itemText; }
            set { _itemText = value; NotifyOfPropertyChange(nameof(ItemText)); }
        }
        public string DisplayName { get; set; }
        public Enums.FieldItemType_e ItemType { get; set; }
        public bool ModelProp { get; set; }
        public string ImagePath { get; set; }
        public string IconToolTipText { get; set; }
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; NotifyOfPropertyChange(nameof(IsDefault)); }
        }
        public bool ItemHidden
        {
            get { return _itemHidden; }
            set { _itemHidden = value; NotifyOfPropertyChange(nameof(ItemHidden)); }
        }
        public bool IncludePropertyName
        {
            get { return _includePropertyName; }
            set { _includePropertyName = value; NotifyOfPropertyChange(nameof(IncludePropertyName)); }
        }

        /// <summary>
        /// Items with the same text but different flags, type or image compare equal, so Contains,
        /// IndexOf or Remove can match a different instance than the one meant; two null texts are
        /// also equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FieldItemModel other && other.ItemText == ItemText;
        }

        /// <summary>
        /// Hashes ItemText only, matching Equals; changing ItemText while the item is in a hash set
        /// or dictionary leaves it filed under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemText == null ? 0 : ItemText.GetHashCode();
        }

        public override string ToString()
        {
            return ItemText;
        }
    }
}

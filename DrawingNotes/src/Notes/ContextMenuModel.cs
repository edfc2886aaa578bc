/// <summary>
///     Creats the view model for popup menu items
/// </summary>

namespace DrawingNotes.Notes
{
    /// <summary>
    /// Bindable entry for a popup menu. DisplayText, SWspecialText and ImagePath announce changes
    /// through the base class's OnPropertyChanged, while ModelProp, IconToolTipText and ItemType
    /// change silently.
    /// </summary>
    public class ContextMenuModel:ViewModelBase
    {
        #region class Members

        private string _displayText;
        private string _swSpecialText;
        private string _imagePath;
        private bool _modelProp;
        private string _icontoolTipText;
        private Enums.ContextMenuType_e _itemType;

        #endregion

        #region Properies

        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                _displayText = value;

                // The string passed must equal the property name, or bound views will not refresh.
                OnPropertyChanged("DisplayText");
            }
        }

        public string SWspecialText
        {
            get
            {
                return _swSpecialText;
            }
            set
            {
                _swSpecialText = value;
                OnPropertyChanged("SWspecialText");
            }
        }

        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        /// <summary>
        /// ParseCustomPropertyLinks in LinkMethods treats a property as existing only when this
        /// flag equals the link's model flag and DisplayText matches the property name, ignoring
        /// case.
        /// </summary>
        public bool ModelProp
        {
            get
            {
                return _modelProp;
            }
            set
            {
                _modelProp = value;
            }
        }

        public string IconToolTipText
        {
            get
            {
                return _icontoolTipText;
            }
            set
            {
                _icontoolTipText = value;
            }
        }

        /// <summary>
        /// Sorts the entry into one of the four ContextMenuType_e groups: Custom, GTol, Symbols or
        /// System.
        /// </summary>
        public Enums.ContextMenuType_e ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                _itemType = value;
            }
        }


        #endregion
    }
}

/*
 * A WPF user control that pairs a combo box with an item-count label and edit, user-edit and
 * optional buttons. Its look and behaviour are driven by dependency properties that a parent view
 * or view model binds: the item list, text casing, edit and optional flags, the optional marker's
 * visibility and a segment number. Replacing the item list runs a callback that writes a count
 * such as "3 Items" straight into the ItemCountText element. Clicks on the inner buttons and
 * selection changes in the inner combo box are re-raised as bubbling routed events of this
 * control, so a parent can handle them on the control without reaching into its template.
 */
using Caliburn.Micro;
using NoteBuilder.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace NoteBuilder.Views.UserControls
{
    /// <summary>
    ///     This is a USER COMBOBOX with EDIT BUTTON
    /// </summary>

    public partial class EditButtonComboBox : UserControl
    {
        #region FIELDS
        /// <summary>
        /// Holds the count text with its " Items" suffix already applied by the ItemCount setter.
        /// </summary>
        private string _itemCount;
        #endregion

        #region CONSTRUCTORS
        public EditButtonComboBox()
        {
            // Builds the XAML tree, including the named ItemCountText element that the list
            // callback writes to.
            InitializeComponent();
        }
        #endregion

        #region PROPERTIES
        public BindableCollection<FieldItemModel> ItemList
        {
            get => (BindableCollection<FieldItemModel>)GetValue(ItemListProperty);
            set => SetValue(ItemListProperty, value);
        }
        /// <summary>
        /// The metadata hooks OnListChangedCallBack, which fires only when a new collection is
        /// assigned, not when items are added to or removed from the current one.
        /// </summary>
        public static readonly DependencyProperty ItemListProperty =
                               DependencyProperty.Register("ItemList", typeof(BindableCollection<FieldItemModel>), typeof(EditButtonComboBox),
                               new PropertyMetadata(new PropertyChangedCallback(OnListChangedCallBack)));

        //CallBack for List Changed to Set ItemCount
        private static void OnListChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the control instance is recovered from the sender before
            // its members can be used.
            var path = (EditButtonComboBox)sender;
            // The count goes through the ItemCount setter, which appends the suffix: a list of 3
            // items stores "3 Items".
            path.ItemCount = path.ItemList.Count.ToString();
            // The label is set in code rather than bound, so it changes only when this callback
            // runs.
            path.ItemCountText.Text = path.ItemCount;
        }


        //Combo Boxes have properties that can be set in ViewModel to handle Edit Events for UserInput
        public CharacterCasing TextCasing
        {
            get => (CharacterCasing)GetValue(TextCasingProperty);
            set => SetValue(TextCasingProperty, value);
        }
        /// <summary>
        /// Defaults to upper case when the parent sets nothing.
        /// </summary>
        public static readonly DependencyProperty TextCasingProperty =
                               DependencyProperty.Register("TextCasing", typeof(CharacterCasing), typeof(EditButtonComboBox),
                               new PropertyMetadata(CharacterCasing.Upper));


        //Property for the Item Count
        public string ItemCount
        {
            get => _itemCount;
            // The setter appends " Items" to whatever it is given, so callers pass the bare
            // number; passing "3 Items" would store "3 Items Items".
            set => _itemCount = value + " Items";
        }



        //Property for Togglebutton
        public bool CanUserEdit
        {
            get => (bool)GetValue(CanUserEditProperty);
            set => SetValue(CanUserEditProperty, value);
        }
        /// <summary>
        /// Defaults to false, so editing stays off unless a parent turns it on.
        /// </summary>
        public static readonly DependencyProperty CanUserEditProperty =
                               DependencyProperty.Register("CanUserEdit", typeof(bool), typeof(EditButtonComboBox),
                               new PropertyMetadata(false));


        //property for Optional
        public bool IsOptional
        {
            get => (bool)GetValue(IsOptionalProperty);
            set => SetValue(IsOptionalProperty, value);
        }
        public static readonly DependencyProperty IsOptionalProperty =
                              DependencyProperty.Register("IsOptional", typeof(bool), typeof(EditButtonComboBox),
                              new PropertyMetadata(false));



        //property for Optional Rectangle visibility - setting from parent controls
        public Visibility OptionalRectVis
        {
            get => (Visibility)GetValue(OptionalRectVisProperty);
            set => SetValue(OptionalRectVisProperty, value);
        }
        /// <summary>
        /// Defaults to Hidden, which keeps the marker's layout space even while it is not drawn.
        /// </summary>
        public static readonly DependencyProperty OptionalRectVisProperty =
                              DependencyProperty.Register("OptionalRectVis", typeof(Visibility), typeof(EditButtonComboBox),
                              new PropertyMetadata(Visibility.Hidden));



        public int SegNum
        {
            get => (int)GetValue(SegNumProperty);
            set => SetValue(SegNumProperty, value);
        }
        /// <summary>
        /// Defaults to 0 when no segment number is set.
        /// </summary>
        public static readonly DependencyProperty SegNumProperty =
            DependencyProperty.Register("SegNum", typeof(int), typeof(EditButtonComboBox), new PropertyMetadata(0));
        #endregion

        #region EVENTS

        /// <summary>
        /// Registered with a bubbling strategy, so ancestors of the control can handle it.
        /// </summary>
        public static readonly RoutedEvent UserEditClickEvent = EventManager.RegisterRoutedEvent(
                "UserEditClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditButtonComboBox));

        public event RoutedEventHandler UserEditClick
        {
            add => AddHandler(UserEditClickEvent, value);
            remove => RemoveHandler(UserEditClickEvent, value);
        }


        /// <summary>
        /// Uses the selection-changed handler type so subscribers receive
        /// SelectionChangedEventArgs.
        /// </summary>
        public static readonly RoutedEvent ComboSelectEvent = EventManager.RegisterRoutedEvent(
                "ComboSelect", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(EditButtonComboBox));

        public event SelectionChangedEventHandler ComboSelect
        {
            add => AddHandler(ComboSelectEvent, value);
            remove => RemoveHandler(ComboSelectEvent, value);
        }


        public static readonly RoutedEvent EditClickEvent = EventManager.RegisterRoutedEvent(
                "EditClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditButtonComboBox));

        public event RoutedEventHandler EditClick
        {
            add => AddHandler(EditClickEvent, value);
            remove => RemoveHandler(EditClickEvent, value);
        }

        public static readonly RoutedEvent OptionalClickEvent = EventManager.RegisterRoutedEvent(
                "OptionalClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditButtonComboBox));

        public event RoutedEventHandler OptionalClick
        {
            add => AddHandler(OptionalClickEvent, value);
            remove => RemoveHandler(OptionalClickEvent, value);
        }

        private void UserEditButton_Click(object sender, RoutedEventArgs e)
        {
            //needed to bubble up a routed event.
            RoutedEventArgs newEventArgs = new(UserEditClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Re-raises the inner combo box's selection change as this control's ComboSelect event.
        /// </summary>
        private void ComboList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<ComboBoxItem> removedItems = new();
            List<ComboBoxItem> addedItems = new();
            // The new args hold an empty removed list and one freshly created, empty ComboBoxItem
            // as the added item, not the real selection; a handler has to read the current
            // selection from the combo box or its bindings.
            addedItems.Add(new ComboBoxItem());
            // Building new args is what binds the event to ComboSelectEvent; the incoming args are
            // only replaced in this local variable.
            e = new SelectionChangedEventArgs(ComboSelectEvent, removedItems, addedItems);
            RaiseEvent(e);

        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            //needed to bubble up a routed event.
            RoutedEventArgs newEventArgs = new(EditClickEvent);
            // Raised from this control, so handlers see the control, not the inner button, as the
            // source.
            RaiseEvent(newEventArgs);
        }

        private void OptionalButton_Click(object sender, RoutedEventArgs e)
        {
            //needed to bubble up a routed event.
            RoutedEventArgs newEventArgs = new(OptionalClickEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

    }//END Edit Button UserControl Class

}//END NameSpace

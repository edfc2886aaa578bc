using NoteBuilder.Models;
using NoteBuilder.ViewModels;
using System.Windows.Controls;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for CategoriesView.xaml
    /// </summary>
    public partial class CategoriesView : UserControl
    {
        public CategoriesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected category's name is put in the text box for editing.
        /// </summary>
        private void CategoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CategoryList.SelectedItem is CategoryModel category)
            {
                ((CategoriesViewModel)DataContext).SelectedCategoryText = category.CategoryName;
            }
        }
    }
}

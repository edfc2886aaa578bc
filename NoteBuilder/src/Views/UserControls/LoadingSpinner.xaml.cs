/*
 * Holds the XAML-defined loading spinner; its code only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace NoteBuilder.Views.UserControls
{
    /// <summary>
    /// Interaction logic for LoadingSpinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {

        public LoadingSpinner()
        {
            InitializeComponent();
        }
    }
}

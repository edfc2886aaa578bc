/*
 * Code-behind for the template selection window, which keeps itself on top and tells its view
 * model whether it closed through the window's own close control rather than an action button.
 * Each action button's Click handler sets a flag that the Closing handler reads.
 */
using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrawingNotes
{
    /// <summary>
    /// Interaction logic for TemplateSelectView.xaml
    /// </summary>
    public partial class TemplateSelectView
    {
        public TemplateSelectView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stays false unless one of the three action buttons was clicked, so a close by any other
        /// means is reported as the X button.
        /// </summary>
        private bool IsNonCloseButtonClicked = false;

        private void MetroWindow_Deactivated(object sender, EventArgs e)
        {
            var window = (Window)sender;
            // Reasserts Topmost each time the window loses activation, so it stays above other
            // windows.
            window.Topmost = true;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            var vm = (TemplateSelectViewModel)DataContext;
            if (!IsNonCloseButtonClicked)
            {
                // A null DataContext skips the report, but a DataContext of another type makes the
                // cast throw.
                if (vm != null)
                {
                    vm.ClickedXbutton = true;
                }
            }
        }
        private void SampleButton_Click(object sender, RoutedEventArgs e)
        {
            IsNonCloseButtonClicked = true;
        }
        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            IsNonCloseButtonClicked = true;
        }
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            IsNonCloseButtonClicked = true;
        }
    }
}

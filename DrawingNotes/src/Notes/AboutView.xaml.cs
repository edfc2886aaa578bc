/*
 * Code-behind for a MahApps Metro about window: the OK button closes it, and the hyperlink
 * navigation handler opens the link's target.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using MahApps.Metro.Controls;

namespace DrawingNotes.Notes
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    /// 
    public partial class AboutView : MetroWindow
    {
        public AboutView()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the full URI text to Process.Start instead of navigating inside the window.
            Process.Start(e.Uri.ToString());
        }
    }
}

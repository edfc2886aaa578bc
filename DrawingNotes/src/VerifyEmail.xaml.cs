/*
 * Code-behind for the email verification window: it builds the XAML-defined content, and whenever
 * the window loses focus it sets it topmost so it stays above other windows.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;


namespace DrawingNotes
{
    /// <summary>
    /// Interaction logic for VerifyEmail.xaml
    /// </summary>

    public partial class VerifyEmail : MetroWindow
    {
        public VerifyEmail()
        {
            InitializeComponent();
        }

        private void MetroWindow_Deactivated(object sender, EventArgs e)
        {
            Window win = (Window)sender;
            win.Topmost = true;
        }
    }
}

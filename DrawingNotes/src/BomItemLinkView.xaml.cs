/*
 * Window for choosing a BOM link: OK asks the BomItemLinkViewModel in DataContext to add the link
 * and shows any returned reason as a warning toast, passing _disableToast on to
 * HelperMethods.ShowToast.
 */
using System.Windows;
using MahApps.Metro.Controls;
using Notification.Wpf;

namespace DrawingNotes
{
    /// <summary>
    /// Interaction logic for BomItemLinkView.xaml
    /// </summary>
    public partial class BomItemLinkView : MetroWindow
    {
        private bool _disableToast;

        public BomItemLinkView(bool disableToast)
        {
            InitializeComponent();
            _disableToast = disableToast;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            BomItemLinkViewModel vm = (BomItemLinkViewModel)DataContext;
            string message = vm.AddBomLink();
            // An empty message means the link was made and the view model has already raised its
            // close request.
            if (message != "")
            {
                HelperMethods.ShowToast("BOM Link", message, NotificationType.Warning, false, false, null, _disableToast, 4);
            }
        }
    }
}

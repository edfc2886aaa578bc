/*
 * Window code-behind that only builds its XAML-defined component tree and adds no behavior of its
 * own.
 */
#region Using Directives

using MahApps.Metro.Controls;
using System.Windows;
using NoteBuilder.ViewModels;

#endregion

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for GtolAutoScaleView.xaml
    /// </summary>
    public partial class GtolAutoScaleView : MetroWindow
    {
        public GtolAutoScaleView()
        {
            InitializeComponent();
        }
    }
}

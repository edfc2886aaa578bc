#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

using ControlzEx.Theming;

using MahApps.Metro.Controls;

#endregion

namespace DrawingNotes {
  /// <summary>
  /// Interaction logic for TransferView.xaml
  /// </summary>
  public partial class TransferView : MetroWindow {
    public TransferView() {
      this.InitializeComponent();
      var selectedTheme =Settings.Default.SelectedTheme;
      // Theme names combine the saved base with the colour scheme, for example "Dark" becomes
      // "Dark.Steel".
      ThemeManager.Current.ChangeTheme(this,selectedTheme +".Steel");
    }
    private void MetroWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      try {
        // DragMove throws when the left button is no longer pressed; such an exception is
        // swallowed here.
        DragMove();
      }
      catch ( Exception ) {
      }
    }

    private void AnnViewCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var tCombo=(ComboBox)sender;
      var tModel=(TransferViewModel)this.DataContext;
      List<string> bNames=new List<string>();

      // An index of -1 means the selection was cleared, so no other sheet's choices are touched.
      if( tCombo.SelectedIndex>-1) {
        var tSheetItem=(XferDwgSheetModel)tCombo.DataContext;

        // bNames accumulates across the loop, so a sheet's views are checked against the picks of
        // the sheets visited before it, not only its own pick.
        foreach (var item in tModel.DwgSheets) {

          //this skips the same source sheet 
          if (item.SheetName != tSheetItem.SheetName) {
            //For each sheet get the current selected annview and then make all other source sheet views visible
            //if not already in the list of selected views
            if (item.SelectedAnnView != null)
              {bNames.Add(item.SelectedAnnView.AnnViewName);}
            
             //loop thro all the AnnotationViews in the sheet
             foreach (var vitem in item.AnnotationViews) {
                  //if this av is not in the selected view list make it visible
                 if(!bNames.Contains(vitem.AnnViewName) ) {
                  vitem.Visible=true;
                 }
                  //if the selected view is this sheet make visibility false for this sheet
                  if( vitem.AnnViewName == tSheetItem.SelectedAnnView.AnnViewName) {
                    // This runs after the visibility reset above, so the view picked on the
                    // changed sheet stays hidden on every other sheet even when it was just made
                    // visible.
                    vitem.Visible=false;
                  }
              }
          }
      }
     }
   }
  }
}

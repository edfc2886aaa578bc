/*
 * Step IDs for the second tour; nameof makes each value equal to its field name, which the main
 * window's reflection lookup of the last field depends on.
 */
using Notification.Wpf;
using ThinkSharp.FeatureTouring;
using StandAlone.Models;
using System.Windows;
using DrawingNotes;

namespace StandAlone.Tour
{
    public static class ElementID_Intro2
    {
        public static readonly string SheetList = nameof(SheetList);
        public static readonly string CategoryList = nameof(CategoryList);
        public static readonly string AddNotesButton = nameof(AddNotesButton);
    }
}

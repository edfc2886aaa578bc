/*
 * Step IDs for the first tour; nameof makes each value equal to its own field name.
 */
using Notification.Wpf;
using ThinkSharp.FeatureTouring;
using StandAlone.Models;
using System.Windows;

namespace StandAlone.Tour
{
    public static class ElementID_Intro
    {
        public static readonly string OpenButton = nameof(OpenButton);
        public static readonly string RecentList = nameof(RecentList);
    }
}

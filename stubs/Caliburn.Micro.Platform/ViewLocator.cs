// Stand-in for Caliburn.Micro (WPF platform): finds a view model's view by naming convention (…ViewModels.XViewModel → …Views.XView).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model)
        {
            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
            {
                return new TextBlock { Text = "Cannot find view for " + model.GetType() + "." };
            }

            return (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// Unlike Caliburn.Micro, no configurable naming rules or registered assembly list are
        /// used: the name only swaps .ViewModels. for .Views. and drops a trailing Model.
        /// </summary>
        public static Type LocateTypeForModelType(Type modelType)
        {
            var viewName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (viewName.EndsWith("ViewModel"))
            {
                viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            }

            var candidates = new[] { modelType.Assembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != modelType.Assembly));
            foreach (var assembly in candidates)
            {
                Type type;
                try
                {
                    type = assembly.GetType(viewName, false);
                }
                catch (Exception)
                {
                    continue;
                }

                if (type != null && typeof(UIElement).IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }
    }
}

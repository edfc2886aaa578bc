// Stand-in for Caliburn.Micro (WPF platform): binds a view to its model (DataContext, IViewAware, actions named like buttons).
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
            }

            BindActions(viewModel, view);

            if (viewModel is IViewAware viewAware)
            {
                viewAware.AttachView(view, context);
            }
        }

        // A button whose x:Name equals a public method of the model calls that method when clicked.
        private static void BindActions(object viewModel, DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is ButtonBase button && !string.IsNullOrEmpty(button.Name) && button.Command == null)
                {
                    var method = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == button.Name && m.GetParameters().All(p => p.IsOptional));
                    if (method != null)
                    {
                        button.Click += (s, e) => method.Invoke(viewModel,
                            method.GetParameters().Select(p => p.DefaultValue).ToArray());
                    }
                }

                BindActions(viewModel, child);
            }
        }
    }
}

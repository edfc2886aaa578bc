// Stand-in for Caliburn.Micro (WPF platform): the window manager contract the view models call.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}

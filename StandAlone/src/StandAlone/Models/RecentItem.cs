/*
 * Pairs a file path with a preview image for a recent-files entry; only setting the image raises a
 * change notification.
 */
using DrawingNotes;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace StandAlone.Models
{
    public class RecentItem : ViewModelBase
    {
        private Image _previewImage;

        public string FilePath { get; set; }

        public Image PreviewImage
        {
            get { return _previewImage; }
            set
            {
                _previewImage = value; OnPropertyChanged();
            }
        }
    }
}

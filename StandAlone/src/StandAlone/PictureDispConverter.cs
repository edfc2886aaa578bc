using System.Drawing;
using System.Windows.Forms;

namespace StandAlone
{
    /// <summary>
    /// Turns the IPictureDisp preview from the Document Manager into an Image through AxHost's
    /// protected converter; the class is never hosted as a control.
    /// </summary>
    public class PictureDispConverter : AxHost
    {
        public PictureDispConverter() : base("00000000-0000-0000-0000-000000000000")
        {
        }

        public static Image Convert(object pictureDisp)
        {
            return GetPictureFromIPicture(pictureDisp);
        }
    }
}

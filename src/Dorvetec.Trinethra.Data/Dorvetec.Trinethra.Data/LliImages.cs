using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.Data
{
    /// <summary>
    /// This is the element type of Group.Frames and the type of Group.SelectedFrame.
    /// </summary>
    public class LliImages
    {
        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        public BitmapImage Image { get; set; }

        /// <summary>
        /// Gets or sets the file path of the image.
        /// </summary>
        public string Path { get; set; }
    }
}

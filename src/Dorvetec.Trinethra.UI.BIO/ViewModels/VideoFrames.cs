/*
 * Holds one video frame's image path, thumbnail path and number for the view. Only
 * IsFrameSaveVisible calls BaseViewModel's OnPropertyChanged when set. SavedImageFrames pairs an
 * id with a saved thumbnail path and calls nothing.
 */
using Dorvetec.Trinethra.Base;

namespace Dorvetec.Trinethra.UI.BIO.ViewModels
{
    public class VideoFrames : BaseViewModel
    {
        private bool isFrameSAveVisible;
        public string ImagePath { get; set; }
        public string ThumbnailPath { get; set; }
        public int FrameNumber { get; set; }
        public bool FrameNumberVisible { get; set; }
        public bool IsFrameSaveVisible
        {
            get { return this.isFrameSAveVisible; }
            set
            {
                this.isFrameSAveVisible = value;
                // This string must be changed along with the property's name.
                OnPropertyChanged("IsFrameSaveVisible");
            }

        }
    }

    public class SavedImageFrames
    {

        public int Id { get; set; }
        public string SavedFrameTnPath { get; set; }

    }
}

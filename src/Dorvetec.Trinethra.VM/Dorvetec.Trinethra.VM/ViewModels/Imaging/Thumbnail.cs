/*
 * Bindable item for one captured image, holding its image id, its thumbnail bitmap and the
 * image-quality text; every setter raises a change notification under the property's own name.
 */
using Dorvetec.Trinethra.Base;
using System.Windows.Media.Imaging;

namespace Dorvetec.Trinethra.VM.ViewModels.Imaging
{
    public class Thumbnail:BaseViewModel
    {
        int id;
        BitmapImage img;
        string iqText;


        public int Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }

        public BitmapImage Image
        {
            get { return img; }
            set { img = value; OnPropertyChanged("Image"); }
        }

        public string IQText
        {
            get { return iqText; }
            set { iqText = value; OnPropertyChanged("IQText"); }
        }

    }
}

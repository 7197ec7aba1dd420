using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;

namespace Dorvetec.Trinethra.UI.ImageTools
{
    /// <summary>
    /// This class holds blend view related methods.
    /// </summary>
    public static class BlendView
    {
        ///<summary>
        /// This method takes color image path as input, splits it into its channels, adds weights to the green
        /// and first channel and finally sums them to provide the blend view.
        /// </summary>
        public static Bitmap GetBlendView(this string ImagePath)
        {
            var bgrImage1 = new Image<Bgr, Byte>(ImagePath);
            var BGRChannels = bgrImage1.Split();
            Image<Gray, Byte> GreenChannel = BGRChannels[1];
            Image<Gray, Byte> RedChannel = BGRChannels[0];
            // Result is green*0.4 + channel 0*0.8 + 1, clamped to 0–255. For example, 100 and 50
            // give 81, and 255 and 255 give 307, which is stored as 255.
            return (GreenChannel.AddWeighted(RedChannel, 0.4, 0.8, 1)).ToBitmap();
        }
    }
}

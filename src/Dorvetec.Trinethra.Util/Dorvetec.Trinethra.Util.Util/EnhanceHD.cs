/*
 * Loads an image file, optionally raises contrast in its green and red planes, then smooths it and
 * returns the result as a raw pixel buffer. Enhance_NEO_HD is the entry point: it passes the
 * loaded image to Apply_Image_enhancement and that result to reduce_Noise, and neither helper
 * keeps any state between calls. An empty path or any exception during loading or processing gives
 * null rather than a thrown error.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Dorvetec.Trinethra.Loging;
using System;

namespace Dorvetec.Trinethra.Util.Util
{
    public static class Enhance
    {
        /// <summary>
        /// Returns Image.Bytes, the pixel data in blue, green, red order rather than an encoded
        /// image file, so the buffer itself carries no width or height.
        /// </summary>
        public static byte[] Enhance_NEO_HD(string imagePath, int enhance_level)
        {
            try
            {
                if (!string.IsNullOrEmpty(imagePath))
                {
                    var enhanced_Image = Apply_Image_enhancement(new Image<Bgr, byte>(imagePath), enhance_level);

                    var denoised_image = reduce_Noise(enhanced_Image).Bytes;
                    return denoised_image;
                }

                return null;

            }
            catch (Exception ex)
            {
                // Failures are logged and reach the caller only as the null result, the same
                // result an empty path gives.
                Logger.LogInfo("Error in Enhance_NEO_HD ", ex);
                return null;

            }
        }
        private static Image<Bgr, Byte> Apply_Image_enhancement(Image<Bgr, Byte> processed_Image, int enhance_level)
        {
            // Split on a Bgr image yields planes in blue, green, red order, so index 2 is red, 1
            // is green and 0 is blue; no colour-space conversion is done first.
            var img_Lab = processed_Image.Split();
            var l_Channel = img_Lab[2];
            var a_Channel = img_Lab[1];
            var b_Channel = img_Lab[0];
            var cL_Channel = new Image<Gray, Byte>(processed_Image.Width, processed_Image.Height);
            var cA_Channel = new Image<Gray, Byte>(processed_Image.Width, processed_Image.Height);
            var enhanced_Image = new Image<Bgr, Byte>(processed_Image.Width, processed_Image.Height);

            switch (enhance_level)
            {
                // Level 0 and every value outside 1 to 5, such as -1 or 6, return the input image
                // itself, unchanged.
                case 0:  //standard_Fundus
                default:

                    enhanced_Image = processed_Image;

                    break;
                case 1:
                    // Level 1 equalises only the green plane, with clip limit 0.3 over a 25 by 25
                    // tile grid, then reassembles blue, the equalised green and the untouched red.
                    CvInvoke.CLAHE(a_Channel, 0.3, new System.Drawing.Size(25, 25), cL_Channel);
                    CvInvoke.Merge(new VectorOfMat(b_Channel.Mat, cL_Channel.Mat, l_Channel.Mat), enhanced_Image);
                    break;
                case 2:
                    // Levels 2 to 5 equalise both green and red, giving red the larger clip limit;
                    // the limit pairs are 1/3, 1/5, 2/6 and 3/7, and from level 3 the grid grows
                    // to 35 by 35 tiles.
                    CvInvoke.CLAHE(a_Channel, 1, new System.Drawing.Size(25, 25), cL_Channel);
                    CvInvoke.CLAHE(l_Channel, 3, new System.Drawing.Size(25, 25), cA_Channel);
                    // Merge order must stay blue, green, red to match the Bgr layout; cL_Channel
                    // holds the green result and cA_Channel the red one.
                    CvInvoke.Merge(new VectorOfMat(b_Channel.Mat, cL_Channel.Mat, cA_Channel.Mat), enhanced_Image);
                    break;
                case 3:
                    CvInvoke.CLAHE(a_Channel, 1, new System.Drawing.Size(35, 35), cL_Channel);
                    CvInvoke.CLAHE(l_Channel, 5, new System.Drawing.Size(35, 35), cA_Channel);
                    CvInvoke.Merge(new VectorOfMat(b_Channel.Mat, cL_Channel.Mat, cA_Channel.Mat), enhanced_Image);
                    break;
                case 4:
                    CvInvoke.CLAHE(a_Channel, 2, new System.Drawing.Size(35, 35), cL_Channel);
                    CvInvoke.CLAHE(l_Channel, 6, new System.Drawing.Size(35, 35), cA_Channel);
                    CvInvoke.Merge(new VectorOfMat(b_Channel.Mat, cL_Channel.Mat, cA_Channel.Mat), enhanced_Image);
                    break;
                case 5:
                    CvInvoke.CLAHE(a_Channel, 3, new System.Drawing.Size(35, 35), cL_Channel);
                    CvInvoke.CLAHE(l_Channel, 7, new System.Drawing.Size(35, 35), cA_Channel);
                    CvInvoke.Merge(new VectorOfMat(b_Channel.Mat, cL_Channel.Mat, cA_Channel.Mat), enhanced_Image);
                    break;
            }
            return enhanced_Image;
        }

        private static Image<Bgr, Byte> reduce_Noise(Image<Bgr, Byte> enhanced_image)
        {

            // MedianBlur needs an odd aperture above 1; 5 replaces each pixel with the median of
            // its 5 by 5 neighbourhood, one channel at a time.
            var smoothing = 5;
            var printed_UnEdited_Enhanced_Split = enhanced_image.Split();
            var red_Channel_Split = printed_UnEdited_Enhanced_Split[2];
            var green_Channel_Split = printed_UnEdited_Enhanced_Split[1];
            var blue_Channel_Split = printed_UnEdited_Enhanced_Split[0];

            CvInvoke.MedianBlur(blue_Channel_Split, blue_Channel_Split, smoothing);
            CvInvoke.MedianBlur(green_Channel_Split, green_Channel_Split, smoothing);
            CvInvoke.MedianBlur(red_Channel_Split, red_Channel_Split, smoothing);

            var printed_Denoised_Merge = new Image<Bgr, Byte>(enhanced_image.Width, enhanced_image.Height);
            CvInvoke.Merge(new VectorOfMat(blue_Channel_Split.Mat, green_Channel_Split.Mat, red_Channel_Split.Mat), printed_Denoised_Merge);


            var printed_Denoised_Guassian = new Image<Bgr, Byte>(enhanced_image.Width, enhanced_image.Height);
            // With sigma 0, OpenCV derives sigma from the 9 by 9 kernel as 0.3*((9-1)*0.5-1)+0.8 =
            // 1.7; Reflect101 mirrors pixels across the edge without repeating the edge pixel
            // itself.
            CvInvoke.GaussianBlur(printed_Denoised_Merge, printed_Denoised_Guassian, new System.Drawing.Size(9, 9), 0, 0, BorderType.Reflect101);


            return printed_Denoised_Guassian;
        }
    }
}

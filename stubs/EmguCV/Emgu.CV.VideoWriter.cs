// Stands in for Emgu CV's VideoWriter (frames written to a video file with a FourCC codec) and Mat.ToImage:
// handed on to OpenCvSharp4's VideoWriter and Mat.
using System;
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public class VideoWriter : IDisposable
    {
        private readonly OpenCvSharp.VideoWriter writer;

        public VideoWriter(string fileName, int compressionCode, double fps, Size size, bool isColor)
        {
            writer = new OpenCvSharp.VideoWriter(fileName, compressionCode, fps, new OpenCvSharp.Size(size.Width, size.Height), isColor);
        }

        public static int Fourcc(char c1, char c2, char c3, char c4)
        {
            return OpenCvSharp.VideoWriter.FourCC(c1, c2, c3, c4);
        }

        public void Write(Mat frame)
        {
            writer.Write(frame.CvMat);
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }

    public partial class Mat
    {
        /// <summary>
        /// A copy of the matrix as an image of the given colour (BGR, 8 bit, as the frames read from a video).
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>()
            where TColor : struct, IColor
            where TDepth : new()
        {
            return new Image<TColor, TDepth>(this);
        }
    }
}

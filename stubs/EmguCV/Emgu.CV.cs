// Stands in for Emgu CV (Emgu.CV, Emgu.CV.Structure, Emgu.CV.Util, Emgu.CV.CvEnum): only the members the
// project calls, each handed on to OpenCvSharp4 (native OpenCvSharpExtern, linux-x64).
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
    public interface IInputArray
    {
        OpenCvSharp.Mat CvMat { get; }
    }

    public interface IOutputArray : IInputArray
    {
    }

    public interface IColor
    {
        int Dimension { get; }
    }

    public partial class Mat : IOutputArray, IDisposable
    {
        public Mat()
        {
            CvMat = new OpenCvSharp.Mat();
        }

        internal Mat(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        public OpenCvSharp.Mat CvMat { get; private set; }

        public IntPtr DataPointer
        {
            get { return CvMat.Data; }
        }

        public void Dispose()
        {
            CvMat.Dispose();
        }
    }

    public partial class Image<TColor, TDepth> : IOutputArray, IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        private static readonly int Channels = default(TColor).Dimension;

        public Image(string fileName)
        {
            CvMat = OpenCvSharp.Cv2.ImRead(fileName, Channels == 1 ? OpenCvSharp.ImreadModes.Grayscale : OpenCvSharp.ImreadModes.Color);
            if (CvMat.Empty())
            {
                throw new ArgumentException("Unable to load image " + fileName);
            }
        }

        public Image(int width, int height)
        {
            // TDepth is ignored: the matrix is always 8 bits per channel, as are the images ImRead
            // gives above. Emgu CV allocates the depth TDepth names, such as float or double.
            CvMat = new OpenCvSharp.Mat(height, width, OpenCvSharp.MatType.MakeType(OpenCvSharp.MatType.CV_8U, Channels), OpenCvSharp.Scalar.All(0));
        }

        internal Image(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        /// <summary>
        /// The pixels worked on: the region of interest when one is set, else the whole image.
        /// </summary>
        public OpenCvSharp.Mat CvMat
        {
            get { return roiMat ?? wholeMat; }
            private set
            {
                wholeMat = value;
                roiMat = null;
            }
        }

        public int Width
        {
            get { return CvMat.Cols; }
        }

        public int Height
        {
            get { return CvMat.Rows; }
        }

        public Mat Mat
        {
            get { return new Mat(CvMat); }
        }

        /// <summary>
        /// Pixel data, rows padded to four bytes as Emgu's image keeps them.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                int rowBytes = Width * Channels;
                int stride = (rowBytes + 3) & ~3;
                var bytes = new byte[stride * Height];
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(CvMat.Ptr(y), bytes, y * stride, rowBytes);
                }
                return bytes;
            }
            set
            {
                int rowBytes = Width * Channels;
                int stride = (rowBytes + 3) & ~3;
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(value, y * stride, CvMat.Ptr(y), rowBytes);
                }
            }
        }

        public Image<Gray, TDepth>[] Split()
        {
            var planes = OpenCvSharp.Cv2.Split(CvMat);
            var result = new Image<Gray, TDepth>[planes.Length];
            for (int i = 0; i < planes.Length; i++)
            {
                result[i] = new Image<Gray, TDepth>(planes[i]);
            }
            return result;
        }

        public void Dispose()
        {
            roiMat?.Dispose();
            wholeMat.Dispose();
        }
    }

    public static partial class CvInvoke
    {
        public static void CLAHE(IInputArray src, double clipLimit, Size tileGridSize, IOutputArray dst)
        {
            using (var clahe = OpenCvSharp.Cv2.CreateCLAHE(clipLimit, new OpenCvSharp.Size(tileGridSize.Width, tileGridSize.Height)))
            {
                clahe.Apply(src.CvMat, dst.CvMat);
            }
        }

        public static void Merge(VectorOfMat mv, IOutputArray dst)
        {
            OpenCvSharp.Cv2.Merge(mv.Mats, dst.CvMat);
        }

        public static void MedianBlur(IInputArray src, IOutputArray dst, int ksize)
        {
            OpenCvSharp.Cv2.MedianBlur(src.CvMat, dst.CvMat, ksize);
        }

        public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX, double sigmaY = 0, BorderType borderType = BorderType.Reflect101)
        {
            OpenCvSharp.Cv2.GaussianBlur(src.CvMat, dst.CvMat, new OpenCvSharp.Size(ksize.Width, ksize.Height), sigmaX, sigmaY, (OpenCvSharp.BorderTypes)(int)borderType);
        }
    }
}

namespace Emgu.CV.Structure
{
    public partial struct Bgr : IColor
    {
        public int Dimension
        {
            get { return 3; }
        }
    }

    public partial struct Gray : IColor
    {
        public int Dimension
        {
            get { return 1; }
        }
    }
}

namespace Emgu.CV.Util
{
    public class VectorOfMat : IDisposable
    {
        public VectorOfMat(params Mat[] mats)
        {
            Mats = Array.ConvertAll(mats, m => m.CvMat);
        }

        internal OpenCvSharp.Mat[] Mats { get; private set; }

        public void Dispose()
        {
        }
    }
}

namespace Emgu.CV.CvEnum
{
    public enum BorderType
    {
        Constant = 0,
        Replicate = 1,
        Reflect = 2,
        Wrap = 3,
        Reflect101 = 4,
        Default = 4,
        Isolated = 16
    }
}

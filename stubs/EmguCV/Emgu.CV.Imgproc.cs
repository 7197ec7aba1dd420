// Stands in for Emgu CV's regions of interest, filters, thresholds, morphology, contours and drawing (Image<,>,
// CvInvoke, VectorOfPoint, VectorOfVectorOfPoint, Bgr/Gray/MCvScalar values) as the image tools call them;
// handed on to OpenCvSharp4.
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace Emgu.CV
{
    public partial class Image<TColor, TDepth>
    {
        private OpenCvSharp.Mat wholeMat;
        private OpenCvSharp.Mat roiMat;
        private Rectangle roi;

        /// <summary>
        /// Region of interest: later work reads and writes only inside it (clipped to the image);
        /// Rectangle.Empty takes the whole image again.
        /// </summary>
        public Rectangle ROI
        {
            get { return roiMat == null ? new Rectangle(0, 0, wholeMat.Cols, wholeMat.Rows) : roi; }
            set
            {
                roiMat?.Dispose();
                roiMat = null;
                if (value == Rectangle.Empty)
                {
                    return;
                }
                roi = Rectangle.Intersect(value, new Rectangle(0, 0, wholeMat.Cols, wholeMat.Rows));
                roiMat = wholeMat.SubMat(new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height));
            }
        }

        public Image<TColor, TDepth> Copy()
        {
            return new Image<TColor, TDepth>(CvMat.Clone());
        }

        public Image<TColor, TDepth> Not()
        {
            var result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.BitwiseNot(CvMat, result);
            return new Image<TColor, TDepth>(result);
        }

        public Image<TColor, TDepth> Sub(Image<TColor, TDepth> other)
        {
            var result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Subtract(CvMat, other.CvMat, result);
            return new Image<TColor, TDepth>(result);
        }

        public static Image<TColor, TDepth> operator +(Image<TColor, TDepth> first, Image<TColor, TDepth> second)
        {
            return first.Add(second);
        }

        /// <summary>
        /// this * alpha + other * beta + gamma.
        /// </summary>
        public Image<TColor, TDepth> AddWeighted(Image<TColor, TDepth> other, double alpha, double beta, double gamma)
        {
            var result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.AddWeighted(CvMat, alpha, other.CvMat, beta, gamma, result);
            return new Image<TColor, TDepth>(result);
        }

        public Image<TColor, TDepth> SmoothMedian(int size)
        {
            var result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.MedianBlur(CvMat, result, size);
            return new Image<TColor, TDepth>(result);
        }

        public void _SmoothGaussian(int kernelWidth, int kernelHeight, double sigma1, double sigma2)
        {
            OpenCvSharp.Cv2.GaussianBlur(CvMat, CvMat, new OpenCvSharp.Size(kernelWidth, kernelHeight), sigma1, sigma2);
        }

        public void AvgSdv(out TColor average, out MCvScalar sdv)
        {
            OpenCvSharp.Scalar mean, stddev;
            OpenCvSharp.Cv2.MeanStdDev(CvMat, out mean, out stddev);
            object value = default(TColor);
            if (value is Gray)
            {
                value = new Gray(mean.Val0);
            }
            else
            {
                // Any colour type other than Gray or Bgr lands here, and the cast below then
                // throws InvalidCastException. This differs from Emgu CV, whose AvgSdv works for
                // every colour type.
                value = new Bgr(mean.Val0, mean.Val1, mean.Val2);
            }
            average = (TColor)value;
            sdv = new MCvScalar(stddev.Val0, stddev.Val1, stddev.Val2, stddev.Val3);
        }

        public void _ThresholdBinary(Gray threshold, Gray maxValue)
        {
            OpenCvSharp.Cv2.Threshold(CvMat, CvMat, threshold.Intensity, maxValue.Intensity, OpenCvSharp.ThresholdTypes.Binary);
        }

        /// <summary>
        /// Dilates in place with a 3x3 rectangle, the given number of times.
        /// </summary>
        public void _Dilate(int iterations)
        {
            OpenCvSharp.Cv2.Dilate(CvMat, CvMat, null, null, iterations);
        }

        public void DrawPolyline(Point[] points, bool isClosed, Bgr color, int thickness, LineType lineType, int shift)
        {
            var line = points.Select(p => new OpenCvSharp.Point(p.X, p.Y)).ToArray();
            OpenCvSharp.Cv2.Polylines(CvMat, new[] { line }, isClosed, color.MCvScalar.ToScalar(), thickness, (OpenCvSharp.LineTypes)(int)lineType, shift);
        }
    }

    public static partial class CvInvoke
    {
        public static Mat GetStructuringElement(ElementShape shape, Size size, Point anchor)
        {
            return new Mat(OpenCvSharp.Cv2.GetStructuringElement((OpenCvSharp.MorphShapes)(int)shape, new OpenCvSharp.Size(size.Width, size.Height), new OpenCvSharp.Point(anchor.X, anchor.Y)));
        }

        public static void MorphologyEx(IInputArray src, IOutputArray dst, MorphOp operation, IInputArray kernel, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            OpenCvSharp.Cv2.MorphologyEx(src.CvMat, dst.CvMat, (OpenCvSharp.MorphTypes)(int)operation, kernel.CvMat, new OpenCvSharp.Point(anchor.X, anchor.Y), iterations,
                (OpenCvSharp.BorderTypes)(int)borderType, borderValue.ToScalar());
        }

        /// <summary>
        /// Outlines of the non-zero regions of a binary image; the hierarchy as 1 x n (next, previous, child, parent).
        /// </summary>
        public static void FindContours(IInputArray image, VectorOfVectorOfPoint contours, IOutputArray hierarchy, RetrType mode, ChainApproxMethod method, Point offset = default(Point))
        {
            OpenCvSharp.Point[][] found;
            OpenCvSharp.HierarchyIndex[] links;
            OpenCvSharp.Cv2.FindContours(image.CvMat, out found, out links, (OpenCvSharp.RetrievalModes)(int)mode, (OpenCvSharp.ContourApproximationModes)(int)method, new OpenCvSharp.Point(offset.X, offset.Y));
            contours.Clear();
            foreach (var contour in found)
            {
                contours.Push(new VectorOfPoint(contour.Select(p => new Point(p.X, p.Y)).ToArray()));
            }
            if (hierarchy != null && links.Length > 0)
            {
                using (var indices = new OpenCvSharp.Mat(1, links.Length, OpenCvSharp.MatType.CV_32SC4))
                {
                    for (int i = 0; i < links.Length; i++)
                    {
                        indices.Set(0, i, new OpenCvSharp.Vec4i(links[i].Next, links[i].Previous, links[i].Child, links[i].Parent));
                    }
                    indices.CopyTo(hierarchy.CvMat);
                }
            }
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented = false)
        {
            return OpenCvSharp.Cv2.ContourArea(contour.CvPoints, oriented);
        }

        /// <summary>
        /// Draws the contour at index (all for a negative index), shifted by offset.
        /// </summary>
        public static void DrawContours(IInputArray image, VectorOfVectorOfPoint contours, int contourIdx, MCvScalar color, int thickness = 1, LineType lineType = LineType.EightConnected,
            IInputArray hierarchy = null, int maxLevel = int.MaxValue, Point offset = default(Point))
        {
            // The hierarchy argument is ignored and null is passed on. As a result, maxLevel has
            // no effect, and only the contour at contourIdx (or every contour for a negative
            // index) is drawn. In Emgu CV, passing a hierarchy also draws the nested contours down
            // to maxLevel.
            OpenCvSharp.Cv2.DrawContours(image.CvMat, contours.CvContours, contourIdx, color.ToScalar(), thickness, (OpenCvSharp.LineTypes)(int)lineType, null, maxLevel,
                new OpenCvSharp.Point(offset.X, offset.Y));
        }

        /// <summary>
        /// Bounding box of the non-zero pixels of a single-channel image.
        /// </summary>
        public static Rectangle BoundingRectangle(IInputArray points)
        {
            var box = OpenCvSharp.Cv2.BoundingRect(points.CvMat);
            return new Rectangle(box.X, box.Y, box.Width, box.Height);
        }

        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            var box = OpenCvSharp.Cv2.BoundingRect(points.CvPoints);
            return new Rectangle(box.X, box.Y, box.Width, box.Height);
        }
    }
}

namespace Emgu.CV.Structure
{
    public partial struct Bgr
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public double Blue { get; set; }

        public double Green { get; set; }

        public double Red { get; set; }

        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(Blue, Green, Red); }
        }
    }

    public partial struct Gray
    {
        public Gray(double intensity)
        {
            Intensity = intensity;
        }

        public double Intensity { get; set; }
    }

    public partial struct MCvScalar
    {
        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal OpenCvSharp.Scalar ToScalar()
        {
            return new OpenCvSharp.Scalar(V0, V1, V2, V3);
        }
    }
}

namespace Emgu.CV.Util
{
    public class VectorOfPoint : IDisposable
    {
        private readonly Point[] points;

        public VectorOfPoint(Point[] values)
        {
            points = (Point[])values.Clone();
        }

        public int Size
        {
            get { return points.Length; }
        }

        internal OpenCvSharp.Point[] CvPoints
        {
            get { return points.Select(p => new OpenCvSharp.Point(p.X, p.Y)).ToArray(); }
        }

        public Point[] ToArray()
        {
            return (Point[])points.Clone();
        }

        public void Dispose()
        {
        }
    }

    public class VectorOfVectorOfPoint : IDisposable
    {
        private readonly System.Collections.Generic.List<VectorOfPoint> contours = new System.Collections.Generic.List<VectorOfPoint>();

        public int Size
        {
            get { return contours.Count; }
        }

        public VectorOfPoint this[int index]
        {
            get { return contours[index]; }
        }

        internal OpenCvSharp.Point[][] CvContours
        {
            get { return contours.Select(c => c.CvPoints).ToArray(); }
        }

        public void Push(VectorOfPoint contour)
        {
            contours.Add(contour);
        }

        public void Clear()
        {
            contours.Clear();
        }

        public void Dispose()
        {
        }
    }
}

namespace Emgu.CV.CvEnum
{
    public enum RetrType
    {
        External = 0,
        List = 1,
        Ccomp = 2,
        Tree = 3
    }

    public enum ChainApproxMethod
    {
        ChainApproxNone = 1,
        ChainApproxSimple = 2,
        ChainApproxTc89L1 = 3,
        ChainApproxTc89Kcos = 4
    }

    public enum LineType
    {
        Filled = -1,
        FourConnected = 4,
        EightConnected = 8,
        AntiAlias = 16
    }

    public enum ElementShape
    {
        Rectangle = 0,
        Cross = 1,
        Ellipse = 2
    }

    public enum MorphOp
    {
        Erode = 0,
        Dilate = 1,
        Open = 2,
        Close = 3,
        Gradient = 4,
        Tophat = 5,
        Blackhat = 6
    }
}

// Stands in for Emgu CV's ThresholdToZero, SetZero, the image pointer Ptr and CvInvoke.cvCopy (region of interest
// to region of interest) as the video frame tools call them; handed on to OpenCvSharp4.
using System;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public partial class Image<TColor, TDepth>
    {
        private GCHandle handle;

        /// <summary>
        /// Pointer to this image (its region of interest as set when used), for the cv* functions.
        /// </summary>
        public IntPtr Ptr
        {
            get
            {
                if (!handle.IsAllocated)
                {
                    handle = GCHandle.Alloc(this, GCHandleType.Weak);
                }
                return GCHandle.ToIntPtr(handle);
            }
        }

        /// <summary>
        /// Pixels of the region of interest at or below the threshold (per channel) set to zero, the others kept.
        /// </summary>
        public Image<TColor, TDepth> ThresholdToZero(TColor threshold)
        {
            double[] limits = ChannelValues(threshold);
            var planes = OpenCvSharp.Cv2.Split(CvMat);
            for (int i = 0; i < planes.Length; i++)
            {
                OpenCvSharp.Cv2.Threshold(planes[i], planes[i], limits[Math.Min(i, limits.Length - 1)], 255, OpenCvSharp.ThresholdTypes.Tozero);
            }
            var result = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Merge(planes, result);
            return new Image<TColor, TDepth>(result);
        }

        /// <summary>
        /// Sets the region of interest to zero.
        /// </summary>
        public void SetZero()
        {
            CvMat.SetTo(OpenCvSharp.Scalar.All(0));
        }

        private static double[] ChannelValues(TColor color)
        {
            object value = color;
            if (value is Bgr bgr)
            {
                return new[] { bgr.Blue, bgr.Green, bgr.Red };
            }
            return new[] { ((Gray)value).Intensity };
        }
    }

    public static partial class CvInvoke
    {
        /// <summary>
        /// Copies the source's region of interest into the destination's (same size), through the mask when given.
        /// </summary>
        public static void cvCopy(IntPtr src, IntPtr dst, IntPtr mask)
        {
            var source = (IInputArray)GCHandle.FromIntPtr(src).Target;
            var destination = (IInputArray)GCHandle.FromIntPtr(dst).Target;
            if (mask == IntPtr.Zero)
            {
                source.CvMat.CopyTo(destination.CvMat);
            }
            else
            {
                source.CvMat.CopyTo(destination.CvMat, ((IInputArray)GCHandle.FromIntPtr(mask).Target).CvMat);
            }
        }
    }
}

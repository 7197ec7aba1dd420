// Stands in for Emgu CV's VideoCapture (video file frames, by frame position): handed on to OpenCvSharp4's VideoCapture.
using System;

namespace Emgu.CV.CvEnum
{
    public enum CapProp
    {
        PosFrames = 1,
        Fps = 5,
        FrameCount = 7,
    }
}

namespace Emgu.CV
{
    public class VideoCapture : IDisposable
    {
        private readonly OpenCvSharp.VideoCapture capture;

        public VideoCapture(string fileName)
        {
            capture = new OpenCvSharp.VideoCapture(fileName);
        }

        public double Get(CvEnum.CapProp property)
        {
            return capture.Get((OpenCvSharp.VideoCaptureProperties)(int)property);
        }

        public bool Set(CvEnum.CapProp property, double value)
        {
            return capture.Set((OpenCvSharp.VideoCaptureProperties)(int)property, value);
        }

        /// <summary>
        /// The next frame (BGR, 8 bit), or null at the end of the video.
        /// </summary>
        public Mat QueryFrame()
        {
            var frame = new OpenCvSharp.Mat();
            if (!capture.Read(frame) || frame.Empty())
            {
                frame.Dispose();
                return null;
            }
            return new Mat(frame);
        }

        public void Dispose()
        {
            capture.Dispose();
        }
    }
}

// Stands in for the IDS peak image processing library (peak.ipl): images over pixel data, pixel format
// conversion, up-down mirroring and hot pixel detection/correction.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace peak.ipl
{
    /// <summary>GenICam PFNC codes.</summary>
    public enum PixelFormatName : ulong
    {
        Mono8 = 0x01080001,
        RGB8 = 0x02180014,
        BGR8 = 0x02180015,
        BGRa8 = 0x02200017,
        BGRA8 = BGRa8
    }

    public class PixelFormat
    {
        private readonly PixelFormatName name;

        internal PixelFormat(PixelFormatName name)
        {
            this.name = name;
        }

        internal int BytesPerPixel
        {
            get { return (int)(((ulong)name >> 16) & 0xFF) / 8; }
        }

        public ulong CalculateStorageSizeOfPixels(ulong pixelCount)
        {
            return pixelCount * (ulong)BytesPerPixel;
        }
    }

    public struct Point2D
    {
        public int x;
        public int y;
    }

    public class Gain
    {
    }

    public class Image
    {
        private readonly PixelFormatName format;
        private readonly int width;
        private readonly int height;
        internal readonly byte[] Pixels;
        private readonly GCHandle handle;

        public Image(PixelFormatName pixelFormat, IntPtr buffer, ulong bufferSize, ulong width, ulong height)
            : this(pixelFormat, (int)width, (int)height)
        {
            Marshal.Copy(buffer, Pixels, 0, (int)Math.Min(bufferSize, (ulong)Pixels.Length));
        }

        private Image(PixelFormatName pixelFormat, int width, int height)
        {
            format = pixelFormat;
            this.width = width;
            this.height = height;
            Pixels = new byte[width * height * new PixelFormat(pixelFormat).BytesPerPixel];
            handle = GCHandle.Alloc(Pixels, GCHandleType.Pinned);
        }

        ~Image()
        {
            handle.Free();
        }

        internal PixelFormatName Format
        {
            get { return format; }
        }

        internal int Stride
        {
            get { return width * new PixelFormat(format).BytesPerPixel; }
        }

        public PixelFormat PixelFormat()
        {
            return new PixelFormat(format);
        }

        public ulong Width()
        {
            return (ulong)width;
        }

        public ulong Height()
        {
            return (ulong)height;
        }

        public IntPtr Data()
        {
            return handle.AddrOfPinnedObject();
        }

        /// <summary>Channel offsets of R, G, B (all 0 for Mono8) and the alpha offset (-1: none).</summary>
        private static int[] Layout(PixelFormatName name)
        {
            switch (name)
            {
                case PixelFormatName.RGB8:
                    return new[] { 0, 1, 2, -1 };
                case PixelFormatName.BGR8:
                    return new[] { 2, 1, 0, -1 };
                case PixelFormatName.BGRa8:
                    return new[] { 2, 1, 0, 3 };
                default:
                    return new[] { 0, 0, 0, -1 };
            }
        }

        public Image ConvertTo(PixelFormatName target)
        {
            var result = new Image(target, width, height);
            int[] from = Layout(format), to = Layout(target);
            int inBpp = PixelFormat().BytesPerPixel, outBpp = result.PixelFormat().BytesPerPixel;
            for (int i = 0, o = 0; i < Pixels.Length; i += inBpp, o += outBpp)
            {
                if (target == PixelFormatName.Mono8)
                {
                    result.Pixels[o] = (byte)((Pixels[i + from[0]] + Pixels[i + from[1]] + Pixels[i + from[2]]) / 3);
                    continue;
                }
                for (int c = 0; c < 3; c++)
                {
                    result.Pixels[o + to[c]] = Pixels[i + from[c]];
                }
                if (to[3] >= 0)
                {
                    result.Pixels[o + to[3]] = from[3] >= 0 ? Pixels[i + from[3]] : (byte)255;
                }
            }
            return result;
        }
    }

    public class ImageTransformer
    {
        public void MirrorUpDownInPlace(Image image)
        {
            int stride = image.Stride, rows = (int)image.Height();
            var row = new byte[stride];
            for (int top = 0, bottom = rows - 1; top < bottom; top++, bottom--)
            {
                System.Buffer.BlockCopy(image.Pixels, top * stride, row, 0, stride);
                System.Buffer.BlockCopy(image.Pixels, bottom * stride, image.Pixels, top * stride, stride);
                System.Buffer.BlockCopy(row, 0, image.Pixels, bottom * stride, stride);
            }
        }
    }

    /// <summary>A hot pixel is brighter in every colour than both horizontal neighbours by more than a quarter of the range.</summary>
    public class HotpixelCorrection
    {
        private const int Margin = 64;

        public List<Point2D> Detect(Image image)
        {
            var hot = new List<Point2D>();
            int bpp = image.PixelFormat().BytesPerPixel, width = (int)image.Width(), stride = image.Stride;
            int channels = Math.Min(bpp, 3);
            for (int y = 0; y < (int)image.Height(); y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int o = y * stride + x * bpp;
                    bool isHot = true;
                    for (int c = 0; c < channels && isHot; c++)
                    {
                        isHot = image.Pixels[o + c] > image.Pixels[o - bpp + c] + Margin && image.Pixels[o + c] > image.Pixels[o + bpp + c] + Margin;
                    }
                    if (isHot)
                    {
                        hot.Add(new Point2D { x = x, y = y });
                    }
                }
            }
            return hot;
        }

        public Image Correct(Image image, List<Point2D> hotPixels)
        {
            var result = image.ConvertTo(image.Format);
            int bpp = image.PixelFormat().BytesPerPixel, stride = image.Stride;
            foreach (var p in hotPixels)
            {
                int o = p.y * stride + p.x * bpp;
                for (int c = 0; c < Math.Min(bpp, 3); c++)
                {
                    result.Pixels[o + c] = (byte)((image.Pixels[o - bpp + c] + image.Pixels[o + bpp + c]) / 2);
                }
            }
            return result;
        }
    }
}

// Stands in for WriteableBitmapEx (not served): filling a WriteableBitmap from raw pixel bytes and clearing it.
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Copies count bytes of raw pixels, from offset in the buffer, to the start of the bitmap.
        /// </summary>
        public static WriteableBitmap FromByteArray(this WriteableBitmap bmp, byte[] buffer, int offset, int count)
        {
            bmp.Lock();
            try
            {
                int size = bmp.BackBufferStride * bmp.PixelHeight;
                int length = Math.Min(Math.Min(count, buffer.Length - offset), size);
                if (length > 0)
                {
                    Marshal.Copy(buffer, offset, bmp.BackBuffer, length);
                }
                bmp.AddDirtyRect(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight));
            }
            finally
            {
                bmp.Unlock();
            }
            return bmp;
        }

        /// <summary>
        /// Copies the whole buffer of raw pixels to the start of the bitmap.
        /// </summary>
        public static WriteableBitmap FromByteArray(this WriteableBitmap bmp, byte[] buffer)
        {
            return bmp.FromByteArray(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sets every pixel to zero.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp)
        {
            bmp.Lock();
            try
            {
                int size = bmp.BackBufferStride * bmp.PixelHeight;
                Marshal.Copy(new byte[size], 0, bmp.BackBuffer, size);
                bmp.AddDirtyRect(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight));
            }
            finally
            {
                bmp.Unlock();
            }
        }
    }
}

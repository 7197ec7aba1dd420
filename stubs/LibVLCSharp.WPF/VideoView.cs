// Stands in for LibVLCSharp.WPF's VideoView (not served): a control holding a native child window that the
// LibVLCSharp media player (the served package) draws its video into.
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    public class VideoView : ContentControl
    {
        private readonly VideoHost host = new VideoHost();
        private MediaPlayer mediaPlayer;

        public VideoView()
        {
            Content = host;
            host.HandleCreated += Attach;
        }

        /// <summary>
        /// The player whose video is shown here.
        /// </summary>
        public MediaPlayer MediaPlayer
        {
            get { return mediaPlayer; }
            set
            {
                if (mediaPlayer != null && mediaPlayer != value)
                {
                    mediaPlayer.Hwnd = IntPtr.Zero;
                }
                mediaPlayer = value;
                Attach();
            }
        }

        private void Attach()
        {
            if (mediaPlayer != null && host.Handle != IntPtr.Zero)
            {
                mediaPlayer.Hwnd = host.Handle;
            }
        }

        private class VideoHost : HwndHost
        {
            private const int WS_CHILD = 0x40000000;
            private const int WS_VISIBLE = 0x10000000;
            private const int WS_CLIPCHILDREN = 0x02000000;

            public event Action HandleCreated;

            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                var handle = CreateWindowEx(0, "static", string.Empty, WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN,
                    0, 0, 1, 1, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                var created = new HandleRef(this, handle);
                Dispatcher.BeginInvoke(new Action(() => HandleCreated?.Invoke()));
                return created;
            }

            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                DestroyWindow(hwnd.Handle);
            }

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style,
                int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

            [DllImport("user32.dll", SetLastError = true)]
            private static extern bool DestroyWindow(IntPtr hwnd);
        }
    }
}

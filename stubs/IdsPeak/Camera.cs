// Stands in for an IDS USB3 camera and the IDS peak SDK's device and data stream (peak.core): one simulated
// camera with its node map and two user sets; once acquisition runs it fills the queued buffers with a synthetic
// fundus frame at the set frame rate, its brightness following exposure, gains, gamma and black level.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using peak.core.nodes;

namespace peak.core
{
    public enum DeviceAccessType
    {
        ReadOnly,
        Control,
        Exclusive
    }

    public enum AcquisitionStopMode
    {
        Default,
        Kill
    }

    public enum DataStreamFlushMode
    {
        DiscardAll,
        AllToInputPool,
        UnqueuedToInputPool
    }

    internal class Camera
    {
        internal static readonly Camera Attached = new Camera();

        internal bool IsOpen;
        internal bool Streaming;
        internal readonly NodeMap Nodes = new NodeMap();
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> userSets = new Dictionary<string, List<KeyValuePair<string, string>>>();
        private readonly List<KeyValuePair<string, string>> factory;

        private Camera()
        {
            var n = Nodes;
            n.Add("TLParamsLocked", new IntegerNode { Min = 0, Max = 1, Volatile = true });
            n.Add("PixelFormat", new EnumerationNode("BGR8", "RGB8", "BGRa8", "Mono8") { LockedWhileStreaming = true });
            n.Add("Width", new IntegerNode { Min = 16, Max = 2048, LockedWhileStreaming = true }).SetValue(2048);
            n.Add("Height", new IntegerNode { Min = 16, Max = 1536, LockedWhileStreaming = true }).SetValue(1536);
            n.Add("OffsetX", new IntegerNode { Min = 0, Max = 2032 });
            n.Add("OffsetY", new IntegerNode { Min = 0, Max = 1520 });
            n.Add("BinningHorizontal", new IntegerNode { Min = 1, Max = 2, LockedWhileStreaming = true }).SetValue(1);
            n.Add("BinningVertical", new IntegerNode { Min = 1, Max = 2, LockedWhileStreaming = true }).SetValue(1);
            // ReverseX, ReverseY, the offsets, binning, LUTEnable and the auto modes are only
            // stored here: Expose never reads them, whereas the real camera mirrors, crops, bins
            // and adjusts its frames by them.
            n.Add("ReverseX", new BooleanNode());
            n.Add("ReverseY", new BooleanNode());
            n.Add("AcquisitionFrameRate", new FloatNode { Min = 1, Max = 30, Default = 10 });
            n.Add("ExposureAuto", new EnumerationNode("Off", "Continuous"));
            n.Add("ExposureTime", new FloatNode { Min = 28, Max = 1000000, Default = 40000 });
            var gainSelector = n.Add("GainSelector", new EnumerationNode("AnalogAll", "DigitalAll", "DigitalRed", "DigitalGreen", "DigitalBlue"));
            n.Add("Gain", new FloatNode { Min = 1, Max = 4, Default = 1, Selector = gainSelector });
            n.Add("GainAuto", new EnumerationNode("Off", "Once", "Continuous"));
            n.Add("LUTEnable", new BooleanNode());
            n.Add("Gamma", new FloatNode { Min = 0.3, Max = 3, Default = 1 });
            n.Add("BlackLevel", new FloatNode { Min = 0, Max = 255, Default = 0 });
            n.Add("BrightnessAutoPercentile", new FloatNode { Min = 0, Max = 100, Default = 50 });
            n.Add("BrightnessAutoTarget", new IntegerNode { Min = 0, Max = 255 }).SetValue(128);
            n.Add("BrightnessAutoTargetTolerance", new IntegerNode { Min = 0, Max = 32 }).SetValue(3);
            // The link speed is a fixed value in this stub rather than one reported by the actual
            // connection.
            n.Add("DeviceLinkSpeed", new IntegerNode { Computed = () => 500000000, ReadOnly = true });
            n.Add("PayloadSize", new IntegerNode { Computed = () => Width * Height * BytesPerPixel(Format), ReadOnly = true });
            var userSetSelector = n.Add("UserSetSelector", new EnumerationNode("Default", "UserSet0", "UserSet1") { Volatile = true });
            n.Add("UserSetLoad", new CommandNode { Action = () => LoadUserSet(userSetSelector.CurrentEntry().SymbolicValue()) });
            n.Add("UserSetSave", new CommandNode { Action = () => SaveUserSet(userSetSelector.CurrentEntry().SymbolicValue()) });
            n.Add("AcquisitionStart", new CommandNode { Action = () => Streaming = true });
            n.Add("AcquisitionStop", new CommandNode { Action = () => Streaming = false });
            factory = Nodes.Snapshot();
        }

        internal long Width
        {
            get { return Nodes.FindNode<IntegerNode>("Width").Value(); }
        }

        internal long Height
        {
            get { return Nodes.FindNode<IntegerNode>("Height").Value(); }
        }

        internal string Format
        {
            get { return Nodes.FindNode<EnumerationNode>("PixelFormat").CurrentEntry().SymbolicValue(); }
        }

        internal static int BytesPerPixel(string format)
        {
            return format == "Mono8" ? 1 : format == "BGRa8" ? 4 : 3;
        }

        private void LoadUserSet(string set)
        {
            List<KeyValuePair<string, string>> lines;
            Nodes.Apply(userSets.TryGetValue(set, out lines) ? lines : factory);
        }

        private void SaveUserSet(string set)
        {
            if (set == "Default")
            {
                throw new InvalidOperationException("The Default user set is read-only");
            }
            userSets[set] = Nodes.Snapshot();
        }

        internal Device Open()
        {
            lock (this)
            {
                if (IsOpen)
                {
                    throw new InvalidOperationException("The camera is already open");
                }
                IsOpen = true;
                return new Device(this);
            }
        }

        private double Gain(string selector)
        {
            return Nodes.FindNode<FloatNode>("Gain").ValueAt(selector);
        }

        /// <summary>Fills the buffer with frame number <paramref name="index"/>: a bright disc, red over green over blue, and a moving bar.</summary>
        internal void Expose(Buffer buffer, long index)
        {
            int width = (int)Width, height = (int)Height;
            string format = Format;
            int bpp = BytesPerPixel(format);
            double common = Nodes.FindNode<FloatNode>("ExposureTime").Value() / 40000.0 * Gain("AnalogAll") * Gain("DigitalAll");
            double gamma = Nodes.FindNode<FloatNode>("Gamma").Value();
            double black = Nodes.FindNode<FloatNode>("BlackLevel").Value();
            var lut = new byte[3][];
            double[] tint = { 0.9 * Gain("DigitalRed"), 0.5 * Gain("DigitalGreen"), 0.25 * Gain("DigitalBlue") };
            for (int c = 0; c < 3; c++)
            {
                lut[c] = new byte[256];
                for (int v = 0; v < 256; v++)
                {
                    double level = Math.Pow(v / 255.0, 1.0 / gamma) * 255.0 * common * tint[c] + black;
                    lut[c][v] = (byte)Math.Max(0, Math.Min(255, level));
                }
            }
            int[] order = format == "RGB8" ? new[] { 0, 1, 2 } : new[] { 2, 1, 0 };
            var row = new byte[width * bpp];
            int bar = (int)(index * 16 % width);
            double cx = width / 2.0, cy = height / 2.0, radius = Math.Min(width, height) / 2.0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double d = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) / radius;
                    int v = x >= bar && x < bar + 8 ? 255 : d >= 1 ? 0 : (int)(255 * (1 - d * d));
                    int o = x * bpp;
                    if (bpp == 1)
                    {
                        row[o] = lut[1][v];
                        continue;
                    }
                    for (int c = 0; c < 3; c++)
                    {
                        row[o + c] = lut[order[c]][v];
                    }
                    if (bpp == 4)
                    {
                        row[o + 3] = 255;
                    }
                }
                Marshal.Copy(row, 0, buffer.BasePtr() + y * row.Length, row.Length);
            }
            buffer.Filled(format, width, height, (ulong)(row.Length * height));
        }
    }

    public class Device : IDisposable
    {
        private readonly Camera camera;
        private DataStream stream;

        internal Device(Camera camera)
        {
            this.camera = camera;
        }

        public RemoteDevice RemoteDevice()
        {
            return new RemoteDevice(camera.Nodes);
        }

        public IList<DataStreamDescriptor> DataStreams()
        {
            return new List<DataStreamDescriptor> { new DataStreamDescriptor(this) };
        }

        internal DataStream OpenStream()
        {
            stream = new DataStream(camera);
            return stream;
        }

        public void Dispose()
        {
            if (stream != null && stream.IsGrabbing())
            {
                stream.StopAcquisition(AcquisitionStopMode.Kill);
            }
            camera.Streaming = false;
            camera.IsOpen = false;
        }
    }

    public class RemoteDevice
    {
        private readonly NodeMap nodeMap;

        internal RemoteDevice(NodeMap nodeMap)
        {
            this.nodeMap = nodeMap;
        }

        public IList<NodeMap> NodeMaps()
        {
            return new List<NodeMap> { nodeMap };
        }
    }

    public class DataStreamDescriptor
    {
        private readonly Device device;

        internal DataStreamDescriptor(Device device)
        {
            this.device = device;
        }

        public DataStream OpenDataStream()
        {
            return device.OpenStream();
        }
    }

    public class Buffer
    {
        private readonly byte[] memory;
        private readonly GCHandle handle;
        private ulong pixelFormat, width, height, size;

        internal Buffer(ulong size)
        {
            memory = new byte[size];
            handle = GCHandle.Alloc(memory, GCHandleType.Pinned);
        }

        ~Buffer()
        {
            handle.Free();
        }

        internal ulong Capacity
        {
            get { return (ulong)memory.Length; }
        }

        internal void Filled(string format, int frameWidth, int frameHeight, ulong bytes)
        {
            pixelFormat = (ulong)(ipl.PixelFormatName)Enum.Parse(typeof(ipl.PixelFormatName), format);
            width = (ulong)frameWidth;
            height = (ulong)frameHeight;
            size = bytes;
        }

        public IntPtr BasePtr()
        {
            return handle.AddrOfPinnedObject();
        }

        public ulong PixelFormat()
        {
            return pixelFormat;
        }

        public ulong Size()
        {
            return size;
        }

        public ulong Width()
        {
            return width;
        }

        public ulong Height()
        {
            return height;
        }
    }

    public class DataStream
    {
        private readonly Camera camera;
        private readonly List<Buffer> announced = new List<Buffer>();
        private readonly Queue<Buffer> input = new Queue<Buffer>();
        private readonly Queue<Buffer> output = new Queue<Buffer>();
        private bool grabbing;
        private int waiting;
        private int kills;
        private long frames;

        internal DataStream(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Fixed at 3 in this stub; the real stream reports its own minimum.
        /// </summary>
        public uint NumBuffersAnnouncedMinRequired()
        {
            return 3;
        }

        /// <summary>
        /// The userPtr argument is dropped here, while the real call attaches it to the buffer as
        /// user data.
        /// </summary>
        public Buffer AllocAndAnnounceBuffer(ulong size, IntPtr userPtr)
        {
            lock (this)
            {
                var buffer = new Buffer(size);
                announced.Add(buffer);
                return buffer;
            }
        }

        public IList<Buffer> AnnouncedBuffers()
        {
            lock (this)
            {
                return announced.ToList();
            }
        }

        public void RevokeBuffer(Buffer buffer)
        {
            lock (this)
            {
                announced.Remove(buffer);
            }
        }

        public void QueueBuffer(Buffer buffer)
        {
            lock (this)
            {
                if (announced.Contains(buffer))
                {
                    input.Enqueue(buffer);
                }
            }
        }

        /// <summary>
        /// The mode is ignored, and every mode empties both queues, unlike GenTL, where only
        /// DiscardAll discards buffers and the other modes put buffers back into the input pool for
        /// reuse.
        /// </summary>
        public void Flush(DataStreamFlushMode mode)
        {
            lock (this)
            {
                input.Clear();
                output.Clear();
            }
        }

        public bool IsGrabbing()
        {
            return grabbing;
        }

        public void StartAcquisition()
        {
            lock (this)
            {
                if (grabbing)
                {
                    return;
                }
                grabbing = true;
            }
            new Thread(Produce) { IsBackground = true, Name = "peak stand-in camera" }.Start();
        }

        public void StopAcquisition()
        {
            StopAcquisition(AcquisitionStopMode.Default);
        }

        /// <summary>
        /// The stop mode is ignored, so Default and Kill act alike here, whereas in GenTL Kill
        /// stops at once and aborts the current transfer, and Default lets a buffer being filled
        /// complete.
        /// </summary>
        public void StopAcquisition(AcquisitionStopMode mode)
        {
            lock (this)
            {
                grabbing = false;
                kills = waiting;
                Monitor.PulseAll(this);
            }
        }

        public void KillWait()
        {
            lock (this)
            {
                kills = Math.Max(kills, Math.Min(1, waiting));
                Monitor.PulseAll(this);
            }
        }

        public Buffer WaitForFinishedBuffer(ulong timeoutMs)
        {
            lock (this)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                waiting++;
                try
                {
                    while (output.Count == 0)
                    {
                        if (kills > 0)
                        {
                            kills--;
                            throw new OperationCanceledException("Wait aborted");
                        }
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            throw new TimeoutException("No finished buffer within " + timeoutMs + " ms");
                        }
                        Monitor.Wait(this, left);
                    }
                    return output.Dequeue();
                }
                finally
                {
                    waiting--;
                }
            }
        }

        private void Produce()
        {
            while (grabbing)
            {
                Thread.Sleep((int)(1000 / camera.Nodes.FindNode<FloatNode>("AcquisitionFrameRate").Value()));
                Buffer buffer = null;
                lock (this)
                {
                    if (grabbing && camera.Streaming && input.Count > 0 && input.Peek().Capacity >= (ulong)camera.Nodes.FindNode<IntegerNode>("PayloadSize").Value())
                    {
                        buffer = input.Dequeue();
                    }
                }
                if (buffer == null)
                {
                    continue;
                }
                camera.Expose(buffer, frames++);
                lock (this)
                {
                    output.Enqueue(buffer);
                    Monitor.PulseAll(this);
                }
            }
        }
    }
}

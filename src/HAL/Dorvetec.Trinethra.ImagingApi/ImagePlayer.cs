/*
 * Base class for a live imaging player built on a sensor, a peripheral and two native
 * image-processing libraries. It declares P/Invoke entry points for live masking, sharpness and
 * processing, and for enhancement, HDR, resize, noise and haze filtering, each returning a
 * ResponseCode or an Error. Derived players implement open, play, capture, stop and the settings
 * hooks, share lockObject and the protected buffers, and report outward through the public Action
 * callbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.ImagingApi {
  /// <summary>
  /// WIDTH is set to 1, the same value as BRIGHTNESS, and FOCUS to 3, so DEVICE_CONNECT is 2 and
  /// the motor moves are 4 and 5; a switch cannot hold both BRIGHTNESS and WIDTH.
  /// </summary>
  public enum PlayerPRM {
    MOTOR_INIT = 0,
    BRIGHTNESS,
    DEVICE_CONNECT,
    WIDTH = 1,
    FOCUS = 3,
    MOTOR_MOVE_NEGATIVE,
    MOTOR_MOVE_POSITIVE
  };

  public abstract class ImagePlayer : IDisposable {
    /// <summary>
    /// A native library is located on the first call to one of its entry points, so a missing DLL
    /// surfaces as DllNotFoundException at that call, not when the class loads.
    /// </summary>
    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_Init")]
    protected static extern ResponseCode Init(Products prodId, int width, int height, byte[] maskImage, Roi[] MaskParams);

    [DllImport(@"Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_Init_Ultima")]
    protected static extern ResponseCode Init_Ultima(Products prodId, int width, int height, byte[] maskImage, byte[] corneaMask, Roi[] MaskParams);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_Exit")]
    protected static extern ResponseCode Exit();

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_SetMaskParams")]
    protected static extern ResponseCode SetMaskParms(Roi maskParams);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_GetSharpness")]
    protected static extern ResponseCode GetSharpness(byte[] imageBuf, out double sharpness, Roi[] ImageResizeROI,
      Roi[] lensArtifactMask, ImageTypes mode);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_ProcessImage")]
    protected static extern ResponseCode ProcessImage(byte[] imageBuf, byte[] outBuf, ImageTypes mode, Roi[] zoom);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_ProcessImage_NeoHD")]
    protected static extern ResponseCode ProcessImage_NeoHD(byte[] imageBuf, byte[] outBuf, ImageTypes mode, Roi[] zoom);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_ShiftNMask")]
    protected static extern ResponseCode ShiftAndMask(byte[] imageBuf);
    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_ShiftNMask_Ultima")]
    protected static extern ResponseCode ShiftAndMask_Ultima(byte[] imageBuf, ImageTypes mode);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_UpdateGammaParameters")]
    protected static extern ResponseCode UpdateGammaParams(double red, double green, double blue);

    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_GetLastError")]
    protected static extern Error GetPreviousError();

    /// <summary>
    /// Unlike its neighbours, this returns an Error code directly rather than a ResponseCode.
    /// </summary>
    [DllImport("Dorvetec.Trinethra.LiveModeProcessing.dll", EntryPoint = "LiveModeProcessing_ApplyMask")]
    protected static extern Error ApplyMask(byte[] imageBuf, byte[] maskBuf);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_Init")]
    protected static extern ResponseCode InitEnhancement(Products prodId, int width, int height, int oWidth, int oHeight, byte[] maskImage, byte[] vignetMask, Roi[] MaskParams);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_Init_Ultima")]
    protected static extern ResponseCode InitEnhancement_Ultima(Products prodId, int width, int height, int oWidth, int oHeight, byte[] maskImage, byte[] vignetMask, byte[] corneaMask, Roi[] MaskParams);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_ApplyEnhancement")]
    protected static extern ResponseCode ApplyEnhancement(byte[] pInImage, byte[] pOutImage, ImageTypes imageType, Roi[] zoom);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_GetLastError")]
    protected static extern Error GetPreviousErrorEnhancement();

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_CreateHDR")]
    protected static extern ResponseCode CreateHdrImage(byte[] darkImage, byte[] brightImage, byte[] outputImage, ImageTypes operatingMode);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_Exit")]
    protected static extern ResponseCode ExitEnhancement();

    /// <summary>
    /// This four-argument extern shares its name with the virtual five-argument ResizeImage below;
    /// overload resolution picks between them by argument count and types.
    /// </summary>
    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_ResizeImage")]
    protected static extern ResponseCode ResizeImage(byte[] inputImage, int width, int height, byte[] resizedImage);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_ApplyMask")]
    protected static extern ResponseCode ApplyMask_NHD(byte[] inputImage, byte[] mask, bool isIRImage);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_SetMask")]
    protected static extern ResponseCode SetCaptureMask(Products prodId, ImageTypes imageType, byte[] mask, int width, int height);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_NoiseClear")]
    protected static extern ResponseCode NoiseClear(byte[] inputImage, byte[] outputImage, int filterSize);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_HazeRemoval")]
    protected static extern ResponseCode HazeRemoval(byte[] inputImage, byte[] outputImage);

    [DllImport("ImageEnhancement.dll", EntryPoint = "ImageEnhancement_HazeRemoval20")]
    protected static extern ResponseCode HazeRemoval20(byte[] inputImage, byte[] outputImage);

    /// <summary>
    /// Codes from the two GetLastError entry points; zero means no error and every failure code is
    /// negative.
    /// </summary>
    protected enum Error {
      NO_ERROR = 0,
      INVALID_INPUTS = -1,
      INVALID_CALLSEQUENCE = -2,
      NOT_SUPPORTED = -3,
      ALLOC_FAILED = -4,
      DETECTION_FAILED = -5
    }

    /// <summary>
    /// Only 1 equals SUCCESS, so a caller comparing against SUCCESS treats any other returned
    /// integer as not successful.
    /// </summary>
    protected enum ResponseCode {
      SUCCESS = 1,
      FAILED = 0
    }

    protected int playerMode;

    /// <summary>
    /// The base constructor creates only lockObject, so this queue, the scheduler, the token and
    /// its source stay null until a derived class sets them.
    /// </summary>
    protected BlockingCollection<byte[]> liveBuffer;
    protected TaskScheduler processTask;
    protected CancellationToken token;
    protected CancellationTokenSource tokenSource;
    protected bool isCaptureFrame = false;

    /// <summary>
    /// These are also left null here; a derived player assigns the sensor, peripheral and timer it
    /// uses.
    /// </summary>
    protected ISensor sensor;
    protected IPeripheral peripheral;
    protected System.Timers.Timer pollingTimer;
    /// <summary>
    /// Default sequential layout keeps the four ints in this order when Roi arrays are marshalled
    /// to native code, so the fields must not be reordered.
    /// </summary>
    protected struct Roi {
      public int xOffset;
      public int yOffset;
      public int width;
      public int height;
    }
    protected object lockObject;
    public DeviceModel DeviceDetails { get; set; }
    protected Bitmap irImage = null;

    private string laterality = "L";

    /// <summary>
    /// Each Action stays null until a consumer assigns it, so invoking one while unassigned throws
    /// NullReferenceException.
    /// </summary>
    public Action<byte[], byte[], bool, double> DisplayFrame;
    public Action<object[]> UpdateStatusToUI;
    public Action<int> DeviceNotification;
    public Action<int> DeviceNotificationUpdate;

    /// <summary>
    /// Virtual, so a derived player may override it; the base only stores the flag, which starts
    /// false.
    /// </summary>
    public virtual bool StartSharpnessMeter {
      get {
        return startShapnessMeter;
      }
      set {
        startShapnessMeter = value;
      }
    }

    private bool startShapnessMeter = false;
    /// <summary>
    /// The base version stores a flag that starts false; UniformityIRCheck below works the same
    /// way.
    /// </summary>
    public virtual bool UniformityFlashCheck {
      get {
        return uniformityflashcheck;
      }

      set {
        uniformityflashcheck = value;
      }
    }


    private bool uniformityflashcheck = false;
    public System.Drawing.Imaging.PropertyItem prop = null;

    private bool uniformityircheck = false;


    public virtual bool UniformityIRCheck {
      get {
        return uniformityircheck;
      }

      set {
        uniformityircheck = value;
      }
    }

    //Update Flash and IR brightness values
    public Action<double[]> UpdateAverageInt;
    /// <summary>
    /// Nullable, so a null intensity can be passed along as well as a number.
    /// </summary>
    public Action<double?> UpdateAverageIntensityForLA;
    public virtual bool IsMouseEnter { get; set; }
    public Rectangle ROI = new Rectangle();

    public int PreviewTime { get; set; }

    private double autoGain;
    public virtual double AutoGain
    {
      get
      {
        return autoGain;
      }

      set
      {
        autoGain = value;
      }
    }

   

    public virtual string Laterality {
      get { return laterality; }
      set { laterality = value; }
    }

    public virtual CaptureModes CaptureMode { get; set; }
    public virtual ImageTypes ImageType { get; set; }
    public virtual int StitchingIndex { get; set; }
    public virtual bool IsZoom { get; set; }
    public virtual bool IsAutoFocusMode { get; set; }
    public bool SavePosteriorIR { get; set; }
    public bool SaveAnteriorIR { get; set; }

    private bool isVideoCaptureMode = false;
    public bool IsVideoCaptureMode {
      get {
        return isVideoCaptureMode;
      }
      set {
        isVideoCaptureMode = value;
      }
    }

    /// <summary>
    /// lockObject is created before any derived constructor body runs, so subclasses can lock on it
    /// from their own constructors.
    /// </summary>
    public ImagePlayer() {
      lockObject = new object();
    }

    public abstract int Open();
    public abstract void Stop();
    public abstract int Close();
    public abstract void Play();
    public abstract void Capture();
    public abstract void Resume();
    protected abstract void ProcessLive();
    /// <summary>
    /// The signature matches ElapsedEventHandler, so it can be attached to pollingTimer.Elapsed,
    /// which System.Timers.Timer raises on a thread-pool thread unless a SynchronizingObject is
    /// set; the base does nothing.
    /// </summary>
    protected virtual void UpdatePollingResults(Object sender, ElapsedEventArgs e) {

    }

    /// <summary>
    /// Empty in the base, so calling it has no effect unless a derived class overrides it.
    /// </summary>
    protected virtual void InitBuffers() {
    
    }
    protected abstract void ApplyCaptureSettings();
    protected abstract void ApplyLiveSettings();
    /// <summary>
    /// Settings can be written by string key or by PlayerPRM, but read back only by string key.
    /// </summary>
    public abstract int Set(string key, object value);
    public abstract int Set(PlayerPRM key, object value);
    public abstract int Get(string key, out object value);

    /// <summary>
    /// Shuts down the live-processing library, then the enhancement library, discarding both return
    /// codes; an override that skips base.Dispose never calls either exit.
    /// </summary>
    public virtual void Dispose() {
      Exit();
      ExitEnhancement();
    }

    /// <summary>
    /// Returns null in the base, so callers get no image unless a derived player overrides it.
    /// </summary>
    public virtual byte[] ResizeImage(byte[] inputImg , int inputImgWidth, int inputImgHeight, int outputImgWidth, int outputImgHeight) {
      return null;
    }
  }
}

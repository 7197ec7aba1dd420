/*
 * Defines the camera sensor contract and the parameter keys it uses. Callers connect, start, pause
 * or stop acquisition and pull frames of a caller-chosen type through GetFrame. Settings go
 * through Set and Get, keyed by SensorPRM with untyped object values, and the sensor raises two
 * events.
 */
using System;

namespace Dorvetec.Trinethra.ImagingApi {
  /// <summary>
  /// Many names near the end are aliases that reuse an earlier value, so a switch cannot list both
  /// a name and its alias, and ToString on a shared value may yield either name.
  /// </summary>
  public enum SensorPRM {
    FRAME_RATE = 0,
    EXPOSURE,
    ANALOG_GAIN,
    RED_GAIN,
    GREEN_GAIN,
    BLUE_GAIN,
    SHUTTER_SPEED,
    ENABLE_HOT_PIXEL_CORRECTION,
    ENABLE_DEAD_PIXEL_CORRECTION,
    PIXEL_CLOCK,
    GAIN_BOOST,
    SW_TRIGGER_MODE,
    HW_TRIGGER_MODE,
    CONTINUOUS_TRIGGER_MODE,
    FLASH_CONSTANT_LOW,
    FLASH_CONSTANT_HIGH,
    FLASH_TRIG_HIGH,
    FLASH_TRIG_LOW,
    GPIO_OUT,//Filter Wheel
    BRIGHTNESS,
    WIDTH,
    HEIGHT,
    /// <summary>
    /// The explicit 23 skips 22 after HEIGHT, which is 21; the members after it continue from 23,
    /// so BLACK_LEVEL is 60.
    /// </summary>
    X_OFFSET = 23,
    Y_OFFSET,
    BINNING,
    HUE,
    GAMMA,
    SATURATION,
    TRIGGER_PIN,
    TRIGGER_DELAY,
    BUS_SPEED,
    FLASH_DELAY_DURATION,
    APPLYSETTINGS,
    RECONFIGURE_CAMERA,
    SEQUENCER,
    TEMP_BINNING,
    START_LIVE,
    AUTO_GAIN,
    CLEAR_CAMERA_MEMORY,
    ZOOM,
    CAPTURE_MODE,
    CORNEA_FLASH_CONSTANT_LOW,
    CORNEA_FLASH_CONSTANT_HIGH,
    SHUTTERMODE_GLOBAL,
    EXPOSURE_RANGE,
    GPIO_OUT_CLASSIC,
    SET_COLOR_CONVERSION,
    SHUTTERMODE_ROLLING,
    TRIGGER_PIN_CLASSIC,
    COLOR_CORRECTION,
    GAMMA_VALUE,
    THROUGH_PUT,
    DEVICE_RESET,
    LOAD_USER_SET,
    SAVE_USER_SET,
    DIGITAL_GAIN,
    PERCENTILE,
    TARGET,
    TOLERANCE,
    BLACK_LEVEL,
    /// <summary>
    /// From here every member is an alias with no value of its own; for example BitsPerPixel equals
    /// USB_SPEED, which equals BUS_SPEED, so all three are 31.
    /// </summary>
    USB_SPEED = BUS_SPEED,
    FRAMERATE = FRAME_RATE,
    DIGITAL_RED_GAIN = RED_GAIN,
    DIGITAL_GREEN_GAIN = GREEN_GAIN,
    DIGITAL_BLUE_GAIN = BLUE_GAIN,
    DIGITAL_GAIN_ALL = DIGITAL_GAIN,
    BRIGHTNESS_AUTO_PERCENTILE = PERCENTILE,
    BRIGHTNESS_AUTO_TARGET = TARGET,
    BRIGHTNESS_AUTO_TOLERANCE = TOLERANCE,
    LOAD_USERSET = LOAD_USER_SET,
    SAVE_USER_SET_2_CAMERA = SAVE_USER_SET,
    FrameRate = FRAME_RATE,
    Exposure = EXPOSURE,
    Gain = ANALOG_GAIN,
    DigitalGain = DIGITAL_GAIN,
    DigitalRed = RED_GAIN,
    DigitalGreen = GREEN_GAIN,
    DigitalBlue = BLUE_GAIN,
    Gamma = GAMMA,
    AutoGain_Percentile = PERCENTILE,
    AutoGain_Target = TARGET,
    AutoGain_Tolerance = TOLERANCE,
    AutoTargetGainCalibration = AUTO_GAIN,
    BlackLevel = BLACK_LEVEL,
    BitsPerPixel = USB_SPEED,
    SetCameraMode = LOAD_USER_SET,
    LoadSettings = SAVE_USER_SET

  };
  
  public interface ISensor {
    int Connect();
    void Disconnect();
    void StartAcquisition();
    void StopAcquisition();
    void PauseAcquisition();
    T GetFrame<T>();

    int Set(SensorPRM property, object value);
    event EventHandler OnFrameArrived;
    event EventHandler NotificationEvent;
    int Get(SensorPRM property, object param, out object value);

  }
}

using System;

namespace Dorvetec.Trinethra.ImagingApi {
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
    BLACK_LEVEL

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

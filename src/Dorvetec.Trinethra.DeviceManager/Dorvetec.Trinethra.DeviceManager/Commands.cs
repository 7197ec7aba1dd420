/*
 * Defines the command codes and frame builders for the device's command protocol. Most codes are
 * three-character strings. The instance GetCommand packs a code after a zero byte, with five
 * payload bytes, into nine bytes. The static GetCommand packs a header string, a code and a
 * payload into a fixed sixteen-byte frame using UTF-8. Members mix const, static readonly and
 * plain static fields. const values are copied into calling assemblies at compile time, so
 * changing one means rebuilding those callers. Plain static fields can be reassigned at run time
 * for every user. Several names share one string, so the receiver gets identical bytes for them.
 */
using System;
using Dorvetec.Trinethra.Loging;
using System.Text;

namespace Dorvetec.Trinethra.DeviceManager
{
    public sealed class Commands

    {
       

        public static readonly string FIRMWARE_DATA = "S20";
        public static readonly string MODE_CHANGE = "S21";

        // mode change values
        public static readonly byte MODE_CHANGE_STANDBY = 0x00;
        public static readonly byte MODE_CHANGE_NORMAL = 0x01;
        public static readonly byte MODE_CHANGE_FFA_BLUE = 0x02;
        public static readonly byte MODE_CHANGE_FFA_WHITE = 0x03;
        public static readonly byte MODE_CHANGE_DEBUG = 0xFF;
        public static readonly string APERTURE_SLIDER_CHANGE = "S22";
        public static readonly string PROBE_DROP_DATA_CLEAR = "S23";

        public static readonly string SET_IDLE_STATE_TIME = "S31";
        public static readonly string SET_LIQUID_LENS_VOLTAGE = "Q01";
        public static readonly string SET_FOCUS_LIMITS = "Q02";

        /// <summary>
        /// The capture codes differ in the third character (W, L, R, B) rather than in a digit.
        /// </summary>
        public static string POSTERIOR_CAPTURE = "CPW";
        public static string ANTERIOR_LEFT_CAPTURE = "CAL";
        public static string ANTERIOR_RIGHT_CAPTURE = "CAR";
        public static string ANTERIOR_BOTH_CAPTURE = "CAB";

        public static readonly string FLASH_WHITE = "C00";
        public static string FLASH_WHITE_SYNC = "C01";

        public static readonly string FLASH_BLUE = "C02";
        public static readonly string FLASH_BLUE_SYNC = "C03";

        /// <summary>
        /// "S00" is also SOFTWARE_RESET in HIDReports.
        /// </summary>
        public static string DEVICE_POWER = "S00";


        /// <summary>
        /// In these L groups the middle digit picks the lamp and the last digit the action: 0 off,
        /// 1 on, 2 toggle, 3 set intensity. HIDReports uses 2 for a status query instead.
        /// </summary>
        public static string POSTERIOR_WHITE_OFF = "L00";
        public static string POSTERIOR_WHITE_ON = "L01";
        public static string POSTERIOR_WHITE_TOGGLE = "L02";
        public static string POSTERIOR_WHITE_SET_INTENSITY = "L03";


        public static string POSTERIOR_IR_OFF = "L10";
        public static string POSTERIOR_IR_ON = "L11";
        public static string POSTERIOR_IR_TOGGLE = "L12";
        public static string POSTERIOR_IR_SET_INTENSITY = "L13";

        public static string DRYEYE_OFF = "L20";
        public static string DRYEYE_ON = "L21";
        public static string DRYEYE_TOGGLE = "L22";
        public static string DRYEYE_SET_INTENSITY = "L23";

        public static string ANTERIOR_WHITE_LEFT_OFF = "L30";
        public static string ANTERIOR_WHITE_LEFT_ON = "L31";
        public static string ANTERIOR_WHITE_LEFT_TOGGLE = "L32";
        public static string ANTERIOR_WHITE_LEFT_SET_INTENSITY = "L33";

        public static string ANTERIOR_WHITE_RIGHT_OFF = "L40";
        public static string ANTERIOR_WHITE_RIGHT_ON = "L41";
        public static string ANTERIOR_WHITE_RIGHT_TOGGLE = "L42";
        public static string ANTERIOR_WHITE_RIGHT_SET_INTENSITY = "L43";

        public static string ANTERIOR_IR_OFF = "L50";
        public static string ANTERIOR_IR_ON = "L51";
        public static string ANTERIOR_IR_TOGGLE = "L52";
        public static string ANTERIOR_IR_SET_INTENSITY = "L53";

        public static string ANTERIOR_WHITE_BOTH_OFF = "L60";
        public static string ANTERIOR_WHITE_BOTH_ON = "L61";
        public static string ANTERIOR_WHITE_BOTH_TOGGLE = "L62";
        public static string ANTERIOR_WHITE_BOTH_SET_INTENSITY = "L63";

        /// <summary>
        /// FFA_BLUE repeats POSTERIOR_IR's "L10" to "L13", and FFA_WHITE repeats POSTERIOR_WHITE's
        /// "L00" to "L03". Only the FFA groups add 4 (get intensity) and 5 (intensity limits).
        /// </summary>
        public static readonly string FFA_BLUE_OFF = "L10";
        public static readonly string FFA_BLUE_ON = "L11";
        public static readonly string FFA_BLUE_TOGGLE = "L12";
        public static readonly string FFA_BLUE_SET_INTENSITY = "L13";
        public static readonly string FFA_BLUE_GET_INTENSITY = "L14";
        public static readonly string FFA_BLUE_INTENSITY_LIMITS = "L15";

        public static readonly string FFA_WHITE_OFF = "L00";
        public static readonly string FFA_WHITE_ON = "L01";
        public static readonly string FFA_WHITE_TOGGLE = "L02";
        public static readonly string FFA_WHITE_SET_INTENSITY = "L03";
        public static readonly string FFA_WHITE_GET_INTENSITY = "L04";
        public static readonly string FFA_WHITE_INTENSITY_LIMITS = "L05";

        /// <summary>
        /// The fixation groups F0 to F8 use last digit 0 off, 1 on, 2 toggle, 3 set intensity, 4
        /// clear. "F00" is also FIRMWARE_VERSION below.
        /// </summary>
        public static string INTERNAL_FIXATION_C_OFF = "F00";
        public static string INTERNAL_FIXATION_C_ON = "F01";
        public static string INTERNAL_FIXATION_C_TOGGLE = "F02";
        public static string INTERNAL_FIXATION_C_SET_INTENSITY = "F03";
        public static string INTERNAL_FIXATION_C_CLEAR = "F04";

        public static string INTERNAL_FIXATION_1_OFF = "F10";
        public static string INTERNAL_FIXATION_1_ON = "F11";
        public static string INTERNAL_FIXATION_1_TOGGLE = "F12";
        public static string INTERNAL_FIXATION_1_SET_INTENSITY = "F13";
        public static string INTERNAL_FIXATION_1_CLEAR = "F14";

        public static string INTERNAL_FIXATION_3_OFF = "F20";
        public static string INTERNAL_FIXATION_3_ON = "F21";
        public static string INTERNAL_FIXATION_3_TOGGLE = "F22";
        public static string INTERNAL_FIXATION_3_SET_INTENSITY = "F23";
        public static string INTERNAL_FIXATION_3_CLEAR = "F24";

        public static string INTERNAL_FIXATION_5_OFF = "F30";
        public static string INTERNAL_FIXATION_5_ON = "F31";
        public static string INTERNAL_FIXATION_5_TOGGLE = "F32";
        public static string INTERNAL_FIXATION_5_SET_INTENSITY = "F33";
        public static string INTERNAL_FIXATION_5_CLEAR = "F34";

        public static string INTERNAL_FIXATION_6_OFF = "F40";
        public static string INTERNAL_FIXATION_6_ON = "F41";
        public static string INTERNAL_FIXATION_6_TOGGLE = "F42";
        public static string INTERNAL_FIXATION_6_SET_INTENSITY = "F43";
        public static string INTERNAL_FIXATION_6_CLEAR = "F44";

        public static string INTERNAL_FIXATION_8_OFF = "F50";
        public static string INTERNAL_FIXATION_8_ON = "F51";
        public static string INTERNAL_FIXATION_8_TOGGLE = "F52";
        public static string INTERNAL_FIXATION_8_SET_INTENSITY = "F53";
        public static string INTERNAL_FIXATION_8_CLEAR = "F54";

        public static string INTERNAL_FIXATION_9_OFF = "F60";
        public static string INTERNAL_FIXATION_9_ON = "F61";
        public static string INTERNAL_FIXATION_9_TOGGLE = "F62";
        public static string INTERNAL_FIXATION_9_SET_INTENSITY = "F63";
        public static string INTERNAL_FIXATION_9_CLEAR = "F64";

        public static string INTERNAL_FIXATION_11_OFF = "F70";
        public static string INTERNAL_FIXATION_11_ON = "F71";
        public static string INTERNAL_FIXATION_11_TOGGLE = "F72";
        public static string INTERNAL_FIXATION_11_SET_INTENSITY = "F73";
        public static string INTERNAL_FIXATION_11_CLEAR = "F74";

        public static string INTERNAL_FIXATION_12_OFF = "F80";
        public static string INTERNAL_FIXATION_12_ON = "F81";
        public static string INTERNAL_FIXATION_12_TOGGLE = "F82";
        public static string INTERNAL_FIXATION_12_SET_INTENSITY = "F83";
        public static string INTERNAL_FIXATION_12_CLEAR = "F84";

        /// <summary>
        /// With the static GetCommand, a four-character header plus a three-character code fills
        /// seven bytes, leaving exactly nine for the payload.
        /// </summary>
        public const string ULTIMA_HEADER = "3nU0";
        public const string NeoHD_HEADER = "3nN1";

        public const string BOOTLOADER_ON = "B00";
        public const string FIRMWARE_VERSION = "F00";
        public const string WATCHDOG_RESET = "X00";

        // 3000 - LED
        public const string REFRACTO_LEFT_GUIDANCE_LED_OFF = "L40";
        public const string REFRACTO_LEFT_GUIDANCE_LED_ON = "L41";
        public const string REFRACTO_LEFT_GUIDANCE_LED_GET_STATUS = "L42";

        public const string REFRACTO_RIGHT_GUIDANCE_LED_OFF = "L50";
        public const string REFRACTO_RIGHT_GUIDANCE_LED_ON = "L51";
        public const string REFRACTO_RIGHT_GUIDANCE_LED_GET_STATUS = "L52";

        public const string IR_REFRACTO_RING_OFF = "L60";
        public const string IR_REFRACTO_RING_ON = "L61";
        public const string IR_REFRACTO_RING_GET_STATUS = "L62";

        public const string REFRACTO_ACCOMODATION_LIGHT_OFF = "L70";
        public const string REFRACTO_ACCOMODATION_LIGHT_ON = "L71";
        public const string REFRACTO_ACCOMODATION_LIGHT_GET_STATUS = "L72";

        /// <summary>
        /// Here "M00" disables and "M01" enables, the reverse of HIDReports' AUTOFOCUS_MOTOR codes.
        /// </summary>
        public const string FOCUS_MOTOR_DISABLE = "M00";
        public const string FOCUS_MOTOR_ENABLE = "M01";
        public const string FOCUS_MOTOR_SET_DELAY = "M02";
        public const string FOCUS_MOTOR_MOVE = "M03";
        public const string FOCUS_MOTOR_GET_POSITION = "M04";
        public const string FOCUS_MOTOR_GET_SWITCH_STATUS = "M05";
        public const string FOCUS_MOTOR_INITIALIZE = "M06";

        public const string FLIP_MOTOR_ENABLE = "M10";
        public const string FLIP_MOTOR_DISABLE = "M11";

        public const string FOCUS_STEPPER_MOTOR_SET_DELAY = "M12";

        /// <summary>
        /// "M10" is also FLIP_MOTOR_ENABLE.
        /// </summary>
        public readonly static string FOCUS_MOTOR_APARTURE = "M10";
        public readonly static string FOCUS_MOTOR_APARTURE_MOVE = "M13";
        public const string FOCUS_MOTOR_APARTURE_GET_POSITION = "M14";


        public const string REFRACTO_SET_LIQUID_LENS_VOLTAGE = "Q00";

        public const string FOOT_PADEL_ALL_GET_STATUS = "I00";
        public const string FOOT_PADEL_CAPTURE_GET_STATUS = "I10";

        // 4000 - ADC readings

        public const string ADC_VOUT0 = "A00";
        public const string ADC_VOUT1 = "A10";
        public const string ADC_VOUT2 = "A20";
        public const string ADC_VOUT3 = "A30";
        public const string ADC_LR_IPD = "A40";
        public const string ADC_DUMMY = "A90";

        // ULTRASOUND


        public const string ULTRASOUND_TEACH_ON = "000";
        public const string ULTRASOUND_TEACH_OFF = "100";

        /// <summary>
        /// STAND_LR_GET_STATUS equals FOOT_PADEL_CAPTURE_GET_STATUS ("I10") and
        /// STAND_TRIGGER_GET_STATUS equals FOOT_PADEL_ALL_GET_STATUS ("I00"). HIDReports uses "R00"
        /// and "T00" for these stand names.
        /// </summary>
        public const string STAND_LR_GET_STATUS = "I10";
        public const string STAND_TRIGGER_GET_STATUS = "I00";
        public const string STAND_TRIGGER_LR_GET_STATUS = "I20";


        // HALL SENSOR

        public const string HALL_AF_MOTOR_POSITION = "HA0";
        public const string HALL_FLIP_MOTOR_POSITION = "HF0";

        // NV RAM 

        public const string NVRAM_SINGLE_WRITE_INTERNAL = "N03";
        /// <summary>
        /// Here the last digit means 0 bulk read, 1 bulk write, 2 single read, 3 single write, 4
        /// UID. HIDReports uses 0 single write, 1 bulk write, 2 single read, 3 bulk read.
        /// </summary>
        public const string NVRAM_BULK_WRITE_INTERNAL = "N01";
        public const string NVRAM_SINGLE_READ_INTERNAL = "N02";
        public const string NVRAM_BULK_READ_INTERNAL = "N00";
        public const string NVRAM_UID_INTERNAL = "N04";

        public const string NVRAM_SINGLE_WRITE_EXTERNAL = "N13";
        public const string NVRAM_BULK_WRITE_EXTERNAL = "N11";
        public const string NVRAM_SINGLE_READ_EXTERNAL = "N12";
        public const string NVRAM_BULK_READ_EXTERNAL = "N10";
        public const string NVRAM_UID_EXTERNAL = "N14";


        /// <summary>
        /// Byte 0 stays 0x00, bytes 1 to 3 take the first three characters of command, and bytes 4
        /// to 8 take payload[0] to payload[4]. For example, "L01" with payload {5,0,0,0,0} gives
        /// {0x00,0x4C,0x30,0x31,0x05,0,0,0,0}. A shorter command or payload throws
        /// IndexOutOfRangeException, a character above 255 throws OverflowException, and nothing is
        /// caught. Unlike the eight-byte Write_Command frame, this one starts with the extra zero
        /// byte.
        /// </summary>
        public byte[] GetCommand(string command, byte[] payload)
        {
            byte[] header = new byte[9]
            {
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00
            };

            // The loop starts at 1 so byte 0 keeps its zero.
            for (int i = 1; i < header.Length; i++)
            {
                if (i <= 3)
                {

                    header[i] = Convert.ToByte(command[i - 1]);
                }
                else
                {
                    header[i] = payload[i - 4];
                }
            }


            return header;
        }
        public static byte[] GetCommand(string header, string packet, byte[] payload)
        {
            try
            {
             
                byte[] headerData = new byte[7];
                byte[] command = new byte[16];
                // Header then packet are encoded in UTF-8: one byte per ASCII character, more for
                // others.
                headerData = Encoding.UTF8.GetBytes(header + packet);

                if (payload == null)
                {
                    // A null payload becomes nine zero bytes, the room left after a four-character
                    // header and a three-character code.
                    payload = new byte[9];
                }
                // The frame is fixed at 16 bytes: the text first, the payload right after it, and
                // any unused tail zero. If text plus payload exceed 16 bytes, BlockCopy throws
                // ArgumentException, which is logged and turned into null. For example, "3nU0"
                // plus "L01" is 7 bytes, so a payload of up to 9 bytes fits and a 10-byte one
                // gives null.
                Buffer.BlockCopy(headerData, 0, command, 0, headerData.Length);
                Buffer.BlockCopy(payload, 0, command, headerData.Length, payload.Length);
               
                return command;


            }
            catch (Exception e)
            {
                Logger.LogError("Error in get command..", e);
                // Callers get null on any failure and must check for it.
                return null;
            }
        }

    }
}

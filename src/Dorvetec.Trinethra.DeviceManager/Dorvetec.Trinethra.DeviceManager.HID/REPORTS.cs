/*
 * Holds a table of three-character command codes as public static strings. In most codes a leading
 * letter picks the group and the digits pick the unit and the action. The fields are neither const
 * nor readonly, so any code can reassign a value at run time for every caller. Some strings here
 * carry other names in Commands: for example, "L00" is POSTERIOR_FLASH_OFF here but
 * POSTERIOR_WHITE_OFF and FFA_WHITE_OFF there. What a string means therefore depends on which
 * table the caller reads it from.
 */
namespace Dorvetec.Trinethra.DeviceManager.HID
{
    public class HIDReports
    {
        public static string CAPTURE_COMMAND_ANTERIOR = "CA0";
        public static string CAPTURE_COMMAND = "CP0";

        public static string BOOTLOADER_ON = "B00";
        public static string SOFTWARE_RESET = "S00";
		public static string FIRMWARE_VERSION = "F00";

        public static string ALL_LEDS_OFF = "LO0";

		/// <summary>
		/// In every L group the middle digit picks the LED and the last digit picks the action: 0
		/// off, 1 on, 2 status query. For example, IR_ON "L11" is group 1, action 1.
		/// </summary>
		public static string IR_OFF = "L10";
        public static string IR_ON = "L11";
        public static string IR_GET_STATUS = "L12";

        public static string POSTERIOR_FLASH_OFF = "L00";
        public static string POSTERIOR_FLASH_ON = "L01";
        public static string POSTERIOR_FLASH_GET_STATUS = "L02";

        public static string ANTERIOR_LEFT_FLASH_OFF = "L20";
        public static string ANTERIOR_LEFT_FLASH_ON = "L21";
        public static string ANTERIOR_LEFT_FLASH_GET_STATUS = "L22";

        public static string ANTERIOR_RIGHT_FLASH_OFF = "L30";
        public static string ANTERIOR_RIGHT_FLASH_ON = "L31";
        public static string ANTERIOR_RIGHT_FLASH_GET_STATUS = "L32";

        public static string ANTERIOR_IR_LED_OFF = "L40";
        public static string ANTERIOR_IR_LED_ON = "L41";
        public static string ANTERIOR_IR_LED_GET_STATUS = "L42";

        public static string DRY_EYE_LED_OFF = "L50";
        public static string DRY_EYE_LED_ON = "L51";
        public static string DRY_EYE_LED_GET_STATUS = "L52";

        // 3000 - LED
        public static string REFRACTO_LEFT_GUIDANCE_LED_OFF = "L40";
        public static string REFRACTO_LEFT_GUIDANCE_LED_ON = "L41";
        public static string REFRACTO_LEFT_GUIDANCE_LED_GET_STATUS = "L42";

        public static string REFRACTO_RIGHT_GUIDANCE_LED_OFF = "L50";
        public static string REFRACTO_RIGHT_GUIDANCE_LED_ON = "L51";
        public static string REFRACTO_RIGHT_GUIDANCE_LED_GET_STATUS = "L52";

        public static string IR_REFRACTO_RING_OFF = "L60";
        public static string IR_REFRACTO_RING_ON = "L61";
        public static string IR_REFRACTO_RING_GET_STATUS = "L62";

        public static string REFRACTO_ACCOMODATION_LIGHT_OFF = "L70";
        public static string REFRACTO_ACCOMODATION_LIGHT_ON = "L71";
        public static string REFRACTO_ACCOMODATION_LIGHT_GET_STATUS = "L72";

        /// <summary>
        /// For motors the last digit 0 enables and 1 disables; Commands defines FOCUS_MOTOR_DISABLE
        /// as "M00", the opposite pairing.
        /// </summary>
        public static string AUTOFOCUS_MOTOR_ENABLE = "M00";
        public static string AUTOFOCUS_MOTOR_DISABLE = "M01";

        public static string FLIP_MOTOR_ENABLE = "M10";
        public static string FLIP_MOTOR_DISABLE = "M11";
        public static string REFRACTO_SET_LIQUID_LENS_VOLTAGE = "Q00";

        // 4000 - ADC readings

        public static string ADC_VOUT1 = "A00";
        /// <summary>
        /// ADC channels step in the middle digit from "A00" to "A50", and the last digit is always
        /// 0.
        /// </summary>
        public static string ADC_VOUT2 = "A10";
        public static string ADC_VOUT3 = "A20";
        public static string ADC_VOUT4 = "A30";
        public static string ADC_MANUAL_FOCUS = "A40";
        public static string ADC_ACCELERO_OUTPUT = "A50";

        // EEPROM

        public static string NVRAM_SINGLE_WRITE_INTERNAL = "N00";
        /// <summary>
        /// The middle digit separates the internal (0) and external (1) groups, and the last digit
        /// runs 0 to 3 as single write, bulk write, single read, bulk read. Commands orders these
        /// digits differently: "N00" there is bulk read internal.
        /// </summary>
        public static string NVRAM_BULK_WRITE_INTERNAL = "N01";
        public static string NVRAM_SINGLE_READ_INTERNAL = "N02";
        public static string NVRAM_BULK_READ_INTERNAL = "N03";

        public static string NVRAM_SINGLE_WRITE_EXTERNAL = "N10";
        public static string NVRAM_BULK_WRITE_EXTERNAL = "N11";
        public static string NVRAM_SINGLE_READ_EXTERNAL = "N12";
        public static string NVRAM_BULK_READ_EXTERNAL = "N13";

        public static string STAND_LR_GET_STATUS = "R00";
        public static string STAND_TRIGGER_GET_STATUS = "T00";

        public static string SET_DELAY = "D00";

    }
}

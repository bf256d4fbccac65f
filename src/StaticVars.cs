/*
 * Shared constants and lookup tables: UI colors, model codes, value ranges, delay unit
 * conversions, RTA band frequencies, EQ and crossover limits, byte codes for the command, get and
 * MCU groups, ADS output routing codes, and model-name tables. Derived constants are const
 * expressions built from the base constants, so changing a base value shifts every range that
 * depends on it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StaticVars {

	/// <summary>
	/// Components use Unity's 0 to 1 scale; 0.4 is about 102 out of 255. These are non-readonly
	/// static fields, so a reassignment is seen by every reader.
	/// </summary>
	public static Color UI_GRAY = new Color(0.4f, 0.4f, 0.4f, 1f);
	public static Color UI_DARK = new Color(0.133f, 0.133f, 0.133f, 1f);
	public static Color UI_BLUE = new Color(0.333f, 0.349f, 0.667f, 1f);

	/// <summary>
	/// Model codes are consecutive bytes from 0 to 4.
	/// </summary>
	public const byte cDM810 = 0;
	public const byte cDM608 = 1;
	public const byte cD6_1200 = 2;
	public const byte cD4_800 = 3;
	public const byte cD5_1300 = 4;

	public const byte cMaxPINLength = 24;
	public const byte cMaxBluetoothNameLength = 7;
	public const byte cMaxCommRetries = 5;

	/// <summary>
	/// Memory.init sizes its input and output channel lists from these two limits.
	/// </summary>
	public const byte cMaxNumInputs = 5;
	public const byte cMaxNumOutputs = 6;
	public const byte cMaxNumPresets = 4;
	public const byte cChNameMaxLength = 24;
	/// <summary>
	/// The two groups of link indices reuse the values 0 and 1, so cLink12_34Index equals
	/// cLink34_56Index. An index alone does not tell which link it names.
	/// </summary>
	public const byte cLink12_34Index = 0;
	public const byte cLink56_78Index = 1;
	public const byte cLink9_10Index = 2;
	public const byte cLink34_56Index = 0;
	public const byte cLink7_8Index = 1;
	/// <summary>
	/// These are the three values for OutputChannel.EQLinkState, which starts at
	/// cEQLinkStateLinked.
	/// </summary>
	public const byte cEQLinkStateOdd = 0;
	public const byte cEQLinkStateLinked = 1;
	public const byte cEQLinkStateEven = 2;

	/// <summary>
	/// Private conversion factors. Each mS_x value is the reciprocal of the matching x_mS speed;
	/// for example, 1 / 1.127 ≈ 0.8873 ms per foot. The per-second and per-ms speeds differ by a
	/// factor of 1000, and 1127 ft/s × 0.3048 = 343.5096 m/s.
	/// </summary>
	const float cMetersPerFeet = 0.3048f;
	const float cInchesPerFeet = 12.0f;
	const float cMetersPerInches = 0.0254f;
	const float cSpeedOfSound_feet_sec = 1127;
	const float cSpeedOfSound_meter_sec = 343.5096f;
	const float cSpeedOfSound_feet_mS = 1.127f;
	const float cSpeedOfSound_inches_mS = 13.524f;
	const float cSpeedOfSound_meter_mS = 0.3435096f;
	const float cSpeedOfSound_centimeter_mS = 34.3509600f;
	const float cSpeedOfSound_mS_feet = 0.887311455621002f;
	const float cSpeedOfSound_mS_inches = 0.0739426212850835f;
	const float cSpeedOfSound_mS_meter = 2.91112664212439f;
	const float cSpeedOfSound_mS_centimeter = 0.0291112664212439f;

	/// <summary>
	/// cInputGainRange is 12 − (−20) = 32.
	/// </summary>
	public const float cMinInputGain = -20.0f;
	public const float cMaxInputGain = 12.0f;
	public const float cInputGainRange = (cMaxInputGain - cMinInputGain);
	
	/// <summary>
	/// Each delay maximum is derived from 24 feet: 288 inches, 7.3152 meters, 731.52 centimeters
	/// and 24 / 1.127 ≈ 21.30 ms. cMaxDelay_mS_D4800 is a fixed 15 and not derived from this
	/// distance.
	/// </summary>
	public const float cMaxDelayFeet = 24.0f;
	public const float cMaxDelay_mS_D4800 = 15.0f;
	public const float cMaxDelayInches = (cMaxDelayFeet * cInchesPerFeet);
	public const float cMaxDelayMeters = (cMaxDelayFeet * cMetersPerFeet);
	public const float cMaxDelayCentimeters = (cMaxDelayFeet * cInchesPerFeet * 2.54f);
	public const float cMaxDelay_mS = (cMaxDelayFeet / cSpeedOfSound_feet_mS);

	/// <summary>
	/// cOutputLevelRange is 0 − (−48) = 48.
	/// </summary>
	public const float cMinOutputLevel = -48.0f;
	public const float cMaxOutputLevel = 0.0f;
	public const float cOutputLevelRange = (cMaxOutputLevel - cMinOutputLevel);
	/// <summary>
	/// RTAObject.initRTAData sizes its byte array from cMaxNumRTABands.
	/// </summary>
	public const int cMaxNumRTABands = 30; // can't be above the harware limit (which means that married units can't overcome that either)
	public const int cMaxNumRTABandsFromDMRTA = 120; // new sw allows for more RTA bands
	public const int cMaxNumRTAMemories = 8;
	/// <summary>
	/// There are 120 entries, equal to cMaxNumRTABandsFromDMRTA. Entry 4k holds the k-th of 30
	/// frequencies, from 25 up to 20000, and the three entries after each one are zero. For
	/// example, index 4 is 31.5 and indices 5 to 7 are 0.
	/// </summary>
	public static double[] ISOBands = new double[]
	{
		25,
		0,
		0,
		0,
		31.5,
		0,
		0,
		0,
		40.0,
		0,
		0,
		0,
		50.0,
		0,
		0,
		0,
		63.0,
		0,
		0,
		0,
		80.0,
		0,
		0,
		0,
		100.0,
		0,
		0,
		0,
		125.0,
		0,
		0,
		0,
		160.0,
		0,
		0,
		0,
		200.0,
		0,
		0,
		0,
		250.0,
		0,
		0,
		0,
		315.0,
		0,
		0,
		0,
		400.0,
		0,
		0,
		0,
		500.0,
		0,
		0,
		0,
		630.0,
		0,
		0,
		0,
		800.0,
		0,
		0,
		0,
		1000.0,
		0,
		0,
		0,
		1250.0,
		0,
		0,
		0,
		1600.0,
		0,
		0,
		0,
		2000.0,
		0,
		0,
		0,
		2500.0,
		0,
		0,
		0,
		3150.0,
		0,
		0,
		0,
		4000.0,
		0,
		0,
		0,
		5000.0,
		0,
		0,
		0,
		6300.0,
		0,
		0,
		0,
		8000.0,
		0,
		0,
		0,
		10000.0,
		0,
		0,
		0,
		12500.0,
		0,
		0,
		0,
		16000.0,
		0,
		0,
		0,
		20000.0,
		0,
		0,
		0
	};
	//===================
	// EQ BLOCK
	//===================
	public const int cMaxNumEQBands = 30;
	/// <summary>
	/// Together with cMaxNumEQBands (30, the size of each OutputChannel EQ list), these set the EQ
	/// limits. cEQGainRange, 24, is the span from cMinEQGain −12 to cMaxEQGain 12. The frequency
	/// limits 25 and 20000 match the first and last ISOBands values.
	/// </summary>
	public const float cEQMaxFreq = 20000;
	public const float cEQMinFreq = 25;
	public const float cEQGainRange = 24.0f;
	public const float cMinEQGain = -12.0f;
	public const float cMaxEQGain = 12.0f;   

	//===================
	// XOVER BLOCK
	//===================
	public const float cXOverMinFreq = 20;
	/// <summary>
	/// Crossover limits span 20 to 20000. OutputChannel's field initializers start at these bounds,
	/// but its resetValues sets the low frequency to 25.
	/// </summary>
	public const float cXOverMaxFreq = 20000;

	//===================
	// HW COMMAND CODES
	//===================
	public const byte CMD_APP_RESET_CONNECTION = 0 ;
	/// <summary>
	/// The CMD_APP codes run from 0 to 49 with no gaps. All of them stay below the group that
	/// starts at 128, so the two groups never share a value.
	/// </summary>
	public const byte CMD_APP_INPUT_GAIN = 1 ;
	public const byte CMD_APP_DELAY_LEFT = 2 ;
	public const byte CMD_APP_180_DEG = 3 ;
	public const byte CMD_APP_INPUT_SUMMING = 4 ;
	public const byte CMD_APP_OUTPUT_LEVEL = 5 ;
	public const byte CMD_APP_ACR3_LEVEL = 6 ;
	public const byte CMD_APP_OUTPUT_MONO = 7 ;
	public const byte CMD_APP_XOVER_SLOPE = 8 ;
	public const byte CMD_APP_XOVER_FREQ_LOW = 9 ;
	public const byte CMD_APP_ACCUBASS_THRES = 10 ;
	public const byte CMD_APP_ACCUBASS_LEVEL = 11 ;
	public const byte CMD_APP_EQ_GAIN_ALL_BANDS = 12 ;
	public const byte CMD_APP_CHANGE_PRESET = 13 ;
	public const byte CMD_APP_STORES_ALL_PRESETS_INTO_EEPROM = 14 ;
	public const byte CMD_APP_RESET_HW_SETTINGS = 15 ;
	public const byte CMD_APP_SET_PIN = 16 ;
	public const byte CMD_APP_GET_PIN = 17 ;
	public const byte CMD_APP_STORE_CURRENT_PARAMS_INTO_CURRENT_PRESET = 18 ;
	public const byte CMD_APP_RECALL_PRESET_FROM_EEPROM = 19 ;
	public const byte CMD_APP_SET_EQ_FLAT = 20 ;
	public const byte CMD_APP_EQ_BYPASS = 21 ;
	public const byte CMD_APP_EQ_TYPE = 22 ;
	public const byte CMD_APP_ACCUBASS_BYPASS = 23 ;
	public const byte CMD_APP_XOVER_FREQ_HIGH = 24 ;
	public const byte CMD_APP_DELAY_RIGHT = 25 ;
	public const byte CMD_APP_APP_IS_ONLINE = 26 ;
	public const byte CMD_APP_SET_RTA_INPUT = 27 ;
	public const byte CMD_APP_SET_RTA_OUTPUT = 28 ;
	public const byte CMD_APP_SET_CH_NAME = 29 ;
	public const byte CMD_APP_SET_MEMORY_NAME = 30 ;
	public const byte CMD_APP_UPDATE_FIRMWARE = 31 ;
	public const byte CMD_APP_SET_INPUT_RTA_RMS_TC = 32 ;
	public const byte CMD_APP_SET_OUTPUT_RTA_RMS_TC = 33 ;
	public const byte CMD_APP_SET_INPUT_RTA_SCALE = 34 ;
	public const byte CMD_APP_SET_OUTPUT_RTA_SCALE = 35 ;
	public const byte CMD_APP_INPUT_MUTE = 36 ;
	public const byte CMD_APP_MUTE_UNMUTE_AUDIO = 37 ;
	public const byte CMD_APP_OUTPUT_MUTE = 38 ;
	public const byte CMD_APP_MOBILE_APP_IS_ONLINE = 39 ;
	public const byte CMD_APP_MAC_APP_IS_ONLINE = 40 ;
	public const byte CMD_APP_EQ_GAIN_ONE_BAND = 41 ;

	public const byte CMD_APP_DEBUG_PARAM_1 = 42 ;
	public const byte CMD_APP_SET_CH_LINKING = 43 ;
	public const byte CMD_APP_SET_ADS_OUTPUT_ROUTING = 44 ;
	public const byte CMD_APP_SET_BT_MODULE_NAME = 45 ;
	public const byte CMD_APP_SET_SERIAL_NUMBER = 46 ;
	public const byte CMD_APP_SET_ONLINE = 47 ;
	public const byte CMD_APP_SET_AUTOCONNECT = 48 ;
	public const byte CMD_APP_SET_ADS_DEFAULT_GAIN = 49 ;

	/// <summary>
	/// This group starts at 128 and has gaps: no constant uses 129, 138 or 155.
	/// </summary>
	public const byte RESP_APP_HW_IS_ALIVE = 128 ;
	public const byte GET_APP_INPUT_GAIN = 130 ;
	public const byte GET_APP_DELAY_INPUT_LEFT = 131 ;
	public const byte GET_APP_DELAY_INPUT_RIGHT = 132 ;
	public const byte GET_APP_DELAY_OUTPUT_LEFT = 133 ;
	public const byte GET_APP_DELAY_OUTPUT_RIGHT = 134 ;
	public const byte GET_APP_180DEG_INPUT_LEFT = 135 ;
	public const byte GET_APP_180DEG_INPUT_RIGHT = 136 ;
	public const byte GET_APP_180DEG_OUTPUT_LEFT = 137 ;
	public const byte GET_APP_OUTPUT_MONO = 139 ;
	public const byte GET_APP_OUTPUT_INPUT_SUM_1 = 140 ;
	public const byte GET_APP_OUTPUT_INPUT_SUM_2 = 141 ;
	public const byte GET_APP_OUTPUT_INPUT_SUM_3 = 142 ;
	public const byte GET_APP_OUTPUT_INPUT_SUM_4 = 143 ;
	public const byte GET_APP_OUTPUT_INPUT_SUM_5 = 144 ;
	public const byte GET_APP_OUTPUT_ACR3 = 145 ;
	public const byte GET_APP_OUTPUT_LEVEL = 146 ;
	public const byte GET_APP_OUTPUT_XOVER_LOW_FREQ = 147 ;
	public const byte GET_APP_OUTPUT_XOVER_HIGH_FREQ = 148 ;
	public const byte GET_APP_OUTPUT_XOVER_LOW_SLOPE = 149 ;
	public const byte GET_APP_OUTPUT_XOVER_HIGH_SLOPE = 150 ;
	public const byte GET_APP_OUTPUT_ACCUBASS_LEVEL = 151 ;
	public const byte GET_APP_OUTPUT_ACCUBASS_THRES = 152 ;
	public const byte GET_APP_OUTPUT_EQ_LEFT_BAND_LEVEL = 153 ;
	public const byte GET_APP_FIRMWARE_BUILD_DATE = 154 ;
	public const byte GET_APP_CH_NAME = 156 ;
	public const byte GET_APP_PRESET_NAME = 157 ;
	public const byte GET_APP_FIRMWARE_VERSION = 158 ;
	public const byte GET_APP_EQ_TYPE = 159 ;
	public const byte GET_APP_PRESETS_DATA = 160 ;
	public const byte RESP_APP_MUST_UPDATE_FIRMWARE = 161 ;
	public const byte GET_APP_CH_LINKING_BYPASSES = 162 ;

	/// <summary>
	/// The CMD_MCU codes reuse 0 to 13 and overlap the CMD_APP values. A byte's meaning depends on
	/// which group it is read as.
	/// </summary>
	public const byte CMD_MCU_RECEIVED_SUCCESS = 0 ;
	public const byte CMD_MCU_SEND_PIN = 1 ;
	public const byte CMD_MCU_SEND_FW_BUILD_DATE = 2 ;
	public const byte CMD_MCU_SEND_ONE_BYTE = 3 ;
	public const byte CMD_MCU_SEND_TWO_BYTES = 4 ;
	public const byte CMD_MCU_DATA = 5 ;
	public const byte CMD_MCU_SEND_CH_NAME = 6 ;
	public const byte CMD_MCU_SEND_PRESET_NAME = 7 ;
	public const byte CMD_MCU_SEND_FW_VERSION = 8 ;
	public const byte CMD_MCU_PRESETS_DATA = 9 ;
	public const byte CMD_MCU_RECEIVED_UNKNOWN_CMD = 10 ;
	public const byte CMD_MCU_LINKING_AND_BYPASSES = 11 ;
	public const byte CMD_MCU_INPUT_GAINS = 12 ;
	public const byte CMD_MCU_RESET_HW_SETTINGS_SUCCESS = 13 ;

	//===================
	// ADS ROUTING CODES
	//===================
	//0 channel or not used.
	//40 for front left full range channel.
	//48 for front right full range channel.
	//43 for front left tweeter channel.
	//51 for front right tweeter channel.	
	//41 for front left mid channel.	
	//49 for front right mid channel.	
	//42 for front left mid hi channel.	
	//50 for front right mid hi channel.	
	//44 for front left woofer channel.	
	//52 for front right woofer channel.	
	//72 for rear left full range channel.
	//80 for rear right full range channel.
	//75 for rear left tweeter channel.
	//83 for rear right tweeter channel.
	//76 for rear left woofer channel.
	//84 for rear right woofer channel.
	//96 for center full range channel.
	//99 for center tweeter channel.
	//100 for center woofer channel.
	//128 for subwoofer channel.
	//136 for left subwoofer channel.
	//144 for right subwoofer channel.
	//255 invalid/unknown.
	public const byte ADS_OUTPUT_ROUTING_CHANNEL_NOT_USED = 0;
	/// <summary>
	/// The declaration order is not numeric; for example, FRONT_LEFT_MID (41) comes after
	/// FRONT_LEFT_TWEETER (43). Every left/right pair differs by 8, such as 40/48, 75/83 and
	/// 136/144. OutputChannel.resetValues sets both routing fields to 0.
	/// </summary>
	public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_FULL_RANGE = 40;
	public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_FULL_RANGE = 48;
	public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_TWEETER = 43;
	public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_TWEETER = 51;
	public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_MID = 41;
	public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID = 49;
	public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_MID_HI = 42;
	public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_MID_HI = 50;
	public const byte ADS_OUTPUT_ROUTING_FRONT_LEFT_WOOFER = 44;
	public const byte ADS_OUTPUT_ROUTING_FRONT_RIGHT_WOOFER = 52;
	public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_FULL_RANGE = 72;
	public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_FULL_RANGE = 80;
	public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_TWEETER = 75;
	public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_TWEETER = 83;
	public const byte ADS_OUTPUT_ROUTING_REAR_LEFT_WOOFER = 76;
	public const byte ADS_OUTPUT_ROUTING_REAR_RIGHT_WOOFER = 84;
	public const byte ADS_OUTPUT_ROUTING_CENTER_FULL_RANGE = 96;
	public const byte ADS_OUTPUT_ROUTING_CENTER_TWEETER = 99;
	public const byte ADS_OUTPUT_ROUTING_CENTER_WOOFER = 100;
	public const byte ADS_OUTPUT_ROUTING_SUBWOOFER = 128;
	public const byte ADS_OUTPUT_ROUTING_LEFT_SUBWOOFER = 136;
	public const byte ADS_OUTPUT_ROUTING_RIGHT_SUBWOOFER = 144;
	public const byte ADS_OUTPUT_ROUTING_INVALID_UNKNOWN = 255;
    /// <summary>
    /// Maps each model name to a single letter. The indexer throws KeyNotFoundException for a name
    /// that is not listed; TryGetValue avoids the exception.
    /// </summary>
    public static Dictionary<string,char> ScanCode = new Dictionary<string, char>()
    {
        { "DM-810", 'A' },
        { "DM-608", 'B' },
        { "D-4.800", 'C' },
        { "D-6.1200", 'D' },
        { "D-5.1300", 'E' }
    };

    /// <summary>
    /// Holds the same five names in the same order as ScanCode's keys. A position here is not the
    /// model code above for two entries: "D-4.800" is at index 2, but cD4_800 is 3.
    /// </summary>
    public static List<string> Device = new List<string>()
    {
        "DM-810",
        "DM-608",
        "D-4.800",
        "D-6.1200",
        "D-5.1300"
    };

}

/*
 * Holds numeric Citizen status codes as constants, with no behaviour or state. Each group value is
 * a single bit from 65536 upward, and each status code adds one lower bit to its group's value.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen
{
    class CitizenConsts
    {
        #region Citizen rules

        ///
        /// Erro de conexão com a impressora.
        ///
        public const uint CSPSTATUS_TIMEOUT = 2147483649U;
        /// <summary>
        /// Each group is one bit: 65536, 131072, 262144, 524288 and 1048576 double in turn.
        /// </summary>
        public const int GROUP_FLSHPROG = 1048576;
        public const int GROUP_HARDWARE = 262144;
        public const int GROUP_SETTING = 131072;
        public const int GROUP_SYSTEM = 524288;
        public const int GROUP_USUALLY = 65536;
        /// <summary>
        /// Declared uint because 2147483648 exceeds int.MaxValue; CSPSTATUS_TIMEOUT is this value
        /// plus one.
        /// </summary>
        public const uint STATUS_ERROR = 2147483648U;
        /// <summary>
        /// FLSHPROG codes are 1048576 plus 1, 2, 4, 8, 16 or 32, e.g. DATA_ERR1 = 1048576 + 8.
        /// </summary>
        public const int STATUS_FLSHPROG_DATA_ERR1 = 1048584;
        public const int STATUS_FLSHPROG_DEVICE_ERR1 = 1048592;
        public const int STATUS_FLSHPROG_FINISHED = 1048580;
        public const int STATUS_FLSHPROG_IDLE = 1048577;
        public const int STATUS_FLSHPROG_OTHERS_ERR1 = 1048608;
        public const int STATUS_FLSHPROG_WRITING = 1048578;
        /// <summary>
        /// ERR01 to ERR10 add 1 through 512 to 262144, doubling each step, e.g. ERR10 = 262144 +
        /// 512.
        /// </summary>
        public const int STATUS_HARDWARE_ERR01 = 262145;
        public const int STATUS_HARDWARE_ERR02 = 262146;
        public const int STATUS_HARDWARE_ERR03 = 262148;
        public const int STATUS_HARDWARE_ERR04 = 262152;
        public const int STATUS_HARDWARE_ERR05 = 262160;
        public const int STATUS_HARDWARE_ERR06 = 262176;
        public const int STATUS_HARDWARE_ERR07 = 262208;
        public const int STATUS_HARDWARE_ERR08 = 262272;
        public const int STATUS_HARDWARE_ERR09 = 262400;
        public const int STATUS_HARDWARE_ERR10 = 262656;
        /// <summary>
        /// Listed out of bit order: COVER_OPEN adds 1, PAPER_JAM 2, RIBBON_ERR 4, PAPER_ERR 8,
        /// DATA_ERR 16, SCRAPBOX_ERR 32.
        /// </summary>
        public const int STATUS_SETTING_COVER_OPEN = 131073;
        public const int STATUS_SETTING_DATA_ERR = 131088;
        public const int STATUS_SETTING_PAPER_ERR = 131080;
        public const int STATUS_SETTING_PAPER_JAM = 131074;
        public const int STATUS_SETTING_RIBBON_ERR = 131076;
        public const int STATUS_SETTING_SCRAPBOX_ERR = 131104;
        public const int STATUS_SYSTEM_ERR01 = 524289;
        /// <summary>
        /// USUALLY codes add 1 (IDLE) up to 64 (MOTCOOLING) to 65536, e.g. COOLING = 65536 + 32.
        /// </summary>
        public const int STATUS_USUALLY_COOLING = 65568;
        public const int STATUS_USUALLY_IDLE = 65537;
        public const int STATUS_USUALLY_MOTCOOLING = 65600;
        public const int STATUS_USUALLY_PAPER_END = 65544;
        public const int STATUS_USUALLY_PRINTING = 65538;
        public const int STATUS_USUALLY_RIBBON_END = 65552;
        public const int STATUS_USUALLY_STANDSTILL = 65540; 
        #endregion
    }
}

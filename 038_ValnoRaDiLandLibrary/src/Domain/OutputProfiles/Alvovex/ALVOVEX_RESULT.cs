/*
 * Result codes where 0 is success and errors are negative. The errors are grouped by range: -1000x
 * for handle and data, -2000x for file, -3000x for printer and -4000x for cutter.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex
{
	public enum ALVOVEX_RESULT
	{
		ALVOVEX_SUCCESS = 0,
		ALVOVEX_ERROR = -1,
		ALVOVEX_ERROR_INVALID_HANDLE = -10001,
		ALVOVEX_ERROR_INVALID_DATA = -10002,
		ALVOVEX_ERROR_FILE_OPEN = -20001,
		ALVOVEX_ERROR_FILE_READ = -20002,
		ALVOVEX_ERROR_FILE_WRITE = -20003,
		ALVOVEX_ERROR_FILE_EMPTY = -20004,
		ALVOVEX_ERROR_PRINTER_OPEN = -30001,
		ALVOVEX_ERROR_PRINTER_READY = -30002,
		ALVOVEX_ERROR_PRINTER_PRINT = -30003,
		ALVOVEX_ERROR_PRINTER_WAIT_PRINT = -30004,
		ALVOVEX_ERROR_CUTTER_OPEN = -40001,
		ALVOVEX_ERROR_CUTTER_READY = -40002,
		ALVOVEX_ERROR_CUTTER_WAIT_PAPER = -40003,
		ALVOVEX_ERROR_CUTTER_CUT = -40004,
		ALVOVEX_ERROR_CUTTER_WAIT_CUT = -40005,
		ALVOVEX_ERROR_CUTTER_EJECT = -40006,
		/// <summary>
		/// NOT_SET lies outside those ranges, at -1000.
		/// </summary>
		ALVOVEX_ERROR_NOT_SET = -1000,
	}
}

/*
 * One shared static object for callers to lock on together.
 */
using ValnoRa.Base;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.PrinterDrivers
{
	class MitsubishiLocker
	{
		public static readonly object Locker = new object();
	}
}

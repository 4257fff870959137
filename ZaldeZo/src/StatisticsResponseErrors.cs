/*
 * Numbered error codes from 0 to 7, plus a separate value of 999 named Unhandled.
 */
namespace ZaldeZo
{
	public enum StatisticsResponseErrors
	{
		Unknown = 0,
		QueryExecutionFailed = 1,
		InvalidHash = 2,
		EmptyRequest = 3,
		EmptyTicket = 4,
		SystemInactive = 5,
		SuspendedForOneWeek = 6,
		SuspendedForOneMonth = 7,
		Unhandled = 999
	}
}

/*
 * Active is 0, so an unset ScheduleStatus reads as Active.
 */
namespace LantaDor.Models.RecurringPayments
{
	public enum ScheduleStatus
	{
		Active = 0,
		Completed,
		Deleted,
		SuspensionPending,
		Suspended,
		Expired,
		SuspendedMigrate
	}
}

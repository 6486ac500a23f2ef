/*
 * How often a repeating notification repeats (a month is 30 days, a year 365).
 */
namespace BrataRen.Framework.Notification
{
	public enum NotificationInterval
	{
		MINUTE,
		HOUR,
		DAY,
		MONTH,
		YEAR
	}
}

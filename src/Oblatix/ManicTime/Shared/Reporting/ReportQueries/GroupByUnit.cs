namespace Oblatix.ManicTime.Shared.Reporting.ReportQueries;

/// <summary>
/// The stretch of days a report groups its days by.
/// </summary>
public enum GroupByUnit
{
	Day,
	Week,
	Month
}

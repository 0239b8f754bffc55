/// <summary>
/// Value-equal record holding an on/off flag, an optional start date, an optional limit and a
/// label.
/// </summary>
internal record ReportFilter(bool Enabled, System.DateOnly? StartDate, int? Limit, string Label);

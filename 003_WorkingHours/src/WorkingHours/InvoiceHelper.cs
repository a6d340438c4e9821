namespace WorkingHours;

/// <summary>
/// Hands work units to the invoicing app: one position per task and currency.
/// </summary>
internal static class InvoiceHelper
{
    /// <summary>
    /// An empty list throws in Min. End is the latest start date, not the latest end. Tasks that
    /// share both a name and a currency merge into one position.
    /// </summary>
    public static string? GetInvoiceJson(List<WorkUnit> workUnits) => JsonSerializer.Serialize(new Invoice
    {
        Start = workUnits.Min(x => x.Start).Date,
        End = workUnits.Max(x => x.Start).Date,
        Positions = [.. workUnits.GroupBy(x => (x.Project.Name, x.Project.Currency)).Select(x => new InvoicePosition
        {
            Description = x.Key.Name,
            Hours = x.Sum(y => y.DurationWithTimer.TotalHours),
            Amount = x.Sum(y => y.Wage),
            Currency = x.Key.Currency,
        })],
    }, WorkingHoursJsonContext.Default.Invoice);
}

internal sealed class Invoice
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public List<InvoicePosition> Positions { get; set; } = [];
}

internal sealed class InvoicePosition
{
    public string Description { get; set; } = "";
    public double Hours { get; set; }
    public double Amount { get; set; }
    public string Currency { get; set; } = "";
}

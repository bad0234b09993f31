namespace BELMEZA.TOS.Shared.Models.Input;

public class USState
{
    public string Name { get; set; } = default!;
    public string Value { get; set; } = default!;
}

/// <summary>
/// The portal's opening hours on one day of the week (Day as "Monday".."Sunday", Start and End as
/// HH:mm).
/// </summary>
public class ApplicationHour
{
    public string Day { get; set; } = default!;
    public string Start { get; set; } = default!;
    public string End { get; set; } = default!;
}

/// <summary>
/// Loaded with the configuration and kept in state; no page reads a member of it.
/// </summary>
public class EmailConfiguration
{
}

public class ErrorConfiguration
{
    public ErrorMessage Message { get; set; } = new();
}

public class ErrorMessage
{
    public string One { get; set; } = default!;
    public string Two { get; set; } = default!;
}

/// <summary>
/// Whole numbers of business days: the earliest and the latest date a transfer may take.
/// </summary>
public class DWDBusinessDayConfiguration
{
    public string Minimum { get; set; } = default!;
    public string Maximum { get; set; } = default!;
}

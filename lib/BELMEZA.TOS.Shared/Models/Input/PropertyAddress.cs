/*
 * A property's street line, unit, city, state and postal code, with no validation attached.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class PropertyAddress
{
    public string addressLine1 { get; set; } = default!;
    public string city { get; set; } = default!;
    public string state { get; set; } = default!;
    public string postal { get; set; } = default!;
    public string unit { get; set; } = default!;
}

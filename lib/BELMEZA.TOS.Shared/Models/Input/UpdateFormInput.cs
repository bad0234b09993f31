/*
 * Holds a transfer date, a name and a mailing address for an update; only the postal code carries
 * a validation rule.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace BELMEZA.TOS.Shared.Models.Input;

public class UpdateFormInput
{
    public string? TransferDate { get; set; }
    public string Name { get; set; } = default!;
    public string MailingAddress { get; set; } = default!;
    public string MailingCity { get; set; } = default!;
    public string MailingState { get; set; } = default!;
    [RegularExpression(@"^\d{5}(-\d{4})?$", ErrorMessage = "Mailing Postal must be 99999 or 99999-9999.")]
    public string MailingPostal { get; set; } = default!;

    /// <summary>
    /// The date picker's view of TransferDate: the same value, not a second field.
    /// </summary>
    public DateTime? TransferServiceDateTime
    {
        // An empty or unparseable TransferDate reads as null; the setter writes MM/dd/yyyy text
        // back into TransferDate.
        get => DateTime.TryParse(TransferDate, CultureInfo.InvariantCulture, out DateTime date) ? date : null;
        set => TransferDate = value?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    }
}

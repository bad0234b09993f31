/*
 * Models the transfer request form: requestor, buyer and seller details, multi-unit answers,
 * transfer date, final-bill delivery and two nested addresses. The transfer date is stored only in
 * TransferServiceDate as MM/dd/yyyy text. TransferServiceDateTime parses and formats that same
 * string, so the two views share one stored value.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace BELMEZA.TOS.Shared.Models.Input;

/// <summary>
/// The new-transfer form. Required fields are those the form marks with *; the nested addresses
/// are validated through ObjectGraphDataAnnotationsValidator.
/// </summary>
public class TransferOfServiceFormInput
{
    public string TitleCompany { get; set; } = default!;
    public string? TitleCompanyDescription { get; set; }
    public string? ConfirmationEmailAddress { get; set; }
    [Required(ErrorMessage = "Requestor's Full Name is required.")]
    public string RequestorFullName { get; set; } = default!;
    [Required(ErrorMessage = "Requestor's Email is required.")]
    [EmailAddress(ErrorMessage = "Requestor's Email is not a valid e-mail address.")]
    public string? RequestorEmailAddress { get; set; }
    public string? Identifier { get; set; }
    public string? TransferServiceDate { get; set; }
    [Required(ErrorMessage = "Buyer's Full Name is required.")]
    public string BuyerName { get; set; } = default!;
    /// <summary>
    /// Optional, but a non-empty value must be three, three and four digits separated by dashes;
    /// SellerPhoneNumber follows the same rule.
    /// </summary>
    [RegularExpression(@"^\d{3}-\d{3}-\d{4}$", ErrorMessage = "Phone Number must be 999-999-9999.")]
    public string? BuyerPhoneNumber { get; set; }
    [Required(ErrorMessage = "Seller's Full Name is required.")]
    public string SellerName { get; set; } = default!;
    [RegularExpression(@"^\d{3}-\d{3}-\d{4}$", ErrorMessage = "Phone Number must be 999-999-9999.")]
    public string? SellerPhoneNumber { get; set; }
    [Required(ErrorMessage = "Please answer whether this premise is a multi-unit.")]
    public string? PremiseMultiUnitValue { get; set; }
    [Required(ErrorMessage = "Please answer whether all units are selling.")]
    public string? AllPremiseUnitsAreSelling { get; set; }
    [Required(ErrorMessage = "Please enter the unit or units selling.")]
    public string? AnswerNotAllUnitsSelling { get; set; }
    [Required(ErrorMessage = "Please choose a method of final bill delivery.")]
    public string? FinalBillDeliveryOptions { get; set; }
    public string? FinalBillDeliveryOptionSelected { get; set; }
    public string? Comment { get; set; }

    /// <summary>
    /// The date picker's view of TransferServiceDate: the same value, not a second field.
    /// </summary>
    public DateTime? TransferServiceDateTime
    {
        // Text that does not parse as a date reads as null rather than throwing; the invariant
        // culture reads month first, which matches the setter's format.
        get => DateTime.TryParse(TransferServiceDate, CultureInfo.InvariantCulture, out DateTime date) ? date : null;
        // Assigning null clears TransferServiceDate, and the format drops any time of day.
        set => TransferServiceDate = value?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    }

    public bool SameAsPremiseAddress { get; set; }
    public List<string>? FinalEmailAddresses { get; set; }
    /// <summary>
    /// Starts as a new, empty Address, so its required fields fail validation until they are
    /// filled.
    /// </summary>
    [ValidateComplexType]
    public Address BuyerMailingAddressData { get; set; } = new();
    [ValidateComplexType]
    public Address? FinalBillMailingAddressData { get; set; }
}

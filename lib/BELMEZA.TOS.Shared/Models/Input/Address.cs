/*
 * Mailing address whose annotations require street, city, state and ZIP; the ZIP must be five
 * digits or ZIP+4.
 */
using System.ComponentModel.DataAnnotations;

namespace BELMEZA.TOS.Shared.Models.Input;

public class Address
{
    [Required(ErrorMessage = "Street Name/PO Box is required.")]
    public string? AddressLine1 { get; set; }
    public string? Unit { get; set; }
    [Required(ErrorMessage = "City is required.")]
    public string? City { get; set; }
    [Required(ErrorMessage = "State is required.")]
    public string? State { get; set; }
    [Required(ErrorMessage = "Zip Code is required.")]
    [RegularExpression(@"^\d{5}(-\d{4})?$", ErrorMessage = "Zip Code must be 99999 or 99999-9999.")]
    public string? ZipCode { get; set; }
    /// <summary>
    /// A list of USState entries kept alongside the address, with no validation and null by
    /// default.
    /// </summary>
    public List<USState>? States { get; set; }
}

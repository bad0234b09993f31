/*
 * Address search input: street number and name are required, and every other part is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace BELMEZA.TOS.Shared.Models.Input;

public class SearchCriteria
{
    [Required(ErrorMessage = "Street Number is required.")]
    public string StreetNumber { get; set; } = default!;
    public string StreetPrefix { get; set; } = default!;
    [Required(ErrorMessage = "Street Name is required.")]
    public string StreetName { get; set; } = default!;
    public string StreetType { get; set; } = default!;
    public string Unit { get; set; } = default!;
    public string City { get; set; } = default!;
    /// <summary>
    /// RegularExpression lets null or empty values pass, so a blank ZIP still validates and only a
    /// filled one must match.
    /// </summary>
    [RegularExpression(@"^\d{5}(-\d{4})?$", ErrorMessage = "Zip Code must be 99999 or 99999-9999.")]
    public string ZipCode { get; set; } = default!;
    public string Comments { get; set; } = default!;
}

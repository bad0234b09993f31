/*
 * A single e-mail address that must be present and must pass the EmailAddress attribute's format
 * check.
 */
using System.ComponentModel.DataAnnotations;

namespace BELMEZA.TOS.Shared.Models.Input;

public class RequestInput
{
    [Required(ErrorMessage = "Email Address is required.")]
    [EmailAddress(ErrorMessage = "Email Address is not a valid e-mail address.")]
    public string EmailAddress { get; set; } = default!;
}

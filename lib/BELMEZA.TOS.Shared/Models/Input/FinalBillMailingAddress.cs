/*
 * Pairs a pipe-separated address value with the text shown for it.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class FinalBillMailingAddress
{
    /// <summary>line|city|state|zip</summary>
    public string value { get; set; } = default!;
    public string display { get; set; } = default!;
}

/*
 * Names a premise, an e-mail type and a request type, all as text.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class EmailDetail
{
    public string premiseId { get; set; } = default!;
    public string EmailType { get; set; } = default!;
    public string requestType { get; set; } = default!;
}

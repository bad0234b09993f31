/*
 * Subject, body and an importance flag for an administrative e-mail.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class AdminEmailData
{
    public string Subject { get; set; } = default!;
    public string Body { get; set; } = default!;
    public bool IsImportant { get; set; }
}

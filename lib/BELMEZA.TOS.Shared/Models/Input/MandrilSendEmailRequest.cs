/*
 * Bundles the inputs of one e-mail send; every part is nullable, so a request may carry any
 * subset.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class MandrilSendEmailRequest
{
    public AdminEmailData? AdminEmailData { get; set; }
    public TransferOfServiceFormInput? TransferOfServiceFormInput { get; set; }
    public AccountDetail? PremiseData { get; set; }
    public EmailDetail? EmailData { get; set; }
}

/*
 * Records one user action on a premise and account within a session; only the search criteria and
 * the e-mail address may be null.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class Audit
{
    public SearchCriteria? SearchCriteria { get; set; }
    public string Action { get; set; } = default!;
    public string SessionId { get; set; } = default!;
    public string PremiseId { get; set; } = default!;
    public string AccountId { get; set; } = default!;
    public string TitleCompany { get; set; } = default!;
    public string UserId { get; set; } = default!;
    public string? EmailAddress { get; set; }
    public string Comment { get; set; } = default!;
}

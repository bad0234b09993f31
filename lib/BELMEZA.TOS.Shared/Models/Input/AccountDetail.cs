/*
 * Carries one account at a premise as text: its current holder, bill amounts and unit count, and
 * the mailing details of any pending transfer. It also holds the premise's full address, its
 * services and the final-bill mailing choices.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

/// <summary>
/// An account at a premise as tosquery/account3 returns it, with the pending transfer's fields.
/// </summary>
public class AccountDetail
{
    public string accountId { get; set; } = default!;
    public string premiseId { get; set; } = default!;
    public string currentName { get; set; } = default!;
    /// <summary>
    /// The amounts and the unit count are strings, and nothing here parses or checks them as
    /// numbers.
    /// </summary>
    public string currentAmount { get; set; } = default!;
    public string lastBillAmount { get; set; } = default!;
    public string highestAmount { get; set; } = default!;
    public string numberUnits { get; set; } = default!;
    public string pendingDate { get; set; } = default!;
    public string pendingName { get; set; } = default!;
    public string pendingMailSource { get; set; } = default!;
    public string pendingPremiseMail { get; set; } = default!;
    public string pendingPremiseCity { get; set; } = default!;
    public string pendingPremisePostal { get; set; } = default!;
    public string pendingPersonMail { get; set; } = default!;
    public string pendingPersonCity { get; set; } = default!;
    public string pendingPersonState { get; set; } = default!;
    public string pendingPersonPostal { get; set; } = default!;
    public string PremiseFullAddress { get; set; } = default!;
    /// <summary>
    /// Services and FinalBillMailingAddresses start as empty lists, so readers can enumerate them
    /// without a null check.
    /// </summary>
    public List<string> Services { get; set; } = new();
    public List<FinalBillMailingAddress> FinalBillMailingAddresses { get; set; } = new();
}

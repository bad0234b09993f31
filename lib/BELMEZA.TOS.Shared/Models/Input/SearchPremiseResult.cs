/*
 * One premise match from an address search: account and premise ids, primary name, urlDisplayText,
 * and the address split into house number, prefix, name, type, building, unit, city and postal,
 * all as unvalidated strings.
 */
namespace BELMEZA.TOS.Shared.Models.Input;

public class SearchPremiseResult
{
    public string urlDisplayText { get; set; } = default!;
    public string accountId { get; set; } = default!;
    public string premiseId { get; set; } = default!;
    public string primaryName { get; set; } = default!;
    public string houseNumber { get; set; } = default!;
    public string streetPrefix { get; set; } = default!;
    public string streetName { get; set; } = default!;
    public string streetType { get; set; } = default!;
    public string building { get; set; } = default!;
    public string unit { get; set; } = default!;
    public string city { get; set; } = default!;
    public string postal { get; set; } = default!;
}

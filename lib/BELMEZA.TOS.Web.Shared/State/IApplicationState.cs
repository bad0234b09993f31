/*
 * Defines the per-session state that the portal's pages share, along with its default
 * implementation. It holds the selected premise, address and pending request, the search input and
 * results, and the update form. It also holds the configuration lists and settings, the
 * authentication state, a session id and a privacy flag. Every member is read-write except
 * SessionId, which is fixed when the object is created.
 */
using BELMEZA.TOS.Shared.Models.Input;
using BELMEZA.TOS.Shared.Models.Output;
using Microsoft.AspNetCore.Components.Authorization;

namespace BELMEZA.TOS.Web.Shared.State;

/// <summary>
/// What the portal's pages share during one browser session.
/// </summary>
public interface IApplicationState
{
    AccountDetail SelectedPremise { get; set; }
    PropertyAddress SelectedPropertyAddress { get; set; }
    PendingRequest SelectedPendingRequest { get; set; }
    List<PendingRequest> PendingRequests { get; set; }
    SearchCriteria SearchCriteriaInput { get; set; }
    List<SearchPremiseResult> SearchPremiseResults { get; set; }
    UpdateFormInput UpdateInputData { get; set; }
    List<ApplicationHour> ApplicationHourList { get; set; }
    List<USState> USStateList { get; set; }
    EmailConfiguration EmailConfiguration { get; set; }
    ErrorConfiguration ErrorConfiguration { get; set; }
    DWDBusinessDayConfiguration DWDBusinessDayConfiguration { get; set; }
    AuthenticationState AuthenticationStateData { get; set; }
    /// <summary>
    /// Read-only, so no page can replace the session's identifier.
    /// </summary>
    string SessionId { get; }
    bool CustomerPrivacy { get; set; }
}

/// <summary>
/// The lists Home reads start empty; the configuration lists stay null until loaded, because Home
/// loads the configuration only while one of them is null.
/// </summary>
public class ApplicationState : IApplicationState
{
    /// <summary>
    /// The selections and UpdateInputData start null despite their non-nullable types, so read them
    /// only after a page has set them.
    /// </summary>
    public AccountDetail SelectedPremise { get; set; } = default!;
    public PropertyAddress SelectedPropertyAddress { get; set; } = default!;
    public PendingRequest SelectedPendingRequest { get; set; } = default!;
    public List<PendingRequest> PendingRequests { get; set; } = new();
    /// <summary>
    /// Starts as a new, empty criteria object, so a search form can bind to it without first
    /// creating one.
    /// </summary>
    public SearchCriteria SearchCriteriaInput { get; set; } = new();
    public List<SearchPremiseResult> SearchPremiseResults { get; set; } = new();
    public UpdateFormInput UpdateInputData { get; set; } = default!;
    public List<ApplicationHour> ApplicationHourList { get; set; } = default!;
    public List<USState> USStateList { get; set; } = default!;
    public EmailConfiguration EmailConfiguration { get; set; } = default!;
    public ErrorConfiguration ErrorConfiguration { get; set; } = default!;
    public DWDBusinessDayConfiguration DWDBusinessDayConfiguration { get; set; } = default!;
    public AuthenticationState AuthenticationStateData { get; set; } = default!;
    /// <summary>
    /// A new GUID for each instance; AddTransferOfServicePortal registers ApplicationState as
    /// scoped, which gives one id per browser session.
    /// </summary>
    public string SessionId { get; } = Guid.NewGuid().ToString();
    public bool CustomerPrivacy { get; set; }
}

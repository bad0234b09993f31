namespace BELMEZA.TOS.Web.RCL.Services.Interfaces;

public interface IApplicationStateService
{
    /// <summary>
    /// Loads the configuration lists into the application state.
    /// </summary>
    Task StoreConfigurationValues();
}

namespace BELMEZA.TOS.Shared.Settings;

/// <summary>
/// Names used through nameof(): the nav link ids of the layout and the audit actions.
/// </summary>
public static class Constants
{
    public enum NavLinkMenuItems
    {
        homeNavLink
    }

    public enum ActionTypes
    {
        UPDATE
    }
}

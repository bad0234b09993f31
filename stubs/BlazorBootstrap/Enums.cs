// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
namespace BlazorBootstrap;

/// <summary>Colour of a service modal (Bootstrap success / warning / danger).</summary>
public enum ModalType
{
    Success,
    Warning,
    Danger,
}

/// <summary>Width of a service modal (modal-sm / default / modal-lg).</summary>
public enum ModalSize
{
    Small,
    Regular,
    Large,
}

/// <summary>Width of a <see cref="ConfirmDialog"/> (default / modal-lg).</summary>
public enum DialogSize
{
    Regular,
    Large,
}

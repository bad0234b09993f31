// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
namespace BlazorBootstrap;

/// <summary>Layout options for <see cref="ConfirmDialog.ShowAsync"/>.</summary>
public class ConfirmDialogOptions
{
    public DialogSize Size { get; set; } = DialogSize.Regular;

    public bool IsVerticallyCentered { get; set; }
}

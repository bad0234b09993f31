// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
namespace BlazorBootstrap;

/// <summary>What <see cref="ModalService.ShowAsync(ModalOption)"/> shows.</summary>
public class ModalOption
{
    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public ModalType Type { get; set; } = ModalType.Success;

    public ModalSize Size { get; set; } = ModalSize.Regular;

    public bool IsVerticallyCentered { get; set; }
}

// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
namespace BlazorBootstrap;

/// <summary>Injected by pages but never called in this project; intentionally empty.</summary>
public class ToastService
{
}

// Stand-in for Blazor.Bootstrap (the NuGet package, not served here).
using Microsoft.Extensions.DependencyInjection;

namespace BlazorBootstrap;

public static class ServiceCollectionExtensions
{
    /// <summary>Registers <see cref="ModalService"/> and <see cref="ToastService"/> as scoped services.</summary>
    public static IServiceCollection AddBlazorBootstrap(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddScoped<ModalService>();
        services.AddScoped<ToastService>();
        return services;
    }
}

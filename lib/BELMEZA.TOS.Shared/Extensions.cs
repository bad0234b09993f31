using Microsoft.Extensions.Configuration;

namespace BELMEZA.TOS.Shared.Extensions;

public static class Extensions
{
    /// <summary>
    /// The value of key, or an exception naming the key when it is missing or empty.
    /// </summary>
    public static string GetRequiredValue(this IConfiguration configuration, string key)
    {
        string? value = configuration[key];
        if (string.IsNullOrEmpty(value))
        {
            throw new InvalidOperationException($"The configuration value '{key}' is missing or empty.");
        }
        return value;
    }
}

/*
 * Turns an enum member into localized text: a static service provider, which must be assigned
 * first, supplies IStringLocalizer<TEnum>, the member name is the lookup key, and positional
 * arguments are filled into the text.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Application.Utilities;


public enum CommonMessages
{
    Success,
    Failure
}

public static class LocalizerHelper
{
    public static IServiceProvider ServiceProvider { get; set; }
    public static string GetValue<TEnum>(TEnum @enum, params object?[] parameters) where TEnum : Enum
    {
        if (ServiceProvider == null)
            throw new NullReferenceException("Register the ServiceProvider");
        var localizer = ServiceProvider.GetService<IStringLocalizer<TEnum>>();
        if (localizer == null)
            throw new Exception("Can't instantiate IStringLocalizer object");

        string localizedValue = localizer[@enum.ToString()!].Value;

        // Placeholders are one-based, so parameters[0] replaces each @1 and parameters[1] each @2;
        // a null argument is skipped and its placeholder stays, e.g. "@1 of @2" with ("a", null)
        // gives "a of @2".
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i] is null)
                continue;
            string paramName = $"@{i + 1}";
            localizedValue =
                localizedValue.Replace(paramName, parameters[i]?.ToString());
        }

        return localizedValue;
    }
}

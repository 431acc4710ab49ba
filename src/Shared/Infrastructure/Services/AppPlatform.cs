using System.Runtime.CompilerServices;

namespace SalesModule.Shared.Infrastructure.Services;

public static class AppPlatform
{
    public static bool IsBrowser => OperatingSystem.IsBrowser();
    public static bool IsAot => RuntimeFeature.IsDynamicCodeSupported is false;
    /// <summary>Set by a hybrid (native shell) host; this web host leaves it false.</summary>
    public static bool IsBlazorHybrid { get; set; }
}

public static class AppEnvironment
{
    /// <summary>The host's environment name, set by the host at start.</summary>
    public static string Current { get; set; } = "Production";

    public static bool IsProduction() => Current == "Production";
}

public static class CultureInfoManager
{
    public static bool InvariantGlobalization => AppContext.TryGetSwitch("System.Globalization.Invariant", out var invariant) && invariant;
}

using System.ComponentModel.DataAnnotations;

namespace SalesModule.Client.Core;

/// <summary>
/// Client settings, bound from the ClientCoreSettings section and checked at start by ClientCoreSettingsValidator.
/// </summary>
public class ClientCoreSettings
{
    /// <summary>The name the app shows its users.</summary>
    [Required]
    public string ApplicationName { get; set; } = default!;

    /// <summary>Address of the status page's summary JSON; empty turns the status page off.</summary>
    public string? StatusPageSummaryUrl { get; set; }
}

/*
 * Describes each quota with its claim, bounds and the feature it depends on, and lists them in
 * All.
 */
namespace SalesModule.Shared.Features.Identity;

/// <summary>
/// A per-user limit stored as a claim; Name and Description are AppStrings keys.
/// </summary>
public record AppQuota(string ClaimType, string Name, string Description, int Min, Func<SharedSettings, int?> Max, bool AllowsUnlimited, string? RequiredFeature)
{
    /// <summary>
    /// Evaluates Max against the given settings.
    /// </summary>
    public int? MaxIn(SharedSettings settings) => Max(settings);
}

public static class AppQuotas
{
    /// <summary>
    /// Its maximum comes from SharedSettings.MaxAiChatPromptsPerDay, which may be null.
    /// </summary>
    public static readonly AppQuota AiChatPromptsPerDay = new("quota.ai-chat-prompts-per-day", nameof(AppStrings.AiChatPromptsQuota),
        nameof(AppStrings.AiChatPromptsQuotaDescription), 0, settings => settings.MaxAiChatPromptsPerDay, true, AppFeatures.Sales.UseAiChat);

    /// <summary>
    /// Max always gives null here, and AllowsUnlimited is false.
    /// </summary>
    public static readonly AppQuota Products = new("quota.products", nameof(AppStrings.ProductsQuota),
        nameof(AppStrings.ProductsQuotaDescription), 0, _ => null, false, AppFeatures.Sales.ManageProducts);

    public static readonly AppQuota[] All = [AiChatPromptsPerDay, Products];
}

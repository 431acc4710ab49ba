namespace SalesModule.Shared;

/// <summary>
/// Settings that both the client and the server read; bound from the SharedSettings section.
/// </summary>
public class SharedSettings
{
    /// <summary>The most AI chat prompts a day any user group may be given; null leaves it open.</summary>
    public int? MaxAiChatPromptsPerDay { get; set; }
}

/*
 * The chat inside AppAiChatPanel: sends the user's prompts to the assistant, after EnsureSignedIn,
 * and shows each answer with the products it recommends. A "tell me more" from ProductsCard is
 * sent as the next prompt.
 */
using SalesModule.Shared.Features.Chatbot;
using SalesModule.Shared.Features.Products;

namespace SalesModule.Client.Core.Components.Layout.AiChat;

public interface IAppAiChat
{
    Task SendPrompt(string prompt);
    Task Clear();
    Task OnPanelClosed();
}

/// <summary>NeedsAnswer: an answer arrived while the panel was closed.</summary>
public record AppAiChatStatus(bool IsInVoiceCall, bool NeedsAnswer);

public partial class AppAiChat
{
    [AutoInject] private IChatbotController chatbotController = default!;

    private readonly List<(bool FromUser, string Text, ShownProductsDto? Shown)> messages = [];
    private string? input;
    private bool isAnswering;
    private bool isPanelClosed;
    private bool initialPromptSent;

    [Parameter] public string? InitialPrompt { get; set; }
    [Parameter] public EventCallback<AppAiChatStatus> OnStatusChanged { get; set; }
    /// <summary>Given a title and a message, makes sure the user is signed in; false stops the prompt.</summary>
    [Parameter] public Func<string, string, Task<bool>>? EnsureSignedIn { get; set; }

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();
        if (initialPromptSent || string.IsNullOrWhiteSpace(InitialPrompt)) return;
        initialPromptSent = true;
        await SendPrompt(InitialPrompt);
        StateHasChanged();
    }

    private async Task SendInput()
    {
        var prompt = input;
        input = null;
        await SendPrompt(prompt!);
    }

    public async Task SendPrompt(string prompt)
    {
        if (string.IsNullOrWhiteSpace(prompt) || isAnswering) return;
        if (EnsureSignedIn is not null && await EnsureSignedIn(Localizer[nameof(AppStrings.AiChatSignInTitle)], Localizer[nameof(AppStrings.AiChatSignInMessage)]) is false)
            return;

        isPanelClosed = false;
        messages.Add((true, prompt.Trim(), null));
        isAnswering = true;
        StateHasChanged();
        try
        {
            var shown = await chatbotController.Ask(prompt.Trim(), CurrentCancellationToken);
            messages.Add((false, shown.Title ?? "", shown));
        }
        finally
        {
            isAnswering = false;
        }
        await OnStatusChanged.InvokeAsync(new(false, isPanelClosed));
    }

    public Task Clear()
    {
        messages.Clear();
        input = null;
        StateHasChanged();
        return OnStatusChanged.InvokeAsync(new(false, false));
    }

    public Task OnPanelClosed()
    {
        isPanelClosed = true;
        return Task.CompletedTask;
    }
}

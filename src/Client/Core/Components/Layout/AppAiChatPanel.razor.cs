/*
 * Shows a floating chat panel whose chat component renders only after extra assemblies have
 * loaded. Pub/sub events open the panel and either send a prompt to the existing chat or store it
 * as the initial prompt for the chat created once loading succeeds. One cached task is shared by
 * hover preloading and opening, so both reuse the same load attempt, and a failed attempt is
 * restarted on the next call. Subscriptions and the navigation handler are added at initialization
 * and removed on disposal.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using SalesModule.Client.Core.Components.Layout.AiChat;
using Microsoft.AspNetCore.Components.Routing;

namespace SalesModule.Client.Core.Components.Layout;

public partial class AppAiChatPanel : AppComponentBase
{
    /// <summary>
    /// Loaded only in a browser that is not running AOT. LoadAssemblies skips them on every other
    /// platform.
    /// </summary>
    private static readonly string[] lazyAssemblies =
    [
        "Bit.BlazorUI.AI.wasm",
        "Bit.BlazorUI.AI.Core.wasm",
        "Bit.BlazorUI.AI.SignalR.wasm"
    ];

    [AutoInject] private LazyAssemblyLoader lazyAssemblyLoader = default!;
	[AutoInject] private SignInModalService signInModalService = default!;

    private bool isOpen;
    private bool isPanelRendered;
    private bool isLoaded;
    private bool isLoading;
    private bool hasFailed;
    private bool isSmallScreen;
    /// <summary>
    /// Cached load attempt. It is kept while it is running or after it finishes with true, and
    /// replaced after a fault, a cancellation or a false result.
    /// </summary>
    private Task<bool>? loading;
    private IAppAiChat? chat;
    private string? initialPrompt;
	private bool isMaximized;
    private AppAiChatStatus status = new(false, false);
    private Action? unsubSearchProducts;
    private Action? unsubAdHaveTrouble;

    protected override Task OnInitAsync()
    {
        unsubSearchProducts = PubSubService.Subscribe("SEARCH_PRODUCTS", async value =>
        {
            // While the panel is open, the event is ignored, so no prompt is sent or stored.
            if (isOpen) return;
            // A null or whitespace payload falls back to the localized default prompt.
            var prompt = (string)value;
            await OpenAndSend(string.IsNullOrWhiteSpace(prompt)
                ? Localizer["AiChatPanelPrompt3"]
                : prompt);
        });

        unsubAdHaveTrouble = PubSubService.Subscribe("AD_HAVE_TROUBLE", async _ =>
        {
            if (isOpen) return;
            await OpenAndSend(Localizer["UpgradeAdHaveTroublePrompt"]);
        });

        NavigationManager.LocationChanged += NavigationManager_LocationChanged;

        return base.OnInitAsync();
    }

    private async Task Open()
    {
        isOpen = isPanelRendered = true;
        await EnsureLoaded();
    }

    private async Task OpenAndSend(string prompt)
    {
        var sendNow = false;

        // Marshals the state changes and the render onto the component's dispatcher, because the
        // callback runs from the pub/sub service.
        await InvokeAsync(async () =>
        {
            // If already loaded, send via the chat component; else wait for load to finish
            sendNow = chat != null;
            // With no chat yet, the prompt is handed over through InitialPrompt once AppAiChat
            // renders after loading.
            initialPrompt = sendNow ? null : prompt;
            await Open();
            StateHasChanged();
        });

        if (sendNow)
        {
            // Send after render so the new bubble appears in the UI
            await chat!.SendPrompt(prompt);
        }
    }

    private void Prepare()
    {
        // Starts the download early on hover, focus or touch without awaiting it. isLoaded still
        // stays false until EnsureLoaded awaits the same cached task.
        if (!isLoaded) Load();
    }

    private async Task EnsureLoaded()
    {
        if (isLoaded) return;

        isLoading = true;
        hasFailed = false;
        // Renders now so the header spinner shows while loading.
        StateHasChanged();

        try
        {
            isLoaded = await Load();
            hasFailed = !isLoaded;
        }
        finally
        {
            isLoading = false;
        }
    }

    private Task<bool> Load()
    {
        // A running or successful attempt is reused. A faulted attempt, or one that completed with
        // false, starts a new LoadAssemblies call.
        if (loading == null || (loading.IsCompleted && loading is not { IsCompletedSuccessfully: true, Result: true }))
        {
            loading = LoadAssemblies();
        }
        return loading;
    }

    private async Task<bool> LoadAssemblies()
    {
        // No lazy loading is needed here, so this counts as success.
        if (AppPlatform.IsBrowser is false || AppPlatform.IsAot) return true;

        try
        {
            await lazyAssemblyLoader.LoadAssembliesAsync(lazyAssemblies);
            return true;
        }
        catch (Exception exp) when (exp is JSException
            || exp is TaskCanceledException
            || exp is HttpRequestException
            || exp is InvalidOperationException)
        {
            // Reported without UI. The false result sets hasFailed, which shows the retry button.
            ExceptionHandler.Handle(exp, ExceptionDisplayKind.None);
            return false;
        }
    }

    private void HandleOnStatusChanged(AppAiChatStatus status)
    {
        this.status = status;
    }

    private async Task<bool> EnsureSignedIn(string title, string message)
    {
        var authState = await AuthenticationStateTask;
        if (authState.User.IsAuthenticated()) return true;

        SnackBarService.Info(title, message);

        // Hide the panel so the modal isn't covered by it
        var wasOpen = isOpen;
        // Restores the earlier open state after the modal, whatever the sign-in result.
        isOpen = false;
        StateHasChanged();

        var signedIn = await signInModalService.SignIn();

        isOpen = wasOpen;
        StateHasChanged();

        return signedIn;
    }

    private async Task ClearChat()
    {
        if (chat != null)
        {
            await chat.Clear();
        }
    }

    private async Task HandleOnDismissPanel()
    {
        if (chat != null)
        {
            await chat.OnPanelClosed();
        }
    }

    private void NavigationManager_LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Only a full-screen panel (small screen) or a maximized one closes on navigation. A
        // normal modeless panel stays open.
        if (isOpen is false || (isSmallScreen is false && isMaximized is false)) return;

        _ = InvokeAsync(() =>
        {
            isOpen = false;
            StateHasChanged();
        });
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        unsubSearchProducts?.Invoke();
        unsubAdHaveTrouble?.Invoke();
        NavigationManager.LocationChanged -= NavigationManager_LocationChanged;
        await base.DisposeAsync(disposing);
    }
}

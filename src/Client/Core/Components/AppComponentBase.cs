/*
 * Gives every app component shared services and one life cycle: on the first SetParametersAsync it
 * fills [AutoInject] fields from ServiceProvider. The sealed OnInitializedAsync and
 * OnParametersSetAsync, and the first-render hook, call the virtual OnInitAsync, OnParamsSetAsync
 * and OnAfterFirstRenderAsync inside try/catch, so failures reach ExceptionHandler rather than the
 * renderer. WrapHandled does the same for event handlers. DisposeAsync cancels and disposes the
 * CancellationTokenSource, which stops work that was given CurrentCancellationToken.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace SalesModule.Client.Core.Components;

/// <summary>
/// Base of the app's components: the services they use, [AutoInject] fields filled from DI, life-cycle
/// methods whose exceptions go to ExceptionHandler, and a token cancelled on disposal.
/// </summary>
public class AppComponentBase : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Owned by this component; its token is handed out through CurrentCancellationToken and is
    /// cancelled once, on disposal.
    /// </summary>
    private readonly CancellationTokenSource cts = new();
    /// <summary>
    /// Makes the field injection run once per instance, although SetParametersAsync runs on every
    /// parameter update.
    /// </summary>
    private bool injected;

    [Inject] protected IServiceProvider ServiceProvider { get; set; } = default!;
    [Inject] protected IStringLocalizer<AppStrings> Localizer { get; set; } = default!;
    [Inject] protected PubSubService PubSubService { get; set; } = default!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = default!;
    [Inject] protected SnackBarService SnackBarService { get; set; } = default!;
    [Inject] protected ExceptionHandler ExceptionHandler { get; set; } = default!;
    [Inject] protected TimeProvider TimeProvider { get; set; } = default!;
    [Inject] protected TimeZoneService TimeZoneService { get; set; } = default!;
    [Inject] protected AbsoluteServerAddressProvider AbsoluteServerAddress { get; set; } = default!;
    [Inject] protected AuthManager AuthManager { get; set; } = default!;

    [CascadingParameter] protected Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    protected CancellationToken CurrentCancellationToken => cts.Token;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (injected is false)
        {
            injected = true;
            // Walks from the runtime type up to AppComponentBase, leaving that type out;
            // DeclaredOnly ties each field to the type declaring it, so private fields of
            // intermediate subclasses are found too. A service that is not registered makes
            // GetRequiredService throw here.
            for (var type = GetType(); type is not null && type != typeof(AppComponentBase); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsDefined(typeof(AutoInjectAttribute)))
                        field.SetValue(this, ServiceProvider.GetRequiredService(field.FieldType));
        }
        // Injection comes before this call because the base runs OnInitialized and
        // OnParametersSet, where subclasses may already use the fields.
        return base.SetParametersAsync(parameters);
    }

    /// <summary>
    /// Sealed, so subclasses override OnInitAsync instead and cannot skip the exception handling.
    /// </summary>
    protected sealed override async Task OnInitializedAsync()
    {
        try { await OnInitAsync(); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    }

    protected sealed override async Task OnParametersSetAsync()
    {
        try { await OnParamsSetAsync(); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders do nothing, so OnAfterFirstRenderAsync runs once per instance.
        if (firstRender is false) return;
        try { await OnAfterFirstRenderAsync(); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    }

    protected virtual Task OnInitAsync() => Task.CompletedTask;
    protected virtual Task OnParamsSetAsync() => Task.CompletedTask;
    protected virtual Task OnAfterFirstRenderAsync() => Task.CompletedTask;

    /// <summary>Runs the handler and hands any exception to ExceptionHandler instead of the renderer.</summary>
    protected Func<Task> WrapHandled(Func<Task> handler) => async () =>
    {
        try { await handler(); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    };

    protected Func<T, Task> WrapHandled<T>(Func<T, Task> handler) => async value =>
    {
        try { await handler(value); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    };

    protected Action WrapHandled(Action handler) => () =>
    {
        try { handler(); }
        catch (Exception exp) { ExceptionHandler.Handle(exp); }
    };

    public async ValueTask DisposeAsync()
    {
        await DisposeAsync(true);
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsync(bool disposing)
    {
        if (disposing is false) return;
        await cts.TryCancel();
        cts.Dispose();
    }
}

/// <summary>Base of routable pages.</summary>
public class AppPageBase : AppComponentBase
{
    /// <summary>The culture segment that routes such as {culture?}/user-groups carry.</summary>
    [Parameter] public string? culture { get; set; }
}

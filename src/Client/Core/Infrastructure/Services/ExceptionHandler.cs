using Microsoft.Extensions.Logging;

namespace SalesModule.Client.Core.Infrastructure.Services;

public enum ExceptionDisplayKind
{
    /// <summary>Logged and shown to the user.</summary>
    Default,
    /// <summary>Logged only.</summary>
    None
}

public class ExceptionHandler(SnackBarService snackBarService, ILogger<ExceptionHandler> logger)
{
    public void Handle(Exception exception, ExceptionDisplayKind displayKind = ExceptionDisplayKind.Default)
    {
        logger.LogError(exception, "{Message}", exception.Message);
        // A cancelled operation was stopped on purpose, so the user isn't told of it.
        if (displayKind is ExceptionDisplayKind.None || exception is OperationCanceledException) return;
        snackBarService.Error(exception.Message);
    }
}

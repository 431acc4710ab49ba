/*
 * Wraps an address factory that runs on every string or Uri conversion, so each use reads the
 * current value.
 */
namespace SalesModule.Client.Core.Infrastructure.Services;

public class AbsoluteServerAddressProvider
{
    public required Func<Uri> GetAddress { get; init; }

    public static implicit operator string(AbsoluteServerAddressProvider provider) => provider.GetAddress().ToString();
    public static implicit operator Uri(AbsoluteServerAddressProvider provider) => provider.GetAddress();

    public override string ToString() => this;
}

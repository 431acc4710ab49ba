/*
 * Holds an empty protected Execute method that performs no work.
 */
namespace SalesModule.Client.Core.Components.Layout;

public class _Imports
{
    protected void Execute()
    {
    }
}

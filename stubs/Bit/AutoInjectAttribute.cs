/*
 * Stand-in for Bit.SourceGenerators' [AutoInject]: marks a component field that AppComponentBase
 * fills from DI before the first parameters are set.
 */
namespace Bit.BlazorUI;

[AttributeUsage(AttributeTargets.Field)]
public sealed class AutoInjectAttribute : Attribute
{
}

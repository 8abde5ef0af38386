// Stand-in for the sequence extensions of the Norrador.Core package, which no registry serves here.
namespace Norrador.Core.Extensions.EnumerableExtensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// True for a null sequence or one with no items.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? source) => source is null || !source.Any();
}

// Stand-in for the string extensions of the Norrador.Core package, which no registry serves here.
namespace Norrador.Core.Extensions.StringExtensions;

public static class StringExtensions
{
    /// <summary>
    /// True for null, empty or white-space text.
    /// </summary>
    public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);
}

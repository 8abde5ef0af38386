// Stand-in for the exception extensions of the Norrador.Core.Hosting package, which no registry
// serves here.
using FluentValidation;

namespace Norrador.Core.Hosting.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Wraps the message in FluentValidation's ValidationException.
    /// </summary>
    public static ValidationException CreateValidationException(this string message) => new(message);
}

using FluentValidation;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;

namespace Norrador.Core.DataImport;

/// <summary>
/// Rules for the uploaded file, checked before it is read.
/// </summary>
[UsedImplicitly]
public class FormFileValidator : AbstractValidator<IFormFile>
{
    public FormFileValidator()
    {
        RuleFor(x => x.Length).GreaterThan(0).WithMessage("Загружаемый файл не должен быть пустым");
    }
}

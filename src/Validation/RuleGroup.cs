/*
 * Names a rule group, the column its rules check, and the groups whose earlier failure makes the
 * row validator skip it.
 */
using System.Diagnostics.CodeAnalysis;
using Norrador.Core.DataImport.Validation.Abstractions;

namespace Norrador.Core.DataImport.Validation
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public sealed record RuleGroup(int GroupId, int ColumnIndex, params int[] ValidGroupIds);
}

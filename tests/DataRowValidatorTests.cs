/*
 * Checks the row validator against five rule groups over a row of three cells. Every failing rule
 * of a group that runs must be reported, in group order. Groups 2 and 4, which name the failing
 * groups 1 and 3 after their column, must add nothing. A second call on the same instance with a
 * good row must leave no errors, so errors from an earlier call are cleared.
 */
using System.Data;
using Norrador.Core.DataImport.Validation;
using Norrador.Core.DataImport.Validation.Abstractions;

namespace Norrador.Core.DataImport.Tests;

public class DataRowValidatorTests
{
    /// <summary>
    /// Passes only for a non-empty string cell. Every cell here is a string, so "" fails and "1"
    /// passes.
    /// </summary>
    private sealed class NotEmptyRule(string message) : IAsyncCellValidationRule
    {
        public string Message { get; } = message;

        public Task<bool> IsValidAsync(DataRow row, int columnIndex, CancellationToken token) =>
            Task.FromResult(row[columnIndex] is string text && text.Length > 0);
    }

    /// <summary>
    /// Gives each value its own untyped column in a fresh table, so column indexes match argument
    /// positions.
    /// </summary>
    private static DataRow Row(params object[] values)
    {
        var table = new DataTable();
        foreach (var _ in values)
        {
            table.Columns.Add();
        }

        return table.Rows.Add(values);
    }

    [Fact]
    public async Task ValidateAsync_ReportsEachFailingRuleAndSkipsGroupsWhoseDependencyFailed()
    {
        var rules = new Dictionary<RuleGroup, List<IAsyncCellValidationRule>>
        {
            [new RuleGroup(1, 0)] = new() { new NotEmptyRule("код пуст") },
            [new RuleGroup(2, 0, 1)] = new() { new NotEmptyRule("не должна проверяться") },
            [new RuleGroup(3, 1)] = new() { new NotEmptyRule("имя пусто"), new NotEmptyRule("имя обязательно") },
            [new RuleGroup(4, 2, 3)] = new() { new NotEmptyRule("не должна проверяться") },
            [new RuleGroup(5, 2)] = new() { new NotEmptyRule("третья пуста") },
        };
        var validator = new DataRowValidator();

        // All three cells are empty, so every rule fails unless its group is skipped.
        await validator.ValidateAsync(Row("", "", ""), rules, CancellationToken.None);

        Assert.True(validator.HasErrors);
        Assert.Equal(new[]
        {
            new ValidationError(0, "код пуст"),
            new ValidationError(1, "имя пусто"),
            new ValidationError(1, "имя обязательно"),
            new ValidationError(2, "третья пуста"),
        }, validator.Errors);

        // The same validator is reused, so this also shows that the first call's errors do not
        // carry over.
        await validator.ValidateAsync(Row("1", "a", "b"), rules, CancellationToken.None);

        Assert.False(validator.HasErrors);
        Assert.Empty(validator.Errors);
    }
}

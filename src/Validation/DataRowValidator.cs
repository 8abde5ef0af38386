/*
 * Runs grouped cell rules against one data row and records one error for each failed rule. A group
 * is skipped when a group it lists has already failed. The errors live on the instance and are
 * cleared at the start of each call, so they hold only the latest row.
 */
using System.Data;
using JetBrains.Annotations;
using Norrador.Core.DataImport.Validation.Abstractions;

namespace Norrador.Core.DataImport.Validation
{
    [UsedImplicitly]
    public class DataRowValidator : IDataRowValidator
    {
        private readonly List<ValidationError> _errors = new();

        public bool HasErrors => _errors.Any();

        public IReadOnlyList<ValidationError> Errors => _errors;

        public async Task ValidateAsync(
            DataRow row,
            IReadOnlyDictionary<RuleGroup, List<IAsyncCellValidationRule>> rules,
            CancellationToken token)
        {
            _errors.Clear();
            _errors.TrimExcess();

            var invalidGroupIds = new HashSet<int>();

            foreach (var ruleGroup in rules.Keys)
            {
                // Groups run in the dictionary's enumeration order, so a listed group suppresses
                // this one only if it failed earlier. Example: group 2 with ValidGroupIds [1] is
                // skipped once group 1 has added an error.
                if (ruleGroup.ValidGroupIds.Any(invalidGroupIds.Contains))
                {
                    continue;
                }

                // Every rule of a group runs even after one fails, so a single cell can report
                // several messages.
                foreach (var rule in rules[ruleGroup])
                {
                    var isValid = await rule.IsValidAsync(row, ruleGroup.ColumnIndex, token);
                    if (isValid)
                    {
                        continue;
                    }

                    _errors.Add(new ValidationError(ruleGroup.ColumnIndex, rule.Message));
                    invalidGroupIds.Add(ruleGroup.GroupId);
                }
            }
        }
    }
}

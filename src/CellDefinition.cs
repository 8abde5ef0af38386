/*
 * Describes one expected column: its header text and whether it is required.
 */
namespace Norrador.Core.DataImport;

public record CellDefinition(string HeaderName, bool IsRequired);

/*
 * Declares the business step that takes a batch of imported records and returns a collection of
 * identifiers.
 */
namespace Norrador.Core.DataImport
{
    public interface IBusinessHandleService<TView, TId>
        where TView : BaseDataImportView
        where TId : struct
    {
        Task<IReadOnlyCollection<TId>> HandleDataAsync(List<TView> records, CancellationToken token);
    }
}

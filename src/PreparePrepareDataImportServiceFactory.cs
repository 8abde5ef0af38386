/*
 * Chooses a prepare service for a file type by taking the first match among all registered ones.
 * An unregistered type makes First throw InvalidOperationException, and when two services share a
 * type the earlier one wins.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norrador.Core.DataImport;

public class PreparePrepareDataImportServiceFactory<TView> where TView : BaseDataImportView
{
    private readonly IEnumerable<IPrepareDataImportService<TView>> _preparePrepareDataImportServices;

    public PreparePrepareDataImportServiceFactory(
        IEnumerable<IPrepareDataImportService<TView>> preparePrepareDataImportServices
    )
    {
        _preparePrepareDataImportServices = preparePrepareDataImportServices;
    }

    public IPrepareDataImportService<TView> Create(SupportedImportFileType importFileType)
    {
        return _preparePrepareDataImportServices.First(x => x.ImportFileType == importFileType);
    }
}

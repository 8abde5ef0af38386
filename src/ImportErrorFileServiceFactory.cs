/*
 * Picks the first registered error-file service whose file type matches. LINQ First throws
 * InvalidOperationException when none matches, and among duplicates the enumeration order decides.
 */
using System.Collections.Generic;
using System.Linq;

namespace Norrador.Core.DataImport;

public class ImportErrorFileServiceFactory<TView> where TView : BaseDataImportView
{
    private readonly IEnumerable<IImportErrorFileService<TView>> _importErrorFileServices;

    public ImportErrorFileServiceFactory(
        IEnumerable<IImportErrorFileService<TView>> importErrorFileServices
    )
    {
        _importErrorFileServices = importErrorFileServices;
    }

    public IImportErrorFileService<TView> Create(SupportedImportFileType importFileType)
    {
        return _importErrorFileServices.First(x => x.ImportFileType == importFileType);
    }
}

/*
 * Registers everything one view type needs for import. This covers the pipeline, the factories,
 * the form-file and row validators, the Xlsx and CSV readers and error-file writers, and the
 * caller's four type parameters as the view definition, business handler, record validator and
 * post-import handler. Each call serves one TView and TId pair. The configuration argument is not
 * read by this method.
 */
using System.Text;
using FluentValidation;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Norrador.Core.DataImport.Models;
using Norrador.Core.DataImport.Validation;
using Norrador.Core.DataImport.Validation.Abstractions;
using Norrador.Core.FileStorage.Version1;

namespace Norrador.Core.DataImport
{
    public static class ServiceCollectionExtensions
    {
        [UsedImplicitly]
        public static IServiceCollection AddNorradorDataImport<
            TView,
            TId,
            TViewDefinitionService,
            TBusinessHandleService,
            TValidator,
            TPostImportHandler
        >(
            this IServiceCollection services,
            IConfiguration configuration
        )
            where TView : BaseDataImportView
            where TId : struct
            where TViewDefinitionService : class, IViewDefinitionService<TView>
            where TBusinessHandleService : class, IBusinessHandleService<TView, TId>
            where TValidator : class, IValidator<TView>
            where TPostImportHandler : class, IPostImportHandler<TView, TId>
        {
            // TryAdd skips a service type that is already registered, so a second call for the
            // same TView leaves these first registrations in place.
            services.TryAddScoped<IDataImportPipeline<TView, TId>, DataImportPipeline<TView, TId>>();
            services.TryAddScoped<PreparePrepareDataImportServiceFactory<TView>>();
            services.TryAddScoped<ImportErrorFileServiceFactory<TView>>();
            services.TryAddScoped<IValidator<IFormFile>, FormFileValidator>();
            // Transient: one instance holds the result of one row.
            services.TryAddTransient<IDataRowValidator, DataRowValidator>();

            // ExcelDataReader needs the code pages (1252 and others) that .NET leaves out by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // AddScoped, not TryAdd: the Xlsx and CSV implementations share one service type and
            // resolve together as an enumeration, told apart by ImportFileType. Calling this
            // method twice for one TView registers each of them again.
            services.AddScoped<IPrepareDataImportService<TView>, XlsxPreparePrepareDataImportService<TView>>();
            services.AddScoped<IPrepareDataImportService<TView>, CsvPreparePrepareDataImportService<TView>>();

            services.AddScoped<IImportErrorFileService<TView>, XlsxImportErrorFileService<TView>>();
            services.AddScoped<IImportErrorFileService<TView>, CsvImportErrorFileService<TView>>();

            // Because these use TryAdd, an implementation registered before this call wins over
            // the type parameter.
            services.TryAddScoped<IViewDefinitionService<TView>, TViewDefinitionService>();
            services.TryAddScoped<IBusinessHandleService<TView, TId>, TBusinessHandleService>();
            services.TryAddScoped<IValidator<TView>, TValidator>();
            services.TryAddScoped<IPostImportHandler<TView, TId>, TPostImportHandler>();

            return services;
        }
    }
}

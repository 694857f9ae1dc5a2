/*
 * Contract for importing patient data, either from history or from a JSON file at a given path,
 * and for exporting it as strings, for all patients or for one patient ID. Every operation is
 * asynchronous and cancellable, and IsLicensed is a flag callers can read and set.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRa.Common.AFF
{
    public interface IAutoFormFiller
    {
        bool IsLicensed { get; set; }

        Task ImportHistoryAsync(CancellationToken cancellationToken);
        Task ImportJsonAsync(string patFilePath, CancellationToken cancellationToken);
        Task<string> ExportJsonAsync(CancellationToken cancellationToken);
        Task<string> ExportJsonAsync(string patientID, CancellationToken cancellationToken);
        Task<string> ExportMedicalHistoryAsync(CancellationToken cancellationToken);
        Task<IReadOnlyCollection<DocType>> GetDocTypesAsync(CancellationToken cancellationToken);
        Task<string> ExportReferralsAsync(CancellationToken cancellationToken);
    }
}

/*
 * Contract for importing a received patient file and removing old saved copies.
 */
using System.Threading.Tasks;

namespace AlsaVia.Server.ExtractAndImport
{
    public interface IPatientImporter
    {
        Task ImportPatientAsync(string patientName, string filePath);

        void CleanUpOldFiles();
    }
}

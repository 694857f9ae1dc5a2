using System.Threading.Tasks;

namespace AlsaVia.Server
{
    public sealed partial class App
    {
        /// <summary>
        /// The current patient's JSON from the form filler in a temp file, or null on failure.
        /// </summary>
        private Task<string> ExportJsonToFileAsync()
        {
            return this.ExportToFileAsync(this.autoFormFiller.ExportJsonAsync);
        }

        /// <summary>
        /// The current patient's medical history from the form filler in a temp file, or null on
        /// failure.
        /// </summary>
        private Task<string> ExportMedicalHistoryToFileAsync()
        {
            return this.ExportToFileAsync(this.autoFormFiller.ExportMedicalHistoryAsync);
        }
    }
}

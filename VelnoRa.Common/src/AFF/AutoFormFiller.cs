/*
 * Runs an external form filler executable, whose path comes from ServerExtractAndImportSettings,
 * as a child process for each call and returns what it writes to standard output. Each public
 * method picks an operation argument and calls RunAsync. RunAsync starts the process through
 * RunProcess, gathers standard output and error through asynchronous line reads, and completes a
 * TaskCompletionSource when the process exits or the token is cancelled. Text on standard error
 * becomes an AutoFormFillerException, and cancellation kills the process and raises
 * AutoFormFillerTimeoutException. GetDocTypesAsync parses the returned text as JSON, and
 * IsLicensed and ShowUI are read each time a process starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.ExtractAndImport;
using VelnoRa.Common.IO;
using VelnoRa.Common.Settings;
using Newtonsoft.Json;
using NLog;

namespace VelnoRa.Common.AFF
{
    public sealed class AutoFormFiller : IAutoFormFiller
    {
        private const string ImportJsonFormFillerArgument = "write";
        private const string ExportJsonFormFillerArgument = "read_return";
        private const string ExportMedicalHistoryFormFillerArgument = "read_medical_return";
        private const string ImportHistoryFormFillerArgument = "history";
        private const string ReadDocTypesFormFillerArgument = "read_doc_types_return";
        private const string ReadReferralsFormFillerArgument = "read_referrals_return";
        /// <summary>
        /// Shared by all instances; each run takes the next value atomically, so concurrent runs
        /// log under distinct numbers starting at 1.
        /// </summary>
        private static long runCounter;
        private readonly ISettingsManager settingsManager;
        private readonly IFileSystem fileSystem;
        private readonly ILogger log;
        public AutoFormFiller(ISettingsManager settingsManager, IFileSystem fileSystem, ILogger log)
        {
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            this.fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            // Both default to true, so runs are allowed and the tool starts without the -no_ui
            // flag until a caller changes them; each is read when a process starts.
            IsLicensed = true;
            ShowUI = true;
        }
        public bool IsLicensed { get; set; }

        public bool ShowUI { get; set; }

        public Task ImportHistoryAsync(CancellationToken cancellationToken)
        {
            return RunAsync(cancellationToken, ImportHistoryFormFillerArgument);
        }

        public Task ImportJsonAsync(string patFilePath, CancellationToken cancellationToken)
        {
            return RunAsync(cancellationToken, ImportJsonFormFillerArgument, patFilePath);
        }

        public Task<string> ExportJsonAsync(CancellationToken cancellationToken)
        {
            return RunAsync(cancellationToken, ExportJsonFormFillerArgument);
        }

        public Task<string> ExportJsonAsync(string patientID, CancellationToken cancellationToken)
        {
            // Adds -patient_id and the ID as two more separately quoted arguments after
            // read_return.
            return RunAsync(cancellationToken, ExportJsonFormFillerArgument, "-patient_id", patientID);
        }

        public Task<string> ExportMedicalHistoryAsync(CancellationToken cancellationToken)
        {
            return RunAsync(cancellationToken, ExportMedicalHistoryFormFillerArgument);
        }

        public Task<string> ExportReferralsAsync(CancellationToken cancellationToken)
        {
            return RunAsync(cancellationToken, ReadReferralsFormFillerArgument);
        }

        public async Task<IReadOnlyCollection<DocType>> GetDocTypesAsync(CancellationToken cancellationToken)
        {
            // The tool's standard output is parsed as a JSON object whose document_types array
            // becomes the result.
            string output = await RunAsync(cancellationToken, ReadDocTypesFormFillerArgument).ConfigureAwait(false);
            DocTypesOutput docTypesOutput = JsonConvert.DeserializeObject<DocTypesOutput>(output);
            log.Debug("Found {0} doc types", docTypesOutput.DocumentTypes.Count);
            return docTypesOutput.DocumentTypes;
        }

        /// <summary>
        /// Passed to every run through the -config argument.
        /// </summary>
        private static string ConfigFilePath
        {
            get { return Path.Combine(ApplicationInfo.CommonDataDirectory, "config.yml"); }
        }

        private async Task<string> RunAsync(CancellationToken cancellationToken, params string[] args)
        {
            long runNumber = Interlocked.Increment(ref runCounter);
            try
            {
                // start process; disposed when the run ends
                using Process process = RunProcess(args);
                log.Debug("Started successfully #{0}: {1} {2}", runNumber, process.StartInfo.FileName,
                    process.StartInfo.Arguments);
                // Both handlers are attached before their BeginReadLine calls, so no line arrives
                // without a handler; each line is appended with a newline, including the null that
                // marks the end of a stream.
                var errorBuilder = new System.Text.StringBuilder();
                DataReceivedEventHandler errorHandler = (sender, eventArgs) => errorBuilder.AppendLine(eventArgs.Data);
                process.ErrorDataReceived += errorHandler;
                process.BeginErrorReadLine();
                var outputBuilder = new System.Text.StringBuilder();
                DataReceivedEventHandler outputHandler = (sender, eventArgs) => outputBuilder.AppendLine(eventArgs.Data);
                process.OutputDataReceived += outputHandler;
                process.BeginOutputReadLine();
                var tcs = new TaskCompletionSource<string>();
                // Set to 1 by the first caller of the exit handler; Interlocked.Exchange lets only
                // one of the Exited event and the HasExited check below go on.
                var exitHandled = 0;
                EventHandler exitedHandler = null;
                exitedHandler = (sender, e) =>
                {
                    // Runs once, from Exited or from the check below. Unhooks itself, lets both
                    // reads reach the end of the streams (Exited can come first), then stops them
                    // before taking the text, so the captured output is complete and stays fixed
                    // for this run.
                    if (Interlocked.Exchange(ref exitHandled, 1) == 1)
                        return;
                    process.Exited -= exitedHandler;
                    process.WaitForExit();
                    process.CancelOutputRead();
                    process.OutputDataReceived -= outputHandler;
                    var output = outputBuilder.ToString();
                    process.CancelErrorRead();
                    process.ErrorDataReceived -= errorHandler;
                    var error = errorBuilder.ToString();
                    log.Debug("Run #{0} finished: output [{1}], error [{2}]", runNumber, output, error);
                    // Success depends only on standard error, not on the exit code. An empty
                    // stream still leaves a lone newline from the end-of-stream event, which is
                    // why whitespace is tested; any other text fails the run and is stored in
                    // Error.
                    if (string.IsNullOrWhiteSpace(error))
                    {
                        tcs.TrySetResult(output);
                    }
                    else
                    {
                        tcs.TrySetException(new AutoFormFillerException("Internal auto form filler error.")
                            {Error = error});
                    }
                };
                process.Exited += exitedHandler;
                // A tool that exited before the handler was attached raises no Exited for it.
                if (process.HasExited)
                    exitedHandler(process, EventArgs.Empty);
                // Cancellation is reported as a timeout and stops the tool. Disposing the
                // registration after the await stops a late cancel from firing once the run has
                // finished.
                using (cancellationToken.Register(() =>
                {
                    // Unhooked first so the Exited event raised by the kill does not also start
                    // the normal completion path.
                    process.Exited -= exitedHandler;
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception exception) when (exception is InvalidOperationException || exception is Win32Exception)
                    {
                        // The tool has exited meanwhile.
                    }
                    process.CancelOutputRead();
                    process.OutputDataReceived -= outputHandler;
                    var output = outputBuilder.ToString();
                    process.CancelErrorRead();
                    process.ErrorDataReceived -= errorHandler;
                    var error = errorBuilder.ToString();
                    log.Warn("Run #{0} timed out: output [{1}], error [{2}]", runNumber, output, error);
                    // Whichever of this callback and the exit handler completes the task first
                    // wins; the other's TrySet call does nothing.
                    tcs.TrySetException(new AutoFormFillerTimeoutException("Auto form filler execution timed out."){Error = error});
                }))
                {
                    // Exceptions set on the task are rethrown here and pass through the catch
                    // blocks below.
                    return await tcs.Task.ConfigureAwait(false);
                }
            }
            catch (AutoFormFillerException exception)
            {
                log.Error(exception, "Run #{0} failed", runNumber);
                throw;
            }
            catch (Exception exception)
            {
                log.Error(exception, "Unexpected error during run #{0}", runNumber);
                throw new AutoFormFillerException("Unknown auto form filler error.", exception);
            }
        }

        private Process RunProcess(IEnumerable<string> args)
        {
            // Checked before settings are read, so an unlicensed instance never touches settings
            // or the file system.
            if (!IsLicensed)
            {
                throw new AutoFormFillerNotLicensedException();
            }

            // A missing settings object and a missing executable both fail before any process is
            // created.
            ServerExtractAndImportSettings settings = settingsManager.GetSettings<ServerExtractAndImportSettings>();
            if (settings == null)
            {
                throw new AutoFormFillerRunFailedException("Could not find auto form filler path in settings.");
            }

            if (!fileSystem.FileExists(settings.ExtractorPath))
            {
                throw new AutoFormFillerRunFailedException($"Could not find auto form filler at {settings.ExtractorPath}.");
            }

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = settings.ExtractorPath,
                    // Arguments with spaces need to be quoted.
                    Arguments = string.Join(" ", args.Select(a => $@"""{a}""")) + (ShowUI ? "" : " -no_ui") + $@" -config ""{ConfigFilePath}""",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                log.Debug("Starting process {0} {1}", startInfo.FileName, startInfo.Arguments);
                Process process = new Process
                {
                    EnableRaisingEvents = true,
                    StartInfo = startInfo
                };
                process.Start();
                return process;
            }
            catch (Exception exception)
            {
                throw new AutoFormFillerRunFailedException("Failed to start auto form filler process.", exception);
            }
        }
    }
}

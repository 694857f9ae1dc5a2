// Stand-in for the external form filler that AutoFormFiller runs (auto_form_filler.exe). It keeps
// the practice's patients in practice.json beside itself (or in the file AFF_DATA names) and takes
// the commands AutoFormFiller passes:
//   write <patient file>        imports the patient file and makes that patient the open one
//   read_return [-patient_id ID] prints the open patient, or the one with that ID
//   read_medical_return         prints the open patient's medical history
//   read_referrals_return       prints the referrals of all patients
//   read_doc_types_return       prints {"document_types": [...]}
//   history                     imports the open patient's prior forms (recorded in the data file)
// with -no_ui and -config <config.yml>. The config file names the practice software; every run
// records the command and that name in the data file. Any failure goes to stderr.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FormFiller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                var arguments = args.ToList();
                var configPath = TakeOption(arguments, "-config");
                var patientID = TakeOption(arguments, "-patient_id");
                arguments.Remove("-no_ui");
                if (arguments.Count == 0)
                    throw new ArgumentException("No command given.");

                var dataPath = Environment.GetEnvironmentVariable("AFF_DATA")
                    ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "practice.json");
                var lockPath = dataPath + ".lock";
                using (Lock(lockPath))
                {
                    try
                    {
                        return Run(arguments, dataPath, configPath, patientID);
                    }
                    finally
                    {
                        File.Delete(lockPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("auto_form_filler: " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// One run at a time works on the practice's data. The lock file holds the run's process
        /// ID, so the lock of a run that was killed is taken over.
        /// </summary>
        private static IDisposable Lock(string lockPath)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; System.Threading.Thread.Sleep(50))
            {
                try
                {
                    var stream = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    var id = System.Text.Encoding.ASCII.GetBytes(System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
                    stream.Write(id, 0, id.Length);
                    stream.Flush();
                    return stream;
                }
                catch (IOException) when (File.Exists(lockPath) && DateTime.UtcNow < deadline)
                {
                    try
                    {
                        if (int.TryParse(File.ReadAllText(lockPath), out var owner))
                            System.Diagnostics.Process.GetProcessById(owner);
                    }
                    catch (ArgumentException)
                    {
                        File.Delete(lockPath);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private static int Run(List<string> arguments, string dataPath, string configPath, string patientID)
        {
            {
                var practice = File.Exists(dataPath) ? JObject.Parse(File.ReadAllText(dataPath)) : new JObject();
                var patients = (JObject)(practice["patients"] ?? (practice["patients"] = new JObject()));
                var runs = (JArray)(practice["runs"] ?? (practice["runs"] = new JArray()));
                runs.Add(new JObject { ["command"] = arguments[0], ["dental_system_name"] = ReadDentalSystemName(configPath) });

                switch (arguments[0])
                {
                    case "write":
                        if (arguments.Count < 2)
                            throw new ArgumentException("write needs a patient file.");
                        var patient = JObject.Parse(File.ReadAllText(arguments[1]));
                        var id = (string)patient["patient_id"] ?? Guid.NewGuid().ToString("N");
                        patient["patient_id"] = id;
                        patients[id] = patient;
                        practice["current"] = id;
                        break;
                    case "read_return":
                        Console.Write(GetPatient(practice, patientID).ToString(Formatting.None));
                        break;
                    case "read_medical_return":
                        Console.Write((GetPatient(practice, null)["medical_history"] ?? new JObject()).ToString(Formatting.None));
                        break;
                    case "read_referrals_return":
                        var referrals = patients.Properties().SelectMany(p => (p.Value["referrals"] as JArray) ?? new JArray());
                        Console.Write(new JArray(referrals).ToString(Formatting.None));
                        break;
                    case "read_doc_types_return":
                        Console.Write(new JObject { ["document_types"] = practice["document_types"] ?? new JArray() }.ToString(Formatting.None));
                        break;
                    case "history":
                        var current = GetPatient(practice, null);
                        current["history_imported"] = (int?)current["history_imported"] + 1 ?? 1;
                        break;
                    default:
                        throw new ArgumentException($"Unknown command \"{arguments[0]}\".");
                }

                File.WriteAllText(dataPath, practice.ToString());
                return 0;
            }
        }

        private static JObject GetPatient(JObject practice, string patientID)
        {
            var id = patientID ?? (string)practice["current"];
            if (id == null || !(practice["patients"]?[id] is JObject patient))
                throw new InvalidOperationException(patientID == null ? "No patient is open." : $"No patient with ID {patientID}.");
            return patient;
        }

        private static string TakeOption(List<string> arguments, string name)
        {
            var index = arguments.IndexOf(name);
            if (index < 0 || index + 1 >= arguments.Count)
                return null;
            var value = arguments[index + 1];
            arguments.RemoveRange(index, 2);
            return value;
        }

        /// <summary>
        /// The "dental_system_name" of the YAML config, or null when there is none.
        /// </summary>
        private static string ReadDentalSystemName(string configPath)
        {
            if (configPath == null || !File.Exists(configPath))
                return null;
            return File.ReadAllLines(configPath)
                .Select(line => line.Split(new[] { ':' }, 2))
                .Where(parts => parts.Length == 2 && parts[0].Trim() == "dental_system_name")
                .Select(parts => parts[1].Trim())
                .FirstOrDefault();
        }
    }
}

/*
 * Appointment record bound by Json.NET to snake_case keys; several property names differ from
 * their keys, so search by the JsonProperty names.
 */
using System;
using Newtonsoft.Json;

namespace VelnoRa.Common.Account
{
    public sealed class Appointment
    {
        [JsonProperty("appointment_id")]
        public int AppointmentID { get; set; }

        [JsonProperty("appointment_clinic_id")]
        public int AppointmentClinicID { get; set; }

        /// <summary>
        /// Start and end times are parsed from start_at and end_at with Json.NET's default date
        /// handling.
        /// </summary>
        [JsonProperty("start_at")]
        public DateTime AppointmentStartDate { get; set; }

        [JsonProperty("end_at")]
        public DateTime AppointmentEndDate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("opt_id")]
        public string OptID { get; set; }

        /// <summary>
        /// Nullable, so a JSON null in client_external_id or patient_clinic_id binds as null; the
        /// appointment IDs above are plain ints.
        /// </summary>
        [JsonProperty("client_external_id")] 
        public int? ClientID { get; set; }

        [JsonProperty("patient_clinic_id")]
        public int? ClientClinicID { get; set; }

        [JsonProperty("client_first_name")]
        public string ClientFirstName { get; set; }

        [JsonProperty("client_last_name")]
        public string ClientLastName { get; set; }

        [JsonProperty("client_email")]
        public string ClientEmail { get; set; }

        [JsonProperty("client_phone_number")]
        public string ClientPhone { get; set; }

    }
}

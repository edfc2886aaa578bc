/*
 * Plain data shapes that Json.NET serializes into the bodies of analytics posts and the install
 * email: one per LogType_e, plus the entry type read back from the error log. Property names are
 * the JSON keys exactly as written.
 */
using System;
using Newtonsoft.Json;

namespace Analytics
{
    /// <summary>
    /// Carries only identity, address and version fields, with no counters or log.
    /// </summary>
    public class ActivationJSON
    {
        public DateTime log_date { get; set; }
        public string email { get; set; }
        public string ip_address { get; set; }
        public string solidworks_version { get; set; }
        public string versa_note_version { get; set; }
    }

    /// <summary>
    /// Adds the user's issue text, the contact preference and the current template and note XML to
    /// the fields a usage report carries.
    /// </summary>
    public class DiagnosticsJSON
    {
        public DateTime log_date { get; set; }
        public string email { get; set; }
        public string ip_address { get; set; }
        public string solidworks_version { get; set; }
        public string versa_note_version { get; set; }
        public int trial_usage { get; set; }
        public int purchased_usage { get; set; }
        public int admin_usage { get; set; }
        public string admin_load_time { get; set; }
        public bool do_not_contact { get; set; }
        public string issue_details { get; set; }
        public string vnt_template { get; set; }
        public string xml_note_data { get; set; }
        /// <summary>
        /// Filled from the array GetErrorLogText builds, so each logged entry must use the keys
        /// mapped in ErrorJSON.
        /// </summary>
        public ErrorJSON[] error_log { get; set; }
    }

    public class InstallJSON
    {
        public DateTime log_date { get; set; }
        public string email { get; set; }
        public string ip_address { get; set; }
        public string solidworks_version { get; set; }
        public string versa_note_version { get; set; }
        public bool install_failed { get; set; }
        public bool clicked_help_link { get; set; }
    }

    public class UsageJSON
    {
        public DateTime log_date { get; set; }
        public string email { get; set; }
        public string ip_address { get; set; }
        public string solidworks_version { get; set; }
        public string versa_note_version { get; set; }
        public int trial_usage { get; set; }
        public int purchased_usage { get; set; }
        public int admin_usage { get; set; }
        public string admin_load_time { get; set; }
        public ErrorJSON[] error_log { get; set; }
    }

    public class ErrorJSON
    {
        [JsonProperty(PropertyName = "@t")]
        public string time { get; set; }

        [JsonProperty(PropertyName = "@mt")]
        public string exception { get; set; }

        [JsonProperty(PropertyName = "@x")]
        public string details { get; set; }
    }
}

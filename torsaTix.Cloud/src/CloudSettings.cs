using System;

namespace torsaTix.Cloud
{
    /// <summary>
    /// Server addresses the code names; each defaults to the code's URL and can be pointed elsewhere
    /// (tests, or the environment variable named beside it).
    /// </summary>
    public static class CloudSettings
    {
        public static string UploadUrl { get; set; } = Env("TORSATIX_UPLOAD_URL", "http://uploads.example/upload.php");
        public static string DiagnosisUrl { get; set; } = Env("TORSATIX_DIAGNOSIS_URL", "https://cloud.example/api/vendor/device/diagnosis/");
        public static string ProbeDiagnosisUrl { get; set; } = Env("TORSATIX_PROBE_DIAGNOSIS_URL", "https://diagnosis.example/api/device/diagnosis/");
        public static string ResetUrl { get; set; } = Env("TORSATIX_RESET_URL", "https://demo.cloud.example/api/vendor/device/reset/");
        public static string FirmwareReleaseUrl { get; set; } = Env("TORSATIX_RELEASE_URL", "https://updates.example/firmware/release.json");
        public static string CloudTracUrl { get; set; } = Env("TORSATIX_CLOUDTRAC_URL", "https://cloud.example:6009/controller?");
        public static string SolraRioUrl { get; set; } = Env("TORSATIX_SOLRARIO_URL", "https://solrario.example/");

        static string Env(string name, string url) => Environment.GetEnvironmentVariable(name) ?? url;
    }
}

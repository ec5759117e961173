using System;
using System.Diagnostics;
using System.IO;

namespace Solrarel.Tests
{
    /// <summary>
    /// Runs the service stand-in (stubs/service) as a separate process for one test class, with the
    /// one account it accepts and a folder for uploads.
    /// </summary>
    public class ServiceStandIn : IDisposable
    {
        public const string Username = "streamer";
        public const string Password = "correct horse";
        public const string Otp = "123456";
        /// <summary>The newest version the stand-in's update check offers, and the file it offers.</summary>
        public const string NewestVersion = "1.2.3.4";
        public static readonly byte[] UpdateFile = { 0x50, 0x4B, 0x05, 0x06 };

        private readonly Process process;

        public string Url { get; }
        public string UploadsDir { get; }

        public ServiceStandIn() : this(null) { }

        /// <param name="options">More start options for the account, or null.</param>
        protected ServiceStandIn(string options)
        {
            UploadsDir = Path.Combine(Path.GetTempPath(), "solrarel-uploads-" + Guid.NewGuid().ToString("N"));
            string update = Path.Combine(Directory.CreateDirectory(UploadsDir).FullName, "solrarel-update.zip");
            File.WriteAllBytes(update, UpdateFile);
            // The test assembly is not shadow-copied (test.runsettings); the stand-in is built beside it.
            string dll = Path.Combine(Path.GetDirectoryName(typeof(ServiceStandIn).Assembly.Location), "service", "solrarel-service-standin.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --username {Username} --password \"{Password}\" --uploads \"{UploadsDir}\" --version {NewestVersion} --download \"{update}\"" + (options != null ? " " + options : ""))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening on "))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("the service stand-in did not start");
            }
            Url = line.Substring("Listening on ".Length).Trim();
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>The service stand-in whose account needs a one-time code after its password.</summary>
    public class OtpServiceStandIn : ServiceStandIn
    {
        public OtpServiceStandIn() : base("--otp " + Otp) { }
    }

    /// <summary>The service stand-in whose account's sign-in is held up for email verification.</summary>
    public class HeldUpEmailServiceStandIn : ServiceStandIn
    {
        public HeldUpEmailServiceStandIn() : base("--email-verified held-up") { }
    }
}

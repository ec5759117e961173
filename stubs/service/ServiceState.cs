// Stand-in for the online service: what it holds in memory. Each area adds its own part of this
// partial class in its own file.
namespace ServiceStandIn;

public partial class ServiceState
{
    public ServiceState(string username, string password, string otp, string uploadsDir)
    {
        Username = username;
        Password = password;
        Otp = otp;
        UploadsDir = uploadsDir;
        Directory.CreateDirectory(uploadsDir);
    }

    /// <summary>The one account the stand-in accepts.</summary>
    public string Username { get; }
    public string Password { get; }
    /// <summary>The one-time code the account needs after its password, or null.</summary>
    public string Otp { get; }
    /// <summary>Where uploaded files are stored.</summary>
    public string UploadsDir { get; }
    /// <summary>The URL the stand-in listens on, as http://127.0.0.1:PORT.</summary>
    public string BaseUrl { get; set; }
    /// <summary>The newest version the update check offers, and the file it offers as its download, or null.</summary>
    public Version Version;
    public string Download;

    public readonly object Sync = new object();
}

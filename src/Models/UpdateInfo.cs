/*
 * Entry of the update feed; UpdateService treats a blank LatestVersion as no feed and parses it as
 * a dotted version.
 */
namespace TalneRo.Models;

public class UpdateInfo
{
    public string LatestVersion { get; set; } = "";
    public string ReleaseDate { get; set; } = "";
    public string FileSize { get; set; } = "";
    public string MinOs { get; set; } = "";
    public string ReleaseNotes { get; set; } = "";
    public string DownloadUrl { get; set; } = "";
}

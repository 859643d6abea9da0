/*
 * Keeps the named watermark profiles as an indented JSON array in one file. Every public call
 * reads the whole file again, and every change rewrites the whole file, so nothing is cached
 * between calls. Lookups compare names exactly, with case and whitespace significant. A missing
 * file reads as an empty list, and the folder is created on the first write. Tests pass their own
 * path through the second constructor.
 */
using Newtonsoft.Json;
using Watermarker.Models;
using Watermarker.Services.Interface;

namespace Watermarker.Services;

/// <summary>
/// 把所有配置保存在用户应用数据文件夹下的一个 JSON 文件中
/// </summary>
public class ConfigurationService : IConfigurationService
{
    private readonly string filePath;

    /// <summary>
    /// Default location: a folder named after the app inside the user's application data folder.
    /// </summary>
    public ConfigurationService()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App.AppName, "profiles.json"))
    {
    }

    public ConfigurationService(string filePath)
    {
        this.filePath = filePath;
    }

    public IEnumerable<IWatermarkProfile> GetAllProfiles() => Read();

    /// <summary>
    /// Returns the first profile with this exact name, or null when none matches.
    /// </summary>
    public IWatermarkProfile? GetProfile(string name) => Read().FirstOrDefault(p => p.Name == name);

    public void SaveProfile(WatermarkProfile profile)
    {
        List<WatermarkProfile> profiles = Read();
        int index = profiles.FindIndex(p => p.Name == profile.Name);
        // A profile whose name already exists is replaced in place, so the order in the file stays
        // the same; a new name is appended at the end.
        if (index >= 0)
        {
            profiles[index] = profile;
        }
        else
        {
            profiles.Add(profile);
        }
        Write(profiles);
    }

    public void DeleteProfile(string name)
    {
        List<WatermarkProfile> profiles = Read();
        // Removes every entry with this name; a name that is not found leaves the list unchanged,
        // but the file is still written again.
        profiles.RemoveAll(p => p.Name == name);
        Write(profiles);
    }

    private List<WatermarkProfile> Read()
    {
        if (!File.Exists(filePath))
        {
            return new List<WatermarkProfile>();
        }
        // If the file holds the JSON literal null, the list is empty rather than null.
        return JsonConvert.DeserializeObject<List<WatermarkProfile>>(File.ReadAllText(filePath)) ?? new List<WatermarkProfile>();
    }

    private void Write(List<WatermarkProfile> profiles)
    {
        // Makes sure the app data subfolder exists; otherwise writing to a fresh profile path
        // would throw.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        File.WriteAllText(filePath, JsonConvert.SerializeObject(profiles, Formatting.Indented));
    }
}

using Watermarker.Models;

namespace Watermarker.Services.Interface;

/// <summary>
/// 保存、读取和删除命名的水印配置
/// </summary>
public interface IConfigurationService
{
    IEnumerable<IWatermarkProfile> GetAllProfiles();

    /// <summary>
    /// 名称不存在时返回 null
    /// </summary>
    IWatermarkProfile? GetProfile(string name);

    /// <summary>
    /// 同名的配置会被替换
    /// </summary>
    void SaveProfile(WatermarkProfile profile);

    void DeleteProfile(string name);
}

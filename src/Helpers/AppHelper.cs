/*
 * Holds the process-wide service container that view models read their services from.
 */
namespace Watermarker.Helpers;

public static class AppHelper
{
    /// <summary>
    /// 程序启动时建立的服务容器
    /// </summary>
    public static IServiceProvider Services { get; set; } = null!;
}

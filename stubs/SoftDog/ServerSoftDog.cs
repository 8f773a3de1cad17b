// Stand-in for the server's licence key (加密锁, a USB device read through its maker's driver),
// which cannot be had here. It never finds a key, so every login stops at the licence check.
namespace SoftDog
{
    /// <summary>
    /// 服务器加密锁（替代品：总是找不到）
    /// </summary>
    public static class ServerSoftDog
    {
        /// <summary>
        /// 查找服务器加密锁
        /// </summary>
        public static bool FindServerKey()
        {
            return false;
        }
    }
}

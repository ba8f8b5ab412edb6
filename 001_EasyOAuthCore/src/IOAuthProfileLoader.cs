using System.Collections.Specialized;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 授权用户配置文件交互接口
    /// </summary>
    public interface IOAuthProfileLoader
    {
        /// <summary>
        /// 读取授权用户配置文件
        /// </summary>
        NameValueCollection LoadProfile();
    }
}

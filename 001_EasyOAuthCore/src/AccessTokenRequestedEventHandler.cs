using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 交互过程中请求AccessToken事件
    /// </summary>
    public delegate void AccessTokenRequestedEventHandler(object sender, EventArgs e);
}

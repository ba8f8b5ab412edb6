using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 交互过程中请求Token事件
    /// </summary>
    public delegate void TokenRequestedEventHandler(object sender, EventArgs e);
}

using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 服务方法调用请求事件
    /// </summary>
    public delegate void ServiceMethodInvokedEventHandler(object sender, EventArgs e);
}

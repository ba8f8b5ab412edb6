using System;

namespace EasyOAuth.Core
{
    /// <summary>
    /// 交互过程中请求Verifier事件
    /// </summary>
    public delegate void VerifierRequestedEventHandler(object sender, EventArgs e);
}

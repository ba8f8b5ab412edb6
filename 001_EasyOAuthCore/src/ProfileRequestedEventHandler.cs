namespace EasyOAuth.Core
{
    /// <summary>
    /// 交互过程中请求Profile事件
    /// </summary>
    public delegate void ProfileRequestedEventHandler(object sender, OAuthProfileRequestedEventArgs e);
}

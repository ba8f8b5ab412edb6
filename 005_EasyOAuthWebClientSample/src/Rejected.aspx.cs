/*
 * Page whose load handler does nothing, so labelFailedReason, declared in its designer part, keeps
 * whatever text the page markup gives it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using EasyOAuth.Core;
using EasyOAuth.WebUtility;
using EasyOAuth.Providers;
using EasyOAuth.Providers.Web;

namespace EasyOAuth.WebClient.Sample
{
    public partial class Rejected : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}

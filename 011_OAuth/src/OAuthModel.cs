using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.IO;
using EasyOAuth.Core;

namespace OAuth
{
    #region OAuthConfigurationSection Element

    #region Provider
    /// <summary>
    /// Provider Element define
    /// </summary>
    public class OAuthConfigurationProviderElement : ConfigurationElement
    {
        /// <summary>
        /// Unig Name
        /// </summary>
        [ConfigurationProperty("provider", IsKey = true, IsRequired = true)]
        public string Provider
        {
            // Provider is the collection key, so each entry needs a distinct value.
            get
            {
                return (this["provider"]).ToString();
            }
        }

        /// <summary>
        /// Provider Assembly
        /// </summary>
        [ConfigurationProperty("assembly", IsKey = false, IsRequired = true)]
        public string ProviderAssembly
        {
            get
            {
                return (this["assembly"]).ToString();
            }
        }

        /// <summary>
        /// Provider Type
        /// </summary>
        [ConfigurationProperty("type", IsKey = false, IsRequired = true)]
        public string ProviderType
        {
            get { return (this["type"]).ToString(); }
        }

        /// <summary>
        /// Consumer Key
        /// </summary>
        [ConfigurationProperty("consumerKey", IsRequired = true)]
        public string Key
        {
            get { return (this["consumerKey"]).ToString(); }
        }

        /// <summary>
        /// Consumer Secret
        /// </summary>
        [ConfigurationProperty("consumerSecret", IsRequired = true)]
        public string Secret
        {
            get { return (this["consumerSecret"]).ToString(); }
        }

        /// <summary>
        /// Scope
        /// </summary>
        [ConfigurationProperty("scope", IsRequired = true)]
        public string Scope
        {
            get { return (this["scope"]).ToString(); }
        }

        /// <summary>
        /// OAuth Version
        /// </summary>
        [ConfigurationProperty("version", IsRequired = false, DefaultValue="1.0")]
        public string Version
        {
            // Version, callback and signature method fall back to "1.0", "oob" and "HMAC-SHA1"
            // when the attributes are left out.
            get { return (this["version"]).ToString(); }
        }

        /// <summary>
        /// Callback URL
        /// </summary>
        [ConfigurationProperty("callback", IsRequired = false, DefaultValue="oob")]
        public string Callback
        {
            get { return (this["callback"]).ToString(); }
        }

        /// <summary>
        /// Signature Method
        /// </summary>
        [ConfigurationProperty("signatureMethod", IsRequired=false, DefaultValue="HMAC-SHA1")]
        public string SignatureMethod
        {
            get { return (this["signatureMethod"]).ToString(); }
        }

        /// <summary>
        /// Request Token URL
        /// </summary>
        [ConfigurationProperty("requestTokenUrl", IsRequired = true)]
        public string RequestTokenUrl
        {
            get { return (this["requestTokenUrl"]).ToString(); }
        }

        /// <summary>
        /// Consent URL
        /// </summary>
        [ConfigurationProperty("consentUrl", IsRequired = true)]
        public string ConsentUrl
        {
            get { return (this["consentUrl"]).ToString(); }
        }

        /// <summary>
        /// Request Access Token URL
        /// </summary>
        [ConfigurationProperty("requestAccessTokenUrl", IsRequired = true)]
        public string RequestAccessTokenUrl
        {
            get { return (this["requestAccessTokenUrl"]).ToString(); }
        }

       
    }
    #endregion

    #region Provider Collection
    /// <summary>
    /// Provider element collection
    /// </summary>
    public class OAuthAccessTokenPersistProviderElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // AddRemoveClearMap lets the configuration use add, remove and clear entries,
                // which are keyed by Name through GetElementKey.
                return ConfigurationElementCollectionType.AddRemoveClearMap;
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new OAuthAccessTokenPersistProviderElement();
        }

        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new OAuthAccessTokenPersistProviderElement();
        }

        public OAuthAccessTokenPersistProviderElement FirstElement()
        {
            // Returns null when the collection is empty.
            OAuthAccessTokenPersistProviderElement LoReturn = null;
            foreach (OAuthAccessTokenPersistProviderElement e in this)
            {
                LoReturn = e;
                break;
            }
            return LoReturn;
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((OAuthAccessTokenPersistProviderElement)element).Name;
        }

        public OAuthAccessTokenPersistProviderElement FindElementByKey(object Key)
        {
            // Keys are compared as strings, with case taken into account. The first element whose
            // name matches is returned, and null is returned when none matches.
            object LoVal = null;
            foreach (OAuthAccessTokenPersistProviderElement e in this)
            {
                LoVal = GetElementKey(e);
                if (LoVal.ToString() == Key.ToString()) return e;
            }
            return null;
        }
    }
    #endregion

    #region Persist Token Provider Configuration Element
    /// <summary>
    /// Provider Element define
    /// </summary>
    public class OAuthAccessTokenPersistProviderElement : ConfigurationElement
    {
        /// <summary>
        /// Unique Name
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get
            {
                return (this["name"]).ToString();
            }
        }

        /// <summary>
        /// Provider Type
        /// </summary>
        [ConfigurationProperty("provider", IsRequired = true)]
        public string ProviderType
        {
            get { return (this["provider"]).ToString(); }
        }

        /// <summary>
        /// Store Connections Stirng
        /// </summary>
        [ConfigurationProperty("connectionString", IsRequired = true)]
        public string ConnectionString
        {
            get { return (this["connectionString"]).ToString(); }
        }
    }
    #endregion
 
    #endregion

    #region PersistXmlProvider
    /// <summary>
    /// Persist Provider to keep OAuth Access Token Pair
    /// </summary>
    public class PersistXmlProvider : IPersistProvider
    {
        /// <summary>
        /// File name of the access token store
        /// </summary>
        private static string AccessTokensFileName = "OAuthAccessTokens.dat";

        /// <summary>
        /// Dummy Implementation
        /// </summary>
        /// <param name="ConnectionString">Not used</param>
        public void SetConnectionString(string ConnectionString)
        {
        }

        /// <summary>
        /// Persist the access token pair into the XML token file
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <param name="OAuthProviderUserID">OAuth Provider UserID</param>
        /// <param name="AccessToken">Access Token String </param>
        /// <param name="TokenSecret">Access Token Secret</param>
        /// <param name="ExpireDate">Access Token Expire Time</param>
        public void PersistAccessToken(string UserID, string ProviderType, string OAuthProviderUserID, string AccessToken, string TokenSecret, DateTime ExpireDate)
        {
            // Load Data Store
            XmlDocument Doc = new XmlDocument();
            // The resolver is cleared so that loading the store never fetches external DTDs or
            // entities. Only the local file's own content is parsed.
            Doc.XmlResolver = null;
            // The store path is built from the process's current working directory, not the
            // application folder. If the working directory changes between calls, a different file
            // is read or created.
            if (File.Exists(Environment.CurrentDirectory + "\\" + AccessTokensFileName))
                Doc.Load(Environment.CurrentDirectory + "\\" + AccessTokensFileName);
            else
                Doc.LoadXml("<tokens></tokens>");
            // Add Record
            XmlNode SingleToken = Doc.DocumentElement.SelectSingleNode("//tokens/token[@provider='" + ProviderType + "' and @userID='" + UserID + "']");
            // There is at most one token element per user and provider type. Every lookup selects
            // by both attributes, so a later save replaces only that user's earlier values.
            XmlNode AttrTokenUserID = null;
            XmlNode AttrTokenProvider = null;
            XmlNode AttrTokenProviderUserID = null;
            XmlNode AttrTokenValue = null;
            XmlNode AttrTokenSecret = null;
            XmlNode AttrTokenExpireDate = null;
            // When no record exists, a new element is built with all six attributes. This keeps
            // the update branch's precondition that every attribute is present.
            if (SingleToken == null)
            {
                // Add
                SingleToken = Doc.CreateNode(XmlNodeType.Element, "token", null);
                AttrTokenUserID = Doc.CreateNode(XmlNodeType.Attribute, "userID", null);
                AttrTokenUserID.Value = UserID;
                SingleToken.Attributes.SetNamedItem(AttrTokenUserID);
                AttrTokenProvider = Doc.CreateNode(XmlNodeType.Attribute, "provider", null);
                AttrTokenProviderUserID = Doc.CreateNode(XmlNodeType.Attribute, "providerUserID", null);
                AttrTokenValue = Doc.CreateNode(XmlNodeType.Attribute, "tokenValue", null);
                AttrTokenSecret = Doc.CreateNode(XmlNodeType.Attribute, "tokenSecret", null);
                AttrTokenExpireDate = Doc.CreateNode(XmlNodeType.Attribute, "expireDate", null);
                AttrTokenProvider.Value = ProviderType;
                AttrTokenProviderUserID.Value = OAuthProviderUserID;
                AttrTokenValue.Value = AccessToken;
                AttrTokenSecret.Value = TokenSecret;
                // This format must stay identical to the one passed to ParseExact in
                // RetriveAccessToken and IsAccessTokenValid, or stored dates stop parsing. Neither
                // side passes a culture, so both use the current culture's date separator. HH is
                // the 24-hour clock, so times in the afternoon round-trip without an AM/PM marker.
                AttrTokenExpireDate.Value = ExpireDate.ToString("yyyy/MM/dd HH:mm:ss");
                SingleToken.Attributes.SetNamedItem(AttrTokenProvider);
                SingleToken.Attributes.SetNamedItem(AttrTokenProviderUserID);
                SingleToken.Attributes.SetNamedItem(AttrTokenValue);
                SingleToken.Attributes.SetNamedItem(AttrTokenSecret);
                SingleToken.Attributes.SetNamedItem(AttrTokenExpireDate);
                Doc.DocumentElement.AppendChild(SingleToken);
            }
            else
            {
                // Update
                AttrTokenProvider = SingleToken.Attributes.GetNamedItem("provider");
                AttrTokenProviderUserID = SingleToken.Attributes.GetNamedItem("providerUserID");
                AttrTokenValue = SingleToken.Attributes.GetNamedItem("tokenValue");
                AttrTokenSecret = SingleToken.Attributes.GetNamedItem("tokenSecret");
                AttrTokenExpireDate = SingleToken.Attributes.GetNamedItem("expireDate");
                AttrTokenProvider.Value = ProviderType;
                AttrTokenProviderUserID.Value = OAuthProviderUserID;
                AttrTokenValue.Value = AccessToken;
                AttrTokenSecret.Value = TokenSecret;
                AttrTokenExpireDate.Value = ExpireDate.ToString("yyyy/MM/dd HH:mm:ss");
            }

            // Save rewrites the whole file, including every other provider's record, from the
            // document loaded at the start of this call.
            Doc.Save(Environment.CurrentDirectory + "\\" + AccessTokensFileName);
            Doc = null;
        }

        /// <summary>
        /// Retrive the Access Token Pair from the XML token file and the expire date is checked.
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <param name="OAuthProviderUserID">OAuth Provider UserID</param>
        /// <param name="AccessToken">Access Token String</param>
        /// <param name="TokenSecret">Access Token Secret</param>
        /// <param name="ExpireDate">Access Token Expire Time</param>
        public void RetriveAccessToken(string UserID, string ProviderType, out string OAuthProviderUserID, out string AccessToken, out string TokenSecret, out DateTime ExpireDate)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            // A missing file is reported with the same error as a missing record, so callers
            // cannot tell the two apart.
            if (File.Exists(Environment.CurrentDirectory + "\\" + AccessTokensFileName) == false)
            {
                Doc = null;
                throw new OAuthException("ERROR_PERSISTED_ACCESS_TOKEN_IS_NOT_EXIST");
            }
            Doc.Load(Environment.CurrentDirectory + "\\" + AccessTokensFileName);

            XmlNode SingleToken = Doc.DocumentElement.SelectSingleNode("//tokens/token[@provider='" + ProviderType + "' and @userID='" + UserID + "']");
            if (SingleToken == null)
            {
                Doc = null;
                throw new OAuthException("ERROR_PERSISTED_ACCESS_TOKEN_IS_NOT_EXIST"); 
            }

            XmlNode AttrTokenValue = SingleToken.Attributes.GetNamedItem("tokenValue");
            XmlNode AttrProviderUserID = SingleToken.Attributes.GetNamedItem("providerUserID");
            XmlNode AttrTokenSecret = SingleToken.Attributes.GetNamedItem("tokenSecret");
            XmlNode AttrTokenExpireDate = SingleToken.Attributes.GetNamedItem("expireDate");
            // Parsing uses the exact format written by PersistAccessToken. A value in any other
            // layout throws a FormatException instead of an OAuthException.
            DateTime ExpDate = DateTime.ParseExact(AttrTokenExpireDate.Value, "yyyy/MM/dd HH:mm:ss", null);
            // Expiry is compared with local time. A token whose expiry equals the current instant
            // still counts as valid.
            if (ExpDate < DateTime.Now)
            {
                Doc = null;
                throw new OAuthException("ERROR_PERSISTED_ACCESS_TOKEN_IS_EXPIRED"); 
            }
            // The out values are assigned only after every check has passed. On any exception the
            // caller receives no values.
            OAuthProviderUserID = AttrProviderUserID.Value;
            AccessToken = AttrTokenValue.Value;
            TokenSecret = AttrTokenSecret.Value;
            ExpireDate = ExpDate;
            Doc = null;
        }

        /// <summary>
        /// Remove the Access Token Pair from the XML token file.
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        public void RemoveAccessToken(string UserID, string ProviderType)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            // Removing from a missing store, or removing a provider that has no record, is a
            // silent no-op.
            if (File.Exists(Environment.CurrentDirectory + "\\" + AccessTokensFileName) == false)
            {
                Doc = null;
                return;
            }
            Doc.Load(Environment.CurrentDirectory + "\\" + AccessTokensFileName);

            XmlNode SingleToken = Doc.DocumentElement.SelectSingleNode("//tokens/token[@provider='" + ProviderType + "' and @userID='" + UserID + "']");
            if (SingleToken == null)
            {
                Doc = null;
                return;                
            }

            // Only the first matching element is removed. The file is written back only when
            // something was removed.
            Doc.DocumentElement.RemoveChild(SingleToken);
            Doc.Save(Environment.CurrentDirectory + "\\" + AccessTokensFileName); 
            Doc = null;
        }

        /// <summary>
        /// Check Access Token Pair: it exists in the XML token file and is not expired
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <returns>true: OAuth Access Token is valid, false: OAuth Access Token is not valid</returns>
        public bool IsAccessTokenValid(string UserID, string ProviderType)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            // A missing file means "not valid" here, whereas RetriveAccessToken throws in the same
            // case.
            if (File.Exists(Environment.CurrentDirectory + "\\" + AccessTokensFileName) == false)
            {
                Doc = null;
                return false;
            }
            Doc.Load(Environment.CurrentDirectory + "\\" + AccessTokensFileName);

            XmlNode SingleToken = Doc.DocumentElement.SelectSingleNode("//tokens/token[@provider='" + ProviderType + "' and @userID='" + UserID + "']");
            Boolean LoReturn = false;
            if (SingleToken == null)
            {
                LoReturn = false;
            }
            else
            {
                XmlNode AttrTokenExpireDate = SingleToken.Attributes.GetNamedItem("expireDate");
                DateTime ExpDate = DateTime.ParseExact(AttrTokenExpireDate.Value, "yyyy/MM/dd HH:mm:ss", null);
                // This uses the same rule as RetriveAccessToken: the token is valid while its
                // expiry is not earlier than local now.
                if (ExpDate < DateTime.Now) LoReturn = false; else LoReturn = true;
            }

            Doc = null;            
            return LoReturn;
        }

    }
    #endregion

    #region OAuthNetworkService
    /// <summary>
    /// 封裝HTTP HttpWebRequest / HttpWebResponse 指令傳送事件參數
    /// </summary>
    public class OAuthHttpRequestEventArgs : EventArgs
    {
        // Response
        private byte[] myResponseData = null;
        /// <summary>
        /// The status defaults to OK, so arguments built without setting HttpState report success.
        /// </summary>
        private System.Net.HttpStatusCode myHttpState = System.Net.HttpStatusCode.OK;
        private string myHttpErrorMessage = null;
        private string myHttpErrorResponseData = null;


        /// <summary>
        /// 設定或取得回應資料
        /// </summary>
        public byte[] ResponseData
        {
            set { myResponseData = value; }
            get { return myResponseData; }
        }

        /// <summary>
        /// 設定或取得回應結果
        /// </summary>
        public System.Net.HttpStatusCode HttpState
        {
            set { myHttpState = value; }
            get { return myHttpState; }
        }

        /// <summary>
        /// 設定或取得回應結果訊息
        /// </summary>
        public string HttpErrorMessage
        {
            set { myHttpErrorMessage = value; }
            get { return myHttpErrorMessage; }
        }

        /// <summary>
        /// 設定或取得回應資料訊息
        /// </summary>
        public string HttpErrorResponseData
        {
            set { myHttpErrorResponseData = value; }
            get { return myHttpErrorResponseData; }
        }

    }

    /// <summary>
    /// 封裝 OAuth Client 端的網路服務，主要是用以封裝 HTTP HttpWebRequest / HttpWebResponse 指令
    /// </summary>
    public class OAuthNetworkService
    {
        #region Public Events Define
        /// <summary>
        /// OAuth:Client 傳送 HTTP Request 後得到回應的通知事件代理
        /// </summary>
        /// <param name="sender">來源</param>
        /// <param name="e">HTTP 回應：OAuthHttpRequestEventArgs</param>
        public delegate void OAuthHttpRequestCompleted(object sender, OAuthHttpRequestEventArgs e);

        /// <summary>
        /// 當 OAuth Client 傳送 HTTP Request 後得到回應時發生
        /// </summary>
        public event OAuthHttpRequestCompleted HttpRequestCompleted;

        #endregion

        #region MakeHttpRequest
        /// <summary>
        /// 傳送 HttpWebRequest
        /// </summary>
        /// <param name="Method">指令，目前僅支援 GET, POST</param>
        /// <param name="Url">完整 URL，若是 GET 則包含 QueryString</param>
        /// <param name="HttpHeaders">HTTP 標頭</param>
        /// <param name="HttpData">HTTP資料</param>
        /// <returns>回應 HTTP 資料</returns>
        public byte[] MakeHttpRequest(string Method, string Url, Dictionary<string, string> HttpHeaders, byte[] HttpData)
        {
            System.Net.HttpWebRequest HttpReq = System.Net.WebRequest.Create(Url) as System.Net.HttpWebRequest;
            System.Net.HttpWebResponse HttpRes = null;
            byte[] ResultData = null;

            #region HttpWebRequest
            // This is a process-wide setting and affects every later request made through
            // ServicePointManager. With it off, a POST body is sent at once instead of waiting for
            // a 100 Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;

            // Http Method: GET, POST
            HttpReq.Method = Method;

            // Http Headers
            foreach (KeyValuePair<string, string> col in HttpHeaders)
                HttpReq.Headers.Add(col.Key, col.Value);

            // Http Data: POST
            if (HttpData != null && HttpData.Length > 0)
            {
                // The body must be written and the stream closed before GetResponse, because the
                // request is sent at that point.
                System.IO.Stream PostDataStream = HttpReq.GetRequestStream();
                PostDataStream.Write(HttpData, 0, HttpData.Length);
                PostDataStream.Close();
            }
            #endregion

            #region HttpWebResponse

            try
            {

                // 執行傳送並取得回應
                HttpRes = HttpReq.GetResponse() as System.Net.HttpWebResponse;

                MemoryStream ms = new MemoryStream();
                BinaryReader br = new BinaryReader(HttpRes.GetResponseStream());
                BinaryWriter bw = new BinaryWriter(ms);
                // The body is copied in 64 KiB blocks until Read returns 0, which marks the end of
                // the stream. For example, 150000 bytes arrive as 65536 + 65536 + 18928.
                int LoBlockSize = 65536, LoReadcount = 0;
                byte[] lpbuffer = null;
                do
                {
                    lpbuffer = new byte[LoBlockSize];
                    LoReadcount = br.Read(lpbuffer, 0, lpbuffer.Length);
                    if (LoReadcount == 0) break;
                    bw.Write(lpbuffer, 0, LoReadcount);
                    if (LoReadcount > LoBlockSize) break;
                } while (1 == 1);

                br.Close();
                bw.Flush();
                ms.Position = 0;
                // ToArray copies the whole buffer whatever Position is set to.
                ResultData = ms.ToArray();
                bw.Close();

            }
            catch (System.Net.WebException e) when (e.Response != null)
            {
                // For HTTP error statuses the WebException still carries the server's response,
                // and its body is read into the thrown exception.
                HttpRes = e.Response as System.Net.HttpWebResponse;
                System.IO.StreamReader sr = new System.IO.StreamReader(HttpRes.GetResponseStream());
                string MessageContent = sr.ReadToEnd();
                sr.Close();
                // An exception thrown inside one catch clause is not caught by the sibling catch
                // below, so callers receive this OAuthNetworkException and not a wrapped one.
                throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM", HttpReq.RequestUri.ToString(), HttpRes.StatusCode, MessageContent);
            }
            catch (Exception e)
            {
                // Any other failure is wrapped, with the original kept as the inner exception.
                throw new OAuthException("ERROR_EXCEPION_OCCURRED", e);
            }
            finally
            {
                if (HttpRes != null)
                    HttpRes.Close();
            }
            #endregion

            HttpRes = null;
            HttpReq = null;
            return ResultData;
        }
        #endregion

        #region MakeHttpRequest Async
        /// <summary>
        /// Make Async Call, you should add callback to catch Http Response: HttpRequestCompleted
        /// </summary>
        /// <param name="Method">指令，目前僅支援 GET, POST</param>
        /// <param name="Url">完整 URL，若是 GET 則包含 QueryString</param>
        /// <param name="HttpHeaders">HTTP 標頭</param>
        /// <param name="HttpData">HTTP資料</param>
        /// <returns>非同步作業狀態</returns>
        public IAsyncResult MakeHttpRequestAsync(string Method, string Url, Dictionary<string, string> HttpHeaders, byte[] HttpData)
        {
            System.Net.HttpWebRequest HttpReq = System.Net.WebRequest.Create(Url) as System.Net.HttpWebRequest;
            System.Net.HttpWebResponse HttpRes = null;
            byte[] ResultData = null;

            #region HttpWebRequest
            System.Net.ServicePointManager.Expect100Continue = false;

            // Http Method: GET, POST
            HttpReq.Method = Method;

            // Http Headers
            foreach (KeyValuePair<string, string> col in HttpHeaders)
                HttpReq.Headers.Add(col.Key, col.Value);

            // For any method other than GET, the request stream is opened first, even when there
            // is no data. The response is then awaited from inside that callback.
            if (Method.ToUpper() != "GET")
                return HttpReq.BeginGetRequestStream(delegate (IAsyncResult arGetRequestStream) {
                    // Http Data: POST
                    System.IO.Stream PostDataStream = null;
                    try
                    {
                        PostDataStream = (arGetRequestStream.AsyncState as System.Net.HttpWebRequest).EndGetRequestStream(arGetRequestStream);
                    }
                    catch (Exception ex)
                    {
                        // No connection: reported like the other failures that are not HTTP errors.
                        if (HttpRequestCompleted != null)
                            HttpRequestCompleted(this, new OAuthHttpRequestEventArgs
                            {
                                HttpState = System.Net.HttpStatusCode.NotFound,
                                ResponseData = null,
                                HttpErrorMessage = ex.Message,
                                HttpErrorResponseData = ex.StackTrace
                            });
                        return;
                    }
                    // The stream is closed with or without data, so the request can complete.
                    if (HttpData != null && HttpData.Length > 0)
                        PostDataStream.Write(HttpData, 0, HttpData.Length);
                    PostDataStream.Close();

                    // HttpReq is passed as the async state. The callbacks read the request back
                    // from AsyncState to call the End methods.
                    HttpReq.BeginGetResponse(new AsyncCallback(
                        delegate(IAsyncResult arGetResponse) {
                            OAuthHttpRequestEventArgs e = null;
                            try {
                                HttpRes = (arGetResponse.AsyncState as System.Net.HttpWebRequest).EndGetResponse(arGetResponse) as System.Net.HttpWebResponse;
                                MemoryStream ms = new MemoryStream();
                                BinaryReader br = new BinaryReader(HttpRes.GetResponseStream());
                                BinaryWriter bw = new BinaryWriter(ms);
                                // ContentLength is -1 when the server sends no length. The stream
                                // is then copied until it ends instead of read by a fixed count.
                                if (HttpRes.ContentLength >= 0)
                                    bw.Write(br.ReadBytes((int)HttpRes.ContentLength));
                                else
                                    br.BaseStream.CopyTo(ms);
                                br.Close();
                                bw.Flush();
                                ms.Position = 0;
                                ResultData = ms.ToArray();
                                bw.Close();
                                // On success the error fields are empty strings, not null, so
                                // handlers can test them with String.IsNullOrEmpty.
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = HttpRes.StatusCode,
                                    ResponseData = ResultData,
                                    HttpErrorMessage = String.Empty,
                                    HttpErrorResponseData = String.Empty
                                };
                                // The event is raised on the thread that completes the async
                                // operation, not on the caller's thread. Handlers that touch UI or
                                // request state must marshal back themselves.
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            catch (System.Net.WebException ex) when (ex.Response != null)
                            {
                                HttpRes = ex.Response as System.Net.HttpWebResponse;
                                System.IO.StreamReader sr = new System.IO.StreamReader(HttpRes.GetResponseStream());
                                string MessageContent = sr.ReadToEnd();
                                sr.Close();
                                // HTTP error statuses are delivered through the event with no
                                // response data. The server's error body is placed in
                                // HttpErrorResponseData.
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = HttpRes.StatusCode,
                                    ResponseData = null,
                                    HttpErrorMessage = ex.Message,
                                    HttpErrorResponseData = MessageContent
                                };
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            catch (Exception ex)
                            {
                                // Failures that are not HTTP errors are reported as NotFound, with
                                // the stack trace in HttpErrorResponseData. A handler cannot tell
                                // them from a real 404 by status alone, so it must also check
                                // HttpErrorMessage.
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = System.Net.HttpStatusCode.NotFound,
                                    ResponseData = null,
                                    HttpErrorMessage = ex.Message,
                                    HttpErrorResponseData = ex.StackTrace
                                };
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            finally
                            {
                                if (HttpRes != null)
                                    HttpRes.Close();
                            }
                            HttpRes = null;
                            HttpReq = null;
                        }
                    ), HttpReq);

                }, HttpReq);
            else
                return HttpReq.BeginGetResponse(new AsyncCallback(
                        delegate(IAsyncResult arGetResponse) {
                            OAuthHttpRequestEventArgs e = null;
                            try {
                                HttpRes = (arGetResponse.AsyncState as System.Net.HttpWebRequest).EndGetResponse(arGetResponse) as System.Net.HttpWebResponse;
                                MemoryStream ms = new MemoryStream();
                                BinaryReader br = new BinaryReader(HttpRes.GetResponseStream());
                                BinaryWriter bw = new BinaryWriter(ms);
                                if (HttpRes.ContentLength >= 0)
                                    bw.Write(br.ReadBytes((int)HttpRes.ContentLength));
                                else
                                    br.BaseStream.CopyTo(ms);
                                br.Close();
                                bw.Flush();
                                ms.Position = 0;
                                ResultData = ms.ToArray();
                                bw.Close();
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = HttpRes.StatusCode,
                                    ResponseData = ResultData,
                                    HttpErrorMessage = String.Empty,
                                    HttpErrorResponseData = String.Empty
                                };
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            catch (System.Net.WebException ex) when (ex.Response != null)
                            {
                                HttpRes = ex.Response as System.Net.HttpWebResponse;
                                System.IO.StreamReader sr = new System.IO.StreamReader(HttpRes.GetResponseStream());
                                string MessageContent = sr.ReadToEnd();
                                sr.Close();
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = HttpRes.StatusCode,
                                    ResponseData = null,
                                    HttpErrorMessage = ex.Message,
                                    HttpErrorResponseData = MessageContent
                                };
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            catch (Exception ex)
                            {
                                e = new OAuthHttpRequestEventArgs
                                {
                                    HttpState = System.Net.HttpStatusCode.NotFound,
                                    ResponseData = null,
                                    HttpErrorMessage = ex.Message,
                                    HttpErrorResponseData = ex.StackTrace
                                };
                                if (HttpRequestCompleted != null)
                                    HttpRequestCompleted(this, e);
                            }
                            finally
                            {
                                if (HttpRes != null)
                                    HttpRes.Close();
                            }
                            HttpRes = null;
                            HttpReq = null;
                        }
                    ), HttpReq);
            #endregion
        }
        #endregion

    }
    #endregion

    #region OAuth Context
    /// <summary>
    /// OAuth Engine : 供呼叫端使用的物件
    /// </summary>
    public class OAuthContext
    {

        /// <summary>
        /// OAuth Client Service Provider
        /// </summary>
        public IOAuthProvider Provider
        {
            get { return _oauthProvider; }
        } private IOAuthProvider _oauthProvider = null;

        /// <summary>
        /// OAuth Access Token Persist Provider
        /// </summary>
        private IPersistProvider _persistProvider = null;

        /// <summary>
        /// Default Construct, Call Default Provider Configuration Object
        /// </summary>
        public OAuthContext()
        {
            // Both providers are created before Initialize runs. A configuration error in either
            // one surfaces before the OAuth provider does any work.
            _oauthProvider = OAuthFactory.CreateOAuthProvider();
            _persistProvider = PersistProviderFactory.CreateProvider();
            _oauthProvider.Initialize();
        }

        /// <summary>
        /// Construct with OAuth Provider Configuration
        /// </summary>
        /// <param name="OAuthProviderConfigurationName">OAuth Provider Configuration Name: e.g. Google, Yahoo etc</param>
        public OAuthContext(string OAuthProviderConfigurationName)
        {
            _oauthProvider = OAuthFactory.CreateOAuthProvider(OAuthProviderConfigurationName);
            _persistProvider = PersistProviderFactory.CreateProvider();
            _oauthProvider.Initialize();
        }
        
        /// <summary>
        /// Construct with OAuth Provider Configuration and Access Token Persist Provider
        /// </summary>
        /// <param name="OAuthProviderConfigurationName">OAuth Provider Configuration Name: e.g. Google, Yahoo etc </param>
        /// <param name="PersistProviderName">Access Token Persit Provider Configuration Name: e.g. the Persist Provider for Page</param>
        public OAuthContext(string OAuthProviderConfigurationName, string PersistProviderName)
        {
            _oauthProvider = OAuthFactory.CreateOAuthProvider(OAuthProviderConfigurationName);
            _persistProvider = PersistProviderFactory.CreateProvider(PersistProviderName);
            _oauthProvider.Initialize();
        }

        /// <summary>
        /// OAuth 程序進入第2步驟，取得 OAuth Client 所需要的 Request Token
        /// </summary>
        public virtual void ObtainRequestToken()
        {
            _oauthProvider.ObtainRequestToken();
        }

        /// <summary>
        /// OAuth 程序進入第3步驟，取得 OAuth Client 所需要的 Verifier Code
        /// </summary>
        public virtual void ObtainVerifier()
        {
            _oauthProvider.ObtainVerifier();
        }

        /// <summary>
        /// OAuth 程序進入第4步驟，取得 OAuth Client 所需要的 Access Token pair: Access_Token, Access_Token_Secret
        /// </summary>
        public virtual void ObtainAccessToken()
        {
            _oauthProvider.ObtainAccessToken();
        }


        /// <summary>
        /// 由 Access Token Store Service 取得 OAuth 存取權杖
        /// </summary>
        /// <param name="UserID">User ID</param>
        public virtual void LoadAccessToken(string UserID)
        {
            string AccessToken = null, TokenSecret = null, ProviderUserID = null; DateTime ExpireDate;
            // The store key is the provider's full type name. PersistAccessToken,
            // DeleteAccessToken and IsAccessTokenValid use the same key, so renaming or moving the
            // provider class orphans its stored tokens.
            _persistProvider.RetriveAccessToken(UserID, _oauthProvider.GetType().FullName,
                                               out ProviderUserID, out AccessToken, out TokenSecret, out ExpireDate);
            // Expiry is checked again here, so even a persist provider that does not enforce
            // expiry cannot load a stale pair into the OAuth provider.
            if (ExpireDate < DateTime.Now)
                throw new OAuthException("ERROR_PERSISTED_ACCESS_TOKEN_IS_EXPIRED");
            _oauthProvider.LoadAccessToken(AccessToken, TokenSecret);
        }

        /// <summary>
        /// 將 OAuth Provider 取得的 Token Pair 記錄到 Data Store 中
        /// </summary>
        /// <param name="UserID">User ID</param>
        public virtual void PersistAccessToken(string UserID)
        {
            // The record is written from the provider's current data repository. Call this only
            // after ObtainAccessToken has filled in the token, the secret and the expiry.
            _persistProvider.PersistAccessToken(UserID,
                                                _oauthProvider.GetType().FullName,
                                                _oauthProvider.GetDataRepository().ProviderUserID,
                                                _oauthProvider.GetDataRepository().Token,
                                                _oauthProvider.GetDataRepository().TokenSecret,
                                                _oauthProvider.GetDataRepository().ExpireDate);

        }

        /// <summary>
        /// Remove the Access Token Pair from Data Store
        /// </summary>
        /// <param name="UserID">User ID</param>
        public virtual void DeleteAccessToken(string UserID)
        {
            // This uses the same type-name key as LoadAccessToken and PersistAccessToken.
            _persistProvider.RemoveAccessToken(UserID, _oauthProvider.GetType().FullName);
        }

        /// <summary>
        /// Check Access Token Pair: Data Store is exist or not
        /// </summary>
        /// <param name="UserID">User ID</param>
        /// <returns>true: OAuth Access Token is valid, false: OAuth Access Token is not valid</returns>
        public virtual Boolean IsAccessTokenValid(string UserID)
        {
            return _persistProvider.IsAccessTokenValid(UserID, _oauthProvider.GetType().FullName);
        }

        
        /// <summary>
        /// 執行指定的 OAuth Request，必須要先取得 Token 資訊才可以使用這個方法
        /// </summary>
        /// <param name="RequestUrl">Full OAuth Request URL</param>
        /// <returns>回應內容</returns>
        public virtual String PerformRequest(string RequestUrl)
        {
            return _oauthProvider.PerformRequest(RequestUrl);
        }

    }
    #endregion

    #region OAuthFactory

    /// <summary>
    /// OAuth 工廠：從 APP.CONFIG 中建立 OAuth Provider 的物件
    /// </summary>
    public class OAuthFactory
    {

        /// <summary>
        /// 建立預設的 OAuth Provider
        /// </summary>
        /// <returns>OAuth Provider</returns>
        public static IOAuthProvider CreateOAuthProvider()
        {
            // The section must be registered under the name "oauth.configuration" in the
            // application configuration.
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;
            // An empty provider list is rejected here, before a default is picked.
            if (OAuthConfiguration.Providers.Count == 0) throw new OAuthException("ERROR_PROVIDER_CONFIGURATION_NOT_FOUND");

            // The default provider is the first entry in the configured list, so reordering the
            // configuration changes which service is used.
            return CreateOAuthProvider(OAuthConfiguration.Providers.GetFirstElement());
        }

        /// <summary>
        /// 建立指定名稱的 OAuth Provider
        /// </summary>
        /// <param name="OAuthProviderConfigurationName">OAuth Provider 設定名稱</param>
        /// <returns>OAuth Provider</returns>
        public static IOAuthProvider CreateOAuthProvider(string OAuthProviderConfigurationName)
        {
            OAuthConfigurationSection OAuthConfiguration = ConfigurationManager.GetSection("oauth.configuration") as OAuthConfigurationSection;

            // The name is matched against the provider key. An unknown name yields null, which the
            // overload below turns into ERROR_PROVIDER_CONFIGURATION_NOT_FOUND.
            return CreateOAuthProvider(OAuthConfiguration.Providers.FindElementByKey(OAuthProviderConfigurationName));
        }

        /// <summary>
        /// 建立指定的 OAuth Provider
        /// </summary>
        /// <param name="ProviderConfiguration">OAuth Provider 設定物件</param>
        /// <returns>OAuth Provider</returns>
        public static IOAuthProvider CreateOAuthProvider(OAuthConfigurationProviderElement ProviderConfiguration)
        {
            if (ProviderConfiguration == null) throw new OAuthException("ERROR_PROVIDER_CONFIGURATION_NOT_FOUND");
            if (String.IsNullOrEmpty(ProviderConfiguration.ProviderType)) throw new OAuthException("ERROR_PROVIDER_TYPE_IS_MISSING");
            // The assembly is loaded by name and the type is created through its public
            // parameterless constructor. A wrong assembly or type name throws from Activator
            // instead of raising an OAuthException.
            System.Runtime.Remoting.ObjectHandle hdl = Activator.CreateInstance(ProviderConfiguration.ProviderAssembly, ProviderConfiguration.ProviderType);
            // If the created type does not implement IOAuthProvider, the cast yields null.
            return hdl.Unwrap() as IOAuthProvider;

        }
    }

    #endregion

    #region OAuthModel Interface

    #region IOAuthProvider
    /// <summary>
    /// Provider 主介面
    /// </summary>
    public interface IOAuthProvider
    {
        /// <summary>
        /// 初始化 Provider
        /// </summary>
        void Initialize();

        /// <summary>
        /// 載入 Access Token Pair
        /// </summary>
        void LoadAccessToken(String AccessToken, String AccessTokenSecret);

        /// <summary>
        /// 取得 Request Token
        /// </summary>
        void ObtainRequestToken();

        /// <summary>
        /// 取得 Verifier
        /// </summary>
        void ObtainVerifier();

        /// <summary>
        /// 取得 Access Token
        /// </summary>
        void ObtainAccessToken();

        /// <summary>
        /// 執行 OAuth Request
        /// </summary>
        String PerformRequest(string RequestUrl);

        /// <summary>
        /// 取得 OAuth 資料
        /// </summary>
        OAuthDataRepository GetDataRepository();

    }
    #endregion


    #region IOAuthProviderWeb
    /// <summary>
    /// 供Web應用程式實做的介面
    /// </summary>
    public interface IOAuthProviderWeb
    {
        /// <summary>
        /// 驗證
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="TokenSecret"></param>
        /// <param name="Verifier"></param>
        void ObtainVerifier(string Token, string TokenSecret, string Verifier);

        /// <summary>
        /// 顯示訊息
        /// </summary>
        /// <param name="Message">錯誤訊息</param>
        void HandleVerifyError(string Message);
    }

    #endregion


    #region IPersistProvider
    /// <summary>
    /// 持續性 Token Pair 的 Provider Interface，實作此介面的類別， 在取出 Token 時，需要檢查 Provider Type 與 Provider UserID，以確定兩者符合
    /// </summary>
    public interface IPersistProvider
    {
        /// <summary>
        /// 設定 Database ConnectionSteing
        /// </summary>
        /// <param name="ConnectionString">Data Store Provider ConnectionString</param>
        void SetConnectionString(string ConnectionString);

        /// <summary>
        /// 持久化 Access Token Pair
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <param name="OAuthProviderUserID">OAuth Provider UserID</param>
        /// <param name="AccessToken">Access Token String </param>
        /// <param name="TokenSecret">Access Token Secret</param>
        /// <param name="ExpireDate">Access Token Expire Time</param>
        void PersistAccessToken(string UserID, string ProviderType, string OAuthProviderUserID, string AccessToken, string TokenSecret, DateTime ExpireDate);

        /// <summary>
        /// 檢索 Access Token Pair
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <param name="OAuthProviderUserID">OAuth Provider UserID</param>
        /// <param name="AccessToken">Access Token String</param>
        /// <param name="TokenSecret">Access Token Secret</param>
        /// <param name="ExpireDate">Access Token Expire Time</param>
        void RetriveAccessToken(string UserID, string ProviderType, out string OAuthProviderUserID, out string AccessToken, out string TokenSecret, out DateTime ExpireDate);

        /// <summary>
        /// 移除 Access Token Pair
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        void RemoveAccessToken(string UserID, string ProviderType);

        /// <summary>
        /// 檢查 Access Token Pair 是否存在
        /// </summary>
        /// <param name="UserID">User ID from Membership.GetUser()</param>
        /// <param name="ProviderType">Provider Type, use OAuthProvider.GetType().ToString()</param>
        /// <returns>true: OAuth Access Token is valid, false: OAuth Access Token is not valid</returns>
        Boolean IsAccessTokenValid(string UserID, string ProviderType);

    }
    #endregion

    #region OAuthNetworkService Enum

    /// <summary>
    /// 枚舉型態：簽章採用加密演算法種類
    /// </summary>
    public enum OAuthSignstureMethodEnum
    {
        /// <summary>
        /// HMAC SHA1
        /// </summary>
        HMACSHA1,

        /// <summary>
        /// Text
        /// </summary>
        PLAINTEXT,

        /// <summary>
        /// RSA SHA1
        /// </summary>
        RSASHA1
    }

    #endregion

    #region OAuthTagRenderPhraseEnum Enum

    /// <summary>
    /// OAuth Click 按鈕目地
    /// </summary>
    public enum OAuthTagRenderPhraseEnum
    {
        /// <summary>
        /// 取得 Request Token
        /// </summary>
        RequestToken = 0,

        /// <summary>
        /// 取得認證碼
        /// </summary>
        Verifier = 1,

        /// <summary>
        /// 取得 Access Token
        /// </summary>
        AccessToken = 2,

        /// <summary>
        /// 執行 OAuth Request
        /// </summary>
        PerformRequest = 3
    }
    #endregion

    #endregion
}

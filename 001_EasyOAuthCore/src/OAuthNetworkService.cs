/*
 * Sends HTTP requests through HttpWebRequest and yields the whole response body as bytes. The
 * synchronous method returns the body, and the asynchronous one raises HttpRequestCompleted when
 * the request ends. Both prepare the request the same way: GET data is appended to the query
 * string, POST gets a form-encoded content type, extra headers are added, and any method other
 * than GET writes its data to the request stream. The synchronous path turns failures into
 * OAuthNetworkException or OAuthException. The asynchronous path reports its outcomes through the
 * event, with status code, body or error text, and does not return them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Collections.Generic;

namespace EasyOAuth.Core
{
    /// <summary>
    /// Holds no state of its own besides the subscribers of HttpRequestCompleted, so an instance
    /// can be created for each call, as OAuthDesktopClientV2 does.
    /// </summary>
    public class OAuthNetworkService
    {
        // 网络请求完成事件类型鉴定义
        public delegate void OAuthHttpRequestCompleted(object sender, OAuthHttpRequestEventArgs e);
        // 网络请求完成事件
        public event OAuthHttpRequestCompleted HttpRequestCompleted;

        /// <summary>
        /// 发起网络请求
        /// </summary>
        /// <param name="Method">请求方式</param>
        /// <param name="Url">请求地址</param>
        /// <param name="HttpHeaders">请求头</param>
        /// <param name="HttpData">请求数据</param>
        /// <returns>请求的返回数据</returns>
        public byte[] MakeHttpRequest(string Method, string Url,
            Dictionary<string, string> HttpHeaders, byte[] HttpData)
        {
            // 发起同步网络请求
            String requestUrl = null;
            if (Method.ToUpper() == "GET" && HttpData != null)
            {
                if (Url.IndexOf("?") >= 0)
                    requestUrl = Url + "&" + System.Text.Encoding.UTF8.GetString(HttpData);
                else
                    requestUrl = Url + "?" + System.Text.Encoding.UTF8.GetString(HttpData);
            }
            else
                requestUrl = Url;

            // Url must be http or https. For other schemes WebRequest.Create returns another
            // request type, the cast gives null, and setting Method below throws
            // NullReferenceException.
            HttpWebRequest request = WebRequest.Create(requestUrl) as HttpWebRequest;
            HttpWebResponse response = null;
            byte[] resultData = null;

            // The setting is static on ServicePointManager, so it affects later requests across
            // the application domain, not only this one. With it false, bodies are sent without
            // first waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;

            //设置数据收发方式
            request.Method = Method;

            //指定请求数据格式
            if (Method.ToUpper() == "POST")
                request.ContentType = "application/x-www-form-urlencoded";

            //增加请求头
            if (HttpHeaders != null)
            {
                // Headers.Add throws ArgumentException for restricted headers such as Content-Type
                // or Host, which HttpWebRequest accepts only through its properties. This runs
                // before the try block, so that exception reaches the caller unwrapped.
                foreach (KeyValuePair<string, string> pair in HttpHeaders)
                    request.Headers.Add(pair.Key, pair.Value);
            }

            //写入发送数据
            if (HttpData != null && HttpData.Length > 0)
            {
                // Opening the request stream connects to the server and can throw WebException.
                // Because this is outside the try block, such a failure is not converted to an
                // OAuth exception.
                if (Method.ToUpper() != "GET")
                {
                    Stream stream = request.GetRequestStream();
                    stream.Write(HttpData, 0, HttpData.Length);
                    stream.Close();
                }
            }

            //获取返回数据
            try
            {
                // GetResponse throws WebException for error statuses such as 404 or 500, and the
                // first catch then reads the server's error body.
                response = request.GetResponse() as HttpWebResponse;

                MemoryStream responseStream = new MemoryStream();
                BinaryReader reader = new BinaryReader(response.GetResponseStream());
                BinaryWriter writer = new BinaryWriter(responseStream);

                // The body is copied in 64 KB chunks until Read returns 0 at end of stream. A read
                // may return fewer bytes than the buffer holds, so only bytesRead bytes are
                // written. Example: a 150000-byte body needs at least three reads of at most 65536
                // bytes each, then the read that returns 0.
                const int bufferSize = 1024 * 64;
                int bytesRead = 0;
                byte[] data = null;
                while (true)
                {
                    data = new Byte[bufferSize];
                    bytesRead = reader.Read(data, 0, data.Length);
                    if (bytesRead == 0)
                        break;

                    writer.Write(data, 0, bytesRead);

                    if (bytesRead > bufferSize) break;
                }
                //重置读写流
                reader.Close();
                writer.Flush();
                responseStream.Position = 0;

                // ToArray copies the whole MemoryStream whatever its Position, so the result holds
                // the full body even without the reset above.
                resultData = responseStream.ToArray();
                writer.Close();
            }
            catch (WebException we)
            {
                //处理网络异常
                response = we.Response as HttpWebResponse;
                // A WebException without a response, such as a name lookup failure, refused
                // connection or timeout, is wrapped in OAuthException. With a response, the URL,
                // status code, error body and the request's Authorization header value go into
                // OAuthNetworkException.
                if (response == null)
                    throw new OAuthException("ERROR_EXCEPION_OCCURRED", we);

                //读取返回文本流
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string errorMessage = sr.ReadToEnd();
                sr.Close();

                // This exception leaves the method: a throw inside one catch clause is not caught
                // by the sibling catch (Exception) clause, and the finally block still closes the
                // response first.
                throw new OAuthNetworkException("ERROR_NETWORK_PROBLEM",
                    request.RequestUri.ToString(), response.StatusCode, errorMessage, request.Headers["Authorization"]);
            }
            catch (Exception ex)
            {
                //处理所有的异常
                throw new OAuthException("ERROR_EXCEPION_OCCURRED", ex);
            }
            finally
            {
                //释放资源
                if (response != null)
                    response.Close();
            }

            response = null;
            request = null;

            //返回数据
            return resultData;
        }

        //异步发起网络请求
        public IAsyncResult MakeHttpRequestAsync(string Method, string Url,
            Dictionary<string, string> HttpHeaders, byte[] HttpData)
        {
            //初始化设置
            // As in the synchronous path, GET data goes into the query string.
            if (Method.ToUpper() == "GET" && HttpData != null)
                Url = Url + ((Url.IndexOf("?") >= 0) ? "&" : "?") + System.Text.Encoding.UTF8.GetString(HttpData);
            //发起异步网络请求
            HttpWebRequest request = WebRequest.Create(Url) as HttpWebRequest;
            // response and resultData are captured by the callbacks below, which may run after
            // this method has returned.
            HttpWebResponse response = null;
            // The body is delivered only through HttpRequestCompleted. The returned IAsyncResult
            // belongs to BeginGetResponse for GET but to BeginGetRequestStream for other methods,
            // so waiting on it does not wait for the response in that case.
            byte[] resultData = null;

            ServicePointManager.Expect100Continue = false;

            //设置数据收发方式
            request.Method = Method;

            //指定请求数据格式
            if (Method.ToUpper() == "POST")
                request.ContentType = "application/x-www-form-urlencoded";

            //增加请求头
            if (HttpHeaders != null)
                foreach (KeyValuePair<string, string> pair in HttpHeaders)
                    request.Headers.Add(pair.Key, pair.Value);

            //根据请求方式进行网络请求
            if (Method.ToUpper() == "GET")
            {
                //GET方式直接请求网络数据
                return request.BeginGetResponse(new AsyncCallback((IAsyncResult arGetResponse) =>
                {
                    //准备事件参数
                    OAuthHttpRequestEventArgs ea = null;
                    try
                    {
                        // The request is passed as AsyncState, the last argument of
                        // BeginGetResponse, so the callback ends the operation on the object that
                        // began it.
                        HttpWebRequest arequest = arGetResponse.AsyncState as HttpWebRequest;
                        response = arequest.EndGetResponse(arGetResponse) as HttpWebResponse;

                        MemoryStream responseStream = new MemoryStream();
                        BinaryReader reader = new BinaryReader(response.GetResponseStream());
                        BinaryWriter writer = new BinaryWriter(responseStream);

                        // ContentLength is -1 when the server does not send the header; the
                        // stream is then copied until it ends. Bodies over int.MaxValue would
                        // overflow the cast.
                        if (response.ContentLength >= 0)
                            writer.Write(reader.ReadBytes((int)response.ContentLength));
                        else
                            reader.BaseStream.CopyTo(responseStream);
                        // Closing the BinaryReader also closes the response stream it wraps.
                        reader.Close();
                        writer.Flush();

                        //重置读写流
                        responseStream.Position = 0;
                        resultData = responseStream.ToArray();

                        writer.Close();
                        ea = new OAuthHttpRequestEventArgs()
                        {
                            HttpState = response.StatusCode,
                            ResponseData = resultData,
                            HttpErrorMessage = string.Empty,
                            HttpErrorResponseData = string.Empty
                        };

                        // The handler runs inside the try. If it throws, the generic catch below
                        // raises the event a second time, now carrying that exception's message.
                        if (this.HttpRequestCompleted != null)
                            this.HttpRequestCompleted(this, ea);
                    }
                    catch (WebException we) when (we.Response != null)
                    {
                        //处理网络异常
                        response = we.Response as HttpWebResponse;

                        //读取返回文本流
                        StreamReader sr = new StreamReader(response.GetResponseStream());
                        string errorMessage = sr.ReadToEnd();
                        sr.Close();

                        // A transport failure (no response) is reported by the generic catch
                        // below.
                        ea = new OAuthHttpRequestEventArgs()
                        {
                            HttpState = response.StatusCode,
                            ResponseData = null,
                            HttpErrorMessage = we.Message,
                            HttpErrorResponseData = errorMessage
                        };

                        if (this.HttpRequestCompleted != null)
                            this.HttpRequestCompleted(this, ea);
                    }
                    catch (Exception ex)
                    {
                        //处理所有的异常
                        ea = new OAuthHttpRequestEventArgs()
                        {
                            HttpState = HttpStatusCode.NotFound,
                            ResponseData = null,
                            HttpErrorMessage = ex.Message,
                            HttpErrorResponseData = ex.StackTrace
                        };

                        // Any other failure is reported with HttpState set to NotFound and the
                        // stack trace in HttpErrorResponseData, so NotFound alone does not show
                        // that the server answered 404.
                        if (this.HttpRequestCompleted != null)
                            this.HttpRequestCompleted(this, ea);
                    }
                    finally
                    {
                        // If EndGetResponse threw before assignment, response is still null here.
                        if (response != null)
                            response.Close();
                    }

                    response = null;
                    request = null;
                }), request);
            }
            else
            {
                //非GET方式需要先进行字节数据请求
                return request.BeginGetRequestStream(new AsyncCallback((IAsyncResult arGetRequestStream) =>
                {
                    // For methods other than GET, the body must be written before a response can
                    // be requested. This outer callback gets the stream, writes HttpData and only
                    // then starts BeginGetResponse.
                    HttpWebRequest myRequest = arGetRequestStream.AsyncState as HttpWebRequest;
                    Stream stream = null;
                    try
                    {
                        // EndGetRequestStream raises here any connection failure from the stream
                        // step.
                        stream = myRequest.EndGetRequestStream(arGetRequestStream);
                    }
                    catch (Exception ex)
                    {
                        // No connection: reported as the generic failure of the response step.
                        if (this.HttpRequestCompleted != null)
                            this.HttpRequestCompleted(this, new OAuthHttpRequestEventArgs()
                            {
                                HttpState = HttpStatusCode.NotFound,
                                ResponseData = null,
                                HttpErrorMessage = ex.Message,
                                HttpErrorResponseData = ex.StackTrace
                            });
                        // Returning here means no response is requested after the failure has been
                        // reported.
                        return;
                    }

                    // The stream is closed with or without data, so the request can complete.
                    if (HttpData != null && HttpData.Length > 0)
                        stream.Write(HttpData, 0, HttpData.Length);
                    stream.Close();

                    // The inner callback has the same success and error handling as the GET path.
                    request.BeginGetResponse(new AsyncCallback((IAsyncResult arGetResponse) =>
                    {
                        //准备事件参数
                        OAuthHttpRequestEventArgs ea = null;
                        try
                        {
                            // request and arequest are the same object here, because the outer
                            // callback passes request as the state of BeginGetResponse.
                            HttpWebRequest arequest = arGetResponse.AsyncState as HttpWebRequest;
                            response = arequest.EndGetResponse(arGetResponse) as HttpWebResponse;

                            MemoryStream responseStream = new MemoryStream();
                            BinaryReader reader = new BinaryReader(response.GetResponseStream());
                            BinaryWriter writer = new BinaryWriter(responseStream);

                            // A missing length is copied until the stream ends, as in the GET path.
                            if (response.ContentLength >= 0)
                                writer.Write(reader.ReadBytes((int)response.ContentLength));
                            else
                                reader.BaseStream.CopyTo(responseStream);
                            // As in the GET path, closing the reader closes the response stream.
                            reader.Close();
                            writer.Flush();

                            //重置读写流
                            responseStream.Position = 0;
                            resultData = responseStream.ToArray();

                            writer.Close();
                            ea = new OAuthHttpRequestEventArgs()
                            {
                                HttpState = response.StatusCode,
                                ResponseData = resultData,
                                HttpErrorMessage = string.Empty,
                                HttpErrorResponseData = string.Empty
                            };

                            if (this.HttpRequestCompleted != null)
                                this.HttpRequestCompleted(this, ea);
                        }
                        catch (WebException we) when (we.Response != null)
                        {
                            //处理网络异常
                            response = we.Response as HttpWebResponse;

                            //读取返回文本流
                            StreamReader sr = new StreamReader(response.GetResponseStream());
                            string errorMessage = sr.ReadToEnd();
                            sr.Close();

                            // Unlike the synchronous path, the Authorization header is not
                            // reported. The event carries the WebException message and the
                            // server's error body.
                            ea = new OAuthHttpRequestEventArgs()
                            {
                                HttpState = response.StatusCode,
                                ResponseData = null,
                                HttpErrorMessage = we.Message,
                                HttpErrorResponseData = errorMessage
                            };

                            if (this.HttpRequestCompleted != null)
                                this.HttpRequestCompleted(this, ea);
                        }
                        catch (Exception ex)
                        {
                            //处理所有的异常
                            ea = new OAuthHttpRequestEventArgs()
                            {
                                HttpState = HttpStatusCode.NotFound,
                                ResponseData = null,
                                HttpErrorMessage = ex.Message,
                                HttpErrorResponseData = ex.StackTrace
                            };

                            // A handler that throws in the try block above ends up here, as in the
                            // GET path.
                            if (this.HttpRequestCompleted != null)
                                this.HttpRequestCompleted(this, ea);
                        }
                        finally
                        {
                            // In the error path this closes the response taken from the
                            // WebException; if EndGetResponse threw without a response, nothing is
                            // closed.
                            if (response != null)
                                response.Close();
                        }

                        response = null;
                        request = null;
                    }), request);
                }), request);
            }
        }
    }
}

/*
 * Sends one HTTP request asynchronously and reports the outcome through the RequestCompleted
 * event. Callers fill Parameters, optionally set Authorization and PostContentType, then call
 * BeginRequest. GET requests carry the parameters in the URL and go straight to ResponseCallback;
 * POST requests first get the request stream in GetRequestStreamCallback, write a URL-encoded or
 * multipart body, then continue to ResponseCallback. The callbacks read _userData, _postBoundary
 * and Parameters from the instance as they stand when the callback runs, and errors inside the
 * callbacks are reported as Error rather than thrown.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.IO;

using SuperSocialShare.Helper;

namespace SuperSocialShare
{
    /// <summary>
    /// Chooses how a POST body is encoded; GET requests ignore it.
    /// </summary>
    internal enum ContentType { APPLICATION_X_WWW_FORM_URLENCODED, MULTIPART_FORM_DATA }
    /// <summary>
    /// The method strings that BeginRequest takes; only POST is told apart.
    /// </summary>
    internal static class HttpMethod
    {
        public const string GET = "GET";
        public const string POST = "POST";
    }
    internal class HttpWebRequester
    {
        /// <summary>
        /// Defaults to APPLICATION_X_WWW_FORM_URLENCODED, the first enum value.
        /// </summary>
        public ContentType PostContentType { get; set; }
        /// <summary>
        /// Sent as the Authorization header when not null or empty, for both GET and POST.
        /// </summary>
        public String Authorization { get; set; }
        public List<RequestParameter> Parameters
        {
            get
            {
                // Created on first access, so callers can add to Parameters without setting it up.
                _parameters = _parameters ?? new List<RequestParameter>();
                return _parameters;
            }
        }
        public event RequestCompletedEventHandler RequestCompleted;

        /// <summary>
        /// Copied into every RequestCompletedEventArgs; only the three-argument BeginRequest sets
        /// it, so the two-argument one reuses any earlier value.
        /// </summary>
        private object _userData;
        /// <summary>
        /// Set by BeginRequest for multipart POSTs and read by GetRequestStreamCallback, so the
        /// body uses the same boundary as the Content-Type header.
        /// </summary>
        private string _postBoundary;
        private List<RequestParameter> _parameters = null;
        public void BeginRequest(string url, object userData, string method = "GET")
        {
            _userData = userData;
            BeginRequest(url, method);
        }
        public void BeginRequest(string url, string method = "GET")
        {
            HttpWebRequest webrequest = null;
            // The comparison is exact: any other string, including lowercase "post", is sent as a
            // GET.
            if (method == "POST")
            {
                webrequest = (HttpWebRequest)WebRequest.Create(url);
                webrequest.Method = method;

                //Authorization
                if (!string.IsNullOrEmpty(Authorization))
                {
                    webrequest.Headers[HttpRequestHeader.Authorization] = Authorization;
                }

                if (PostContentType == ContentType.APPLICATION_X_WWW_FORM_URLENCODED)
                {
                    webrequest.ContentType = "application/x-www-form-urlencoded";
                }
                else
                {
                    _postBoundary = GetPostBoundary();
                    webrequest.ContentType = string.Format("multipart/form-data; boundary={0}", _postBoundary);
                }
                webrequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), webrequest);

            }
            else
            {
                // Names and values are appended as given, without escaping, and a trailing & is
                // left: a base url with a=1 and b=2 becomes base?a=1&b=2&.
                StringBuilder sb = new StringBuilder(url);
                sb.Append("?");
                foreach (var param in Parameters)
                {
                    sb.Append(param.Name);
                    sb.Append("=");
                    sb.Append(param.Value);
                    sb.Append("&");
                }
                url = sb.ToString();
                webrequest = (HttpWebRequest)WebRequest.Create(url);

                //Authorization
                if (!string.IsNullOrEmpty(Authorization))
                {
                    webrequest.Headers[HttpRequestHeader.Authorization] = Authorization;
                }
                // There is no body to write, so the response is requested directly.
                webrequest.BeginGetResponse(new AsyncCallback(ResponseCallback), webrequest);
            }
        }
        /// <summary>
        /// Writes the body, then asks for the response. Any failure is reported through
        /// RequestCompleted.
        /// </summary>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            RequestCompletedEventArgs e = new RequestCompletedEventArgs();
            e.UserData = _userData;
            try
            {
                var webrequest = (HttpWebRequest)asynchronousResult.AsyncState;
                using (var postStream = webrequest.EndGetRequestStream(asynchronousResult))
                {
                    // The body format must match the Content-Type header that BeginRequest chose
                    // from the same property.
                    if (PostContentType == ContentType.MULTIPART_FORM_DATA)
                    {
                        WritePostData(_postBoundary, postStream);
                    }
                    else
                    {
                        // Same unescaped name=value& format as the GET query string.
                        var sb = new StringBuilder(string.Empty);
                        foreach (var param in Parameters)
                        {
                            sb.Append(param.Name);
                            sb.Append("=");
                            sb.Append(param.Value);
                            sb.Append("&");
                        }
                        byte[] postBytes = Encoding.UTF8.GetBytes(sb.ToString());
                        postStream.Write(postBytes, 0, postBytes.Length);
                    }
                }
                // Requested only after the using block has closed the request stream, so the body
                // is complete first.
                webrequest.BeginGetResponse(new AsyncCallback(ResponseCallback), webrequest);
            }
            catch (Exception error)
            {
                e.Error = error;
                if (RequestCompleted != null)
                {
                    RequestCompleted(e);
                }
            }


        }
        /// <summary>
        /// Builds the upload file name from the detected format, e.g. PNG data gives shareimg.png,
        /// while JPEG and unrecognised data both give shareimg.jpg. Data under four bytes makes
        /// GetImageType throw, which GetRequestStreamCallback reports as Error.
        /// </summary>
        private string CreateImageName(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder("shareimg");
            switch (ImageTypeHelper.GetImageType(bytes))
            {
                case ImageType.BMP:
                    sb.Append(".bmp");
                    break;
                case ImageType.GIF:
                    sb.Append(".gif");
                    break;
                case ImageType.PNG:
                    sb.Append(".png");
                    break;
                default:
                    sb.Append(".jpg");
                    break;
            }
            return sb.ToString();
        }
        private void ResponseCallback(IAsyncResult asynchronousResult)
        {
            RequestCompletedEventArgs e = new RequestCompletedEventArgs();
            e.UserData = _userData;
            try
            {
                var webrequest = (HttpWebRequest)asynchronousResult.AsyncState;
                using (var webresponse = (HttpWebResponse)webrequest.EndGetResponse(asynchronousResult))
                {
                    // Reads the whole body as text; Result stays null when an error occurs.
                    var stream = webresponse.GetResponseStream();
                    var reader = new StreamReader(stream);
                    e.Result = reader.ReadToEnd();
                    stream.Close();
                }
            }
            catch(Exception err)
            {
                e.Error = err;
            }
            // Raised on success and on failure alike; Error is null only on success.
            if (RequestCompleted != null)
            {
                RequestCompleted(e);
            }
        }
        /// <summary>
        /// Writes each parameter as a multipart part, starting with "--boundary"; a text value that
        /// formats to empty gets no part. Binary values are written as raw bytes between text
        /// headers. Closing the writer also closes postStream.
        /// </summary>
        private void WritePostData(string boundary, Stream postStream)
        {
            StreamWriter writer = new StreamWriter(postStream);

            // Each part starts with this line: for boundary ----abc123 it is ------abc123, and the
            // body ends with ------abc123--.
            var form_item_separator = string.Format("--{0}", boundary);
            var end_boundary = string.Format("--{0}--", boundary);

            foreach (var param in Parameters)
            {
                if (!param.IsBinaryData)
                {
                    var val = string.Format("{0}", param.Value);
                    if (!string.IsNullOrEmpty(val))
                    {
                        writer.WriteLine(form_item_separator);
                        writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"", param.Name);
                        writer.WriteLine();
                        writer.WriteLine(val);
                    }
                }
                else
                {
                    var data = (byte[])param.Value;
                    writer.WriteLine(form_item_separator);
                    writer.WriteLine("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", 
                                        param.Name,
                                        CreateImageName(data));
                    writer.WriteLine("Content-Type: application/octet-stream");
                    writer.WriteLine("Content-Length: " + data.Length);
                    writer.WriteLine();
                    // Flush the header text before writing raw bytes to the base stream; otherwise
                    // buffered text would land after the image data.
                    writer.Flush();

                    Stream s = writer.BaseStream;
                    s.Write(data, 0, data.Length);
                    s.Flush();
                    // Ends the line after the binary data so the next separator starts on its own
                    // line.
                    writer.WriteLine();
                }

            }
            writer.WriteLine(end_boundary);
            writer.Flush();
            writer.Close();
        }
        /// <summary>
        /// Returns "----" plus 10 random characters from a-z and 0-9, e.g. ----k3x9a0qz7m, 14
        /// characters in all.
        /// </summary>
        private string GetPostBoundary()
        {
            string str = "abcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder("----");
            Random ra = new Random();
            for (int i = 0; i < 10; i++)
            {
                int n = ra.Next(str.Length);
                sb.Append(str[n]);
            }
            return sb.ToString();
        }

    }
}

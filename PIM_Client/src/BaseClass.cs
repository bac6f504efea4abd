/*
 * Builds, sends and parses JSON requests to an HTTP server at a given ip and port, returning the
 * reply as a dynamic object. The protected method, url and body fields must be set before
 * SendRequest runs. SendRequest creates the request, adds credentials via MakeHeader according to
 * Global.auth_method, writes the body via SetBody, and parses the reply via
 * ConvertResponseToString. Any failure is returned as a parsed object with result "-1" and the
 * exception message rather than thrown. Log appends lines to Global.log_file, filtered by
 * Global.log_level.
 */
using System;
using System.Net;
using System.IO;

using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace PIM_Client
{
    public class BaseClass : IDisposable
    {
        #region "Dispose"
        private bool disposed = false;
        #endregion

        private string _username;
        private string _password;
        private string _ip;
        private int _port;
        /// <summary>
        /// Public, so JavaScriptSerializer includes it when MakeHeader serializes a BaseClass into
        /// the "auth" header.
        /// </summary>
        public Auth credentials;
        /// <summary>
        /// Read by SendRequest as the HTTP verb, target address and JSON payload; body is reset to
        /// null after each send.
        /// </summary>
        protected string method = null;
        protected string url = null;
        protected string body = null;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {

                this.disposed = true;
            }
        }

        ~BaseClass( )
        {
            this.Dispose(false);
        }
        public enum log_level : short
        {
            DEBUG = 0,
            INFO = 1,
            WARN = 2,
            ERROR = 3,
            FATAL = 4
        };

        /// <summary>
        /// The file is opened, and created if absent, even when the message is filtered out.
        /// Global.log_level must name a member such as "WARN", or Enum.Parse throws. With "WARN",
        /// INFO (1) is skipped and ERROR (3) is written.
        /// </summary>
        public static void Log(log_level level, string LogMessage)
        {
            using (StreamWriter sw = System.IO.File.AppendText(Global.log_file))
            {
                log_level MyLogLevel = (log_level)Enum.Parse(typeof(log_level), Global.log_level);

                if (level >= MyLogLevel)
                {
                    sw.Write("{0}", DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]"));
                    sw.WriteLine(" {0} - {1} ", level, LogMessage);
                    sw.WriteLine("-----------------------------------------------------");
                }
            }
        }

        public BaseClass(string username, string password, string ip, int port) {
            this._username = username;
            this._password = password;
            this._ip = ip;
            this._port = port;
        }
        public string MakeBaseUrl(String FunctionName)
        {
            var BaseUrl = new StringBuilder();
            
            BaseUrl.Append("http://" + this._ip + ":" + this._port);
            if (FunctionName.Length > 0) BaseUrl.Append(FunctionName);
            return BaseUrl.ToString();
        }
        /// <summary>
        /// "AddHeader" sends a JSON copy of a fresh BaseClass whose public credentials field holds
        /// the username and password; private and protected fields stay out of it. "Anonymous" and
        /// unknown names add nothing. The same request object is returned.
        /// </summary>
        public dynamic MakeHeader(HttpWebRequest webrequest, string method)
        {
            if(method == "AddHeader") {
                string AddHeaderSerialized;

                using (Auth credentials = new Auth(_username, _password))
                {
                    using (BaseClass newBody = new BaseClass(_username, _password, _ip, _port))
                    {
                        newBody.credentials = credentials;
                        var serializer = new JavaScriptSerializer();
                        AddHeaderSerialized = serializer.Serialize(newBody);
                     
                        webrequest.Headers.Add("auth", AddHeaderSerialized);
                    }
                }
            }
            else if (method == "BasicAuth")
            {
                using (Auth credentials = new Auth(_username, _password))
                {
                    webrequest.Headers.Add("Authorization", "Basic " + credentials.AuthMethod(method));
                }
            }
            else if (method == "Anonymous")
            {

            }
            return webrequest;
        }
        /// <summary>
        /// Headers are added before SetBody because HttpWebRequest rejects header changes once the
        /// request stream has been opened.
        /// </summary>
        public dynamic SendRequest() {

            try
            {
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
                webrequest.Method = method;
                webrequest.ContentType = "application/json";
                webrequest.KeepAlive = false;

                webrequest = MakeHeader(webrequest, Global.auth_method);
                SetBody(webrequest, body);
                
                // Clearing body means a later call on the same object sends no payload unless body
                // is set again; if an earlier step throws, body is kept.
                body = null; // Do a reset after request is send

                // Non-success status codes make GetResponse throw a WebException, so they end up
                // in the catch block below.
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
                var response = ConvertResponseToString(webresponse);
                webresponse.Close();
                return response;
            }
            catch (Exception e)
            {
                // The error response's connection is released before the answer is built.
                if (e is WebException && ((WebException)e).Response != null)
                    ((WebException)e).Response.Close();
                // JavaScriptStringEncode escapes quotes and backslashes in the message, so the
                // built JSON stays parseable.
                string errorMsg = "{\"result\":\"-1\",\"msg\":\"" + HttpUtility.JavaScriptStringEncode(e.Message) + "\"}";
                var serializer = new JavaScriptSerializer();
                serializer.RegisterConverters(new JavaScriptConverter[] { new DynamicJsonConverter() });
                return serializer.Deserialize(errorMsg, typeof(object));
            }
        }
        /// <summary>
        /// A null or empty body never opens the request stream, so requests such as GET go out
        /// without content.
        /// </summary>
        public void SetBody(HttpWebRequest webrequest, string requestBody)
        {
            if( requestBody != null ) {
                //If no reques body is provided, no data will be sent
                if (requestBody.Length > 0)
                {
                    using (Stream stream = webrequest.GetRequestStream())
                    {
                        using (StreamWriter streamWriter = new StreamWriter(stream))
                        {
                            streamWriter.Write(requestBody);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the whole reply and deserializes it with DynamicJsonConverter, so callers receive
        /// a dynamic object, not a string.
        /// </summary>
        public dynamic ConvertResponseToString(HttpWebResponse webresponse)
        {
            using (StreamReader sr = new StreamReader(webresponse.GetResponseStream()))
            {
                var serializer = new JavaScriptSerializer();
                serializer.RegisterConverters(new JavaScriptConverter[] { new DynamicJsonConverter() });

                var result = sr.ReadToEnd();
                return serializer.Deserialize(result, typeof(object));
            }
        }
    }
}

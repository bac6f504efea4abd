/*
 * Starts, stops and queries device discovery on the PIM server through HTTP calls. Each method
 * sets the inherited method, url and body members, builds the full url from a relative path with
 * MakeBaseUrl, and returns the result of SendRequest as an untyped object. The four start and stop
 * actions all POST to /act and differ only in the single empty-object key in the JSON body. The
 * two status reads are GETs on separate paths.
 */
namespace PIM_Client
{
    public class Client: BaseClass
    {
        public Client(string username, string password, string ip, int port) :
            base(username, password, ip, port)
        {
        }
        /// <summary>
        /// 开始手动发现
        /// </summary>
        /// <returns></returns>
        public object start_manual_dscv()
        {
            string urlPath = "/act";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"discover\":{}}";
            return SendRequest();
        }


        /// <summary>
        /// 停止手动发现
        /// </summary>
        /// <returns></returns>
        public object stop_manual_dscv()
        {
            string urlPath = "/act";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"stop_manual_discover\":{}}";
            return SendRequest();
        }

        /// <summary>
        /// 开始定期发现
        /// </summary>
        /// <returns></returns>
        public object start_period_dscv()
        {
            string urlPath = "/act";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"start_dscv\":{}}";
            return SendRequest();
        }

        /// <summary>
        /// 停止定期发现
        /// </summary>
        /// <returns></returns>
        public object stop_period_dscv()
        {
            string urlPath = "/act";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"stop_dscv\":{}}";
            return SendRequest();
        }

        /// <summary>
        /// 获取手动发现状态
        /// </summary>
        /// <returns></returns>
        public object get_manual_discovering_stauts()
        {
            // Manual discovery status comes from a sub-path of the same /act endpoint that the
            // start and stop actions post to.
            string urlPath = "/act/status";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        public object get_regular_discovering_stauts()
        {
            // Periodic discovery state is read from the configuration tree under /confs rather
            // than from /act/status.
            string urlPath = "/confs/dscv_state";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }
    }
}

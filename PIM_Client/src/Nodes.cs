namespace PIM_Client
{
    /// <summary>
    /// Device calls. Ids form path segments, and field values other than the description are
    /// inserted into JSON unescaped.
    /// </summary>
    public class Nodes: BaseClass
    {
        public Nodes(string username, string password, string ip, int port) :
            base(username, password, ip, port)
        {
        }
        /// <summary>
        /// 获取设备
        /// </summary>
        /// <returns></returns>
        public object GetNodes()
        {
            string urlPath = "/nodes";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取设备
        /// </summary>
        /// <param name="node_id">设备的ID,从获取设备API返回值中取得</param>
        /// <returns></returns>
        public object GetNode(string node_id)
        {
            string urlPath = "/nodes/" + node_id;
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 编辑设备
        /// </summary>
        /// <param name="node_id">设备的ID,从获取设备API返回值中取得</param>
        /// <param name="describe">设备的描述,填""为不修改</param>
        /// <param name="group_id">设备所属组id 从获取设备api返回值中取 (选填)</param>
        /// <returns></returns>
        public object EditNode(string node_id, string describe = null, string group_id = null)
        {
            // With no group_id, the key is left out entirely, so the device's group is not sent
            // for change.
            if (group_id == null)
            {
                // A null describe encodes as empty and sends "describe":"", which the
                // parameter note defines as "no change".
                body = "{\"node\":{\"describe\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(describe) + "\"}}";
            }
            else
            {
                body = "{\"node\":{\"describe\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(describe) + "\",\"group_id\":\"" + group_id + "\"}}";
            }
            
            string urlPath = "/nodes/" + node_id;
            method = "PUT";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }
        

        /// <summary>
        /// 设备取消管理
        /// </summary>
        /// <param name="node_id">设备的ID,从获取设备API返回值中取得</param>
        /// <returns></returns>
        public object UnmanageNode(string node_id)
        {
            // Manage and unmanage share this action path. Only the body key differs.
            string urlPath = "/nodes/" + node_id + "/action";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"unmanage_node\":{}}";
            return SendRequest();
        }


        /// <summary>
        /// 设备管理
        /// </summary>
        /// <param name="node_id">设备的ID,从获取设备API返回值中取得</param>
        /// <returns></returns>
        public object ManageNode(string node_id)
        {
            string urlPath = "/nodes/" + node_id + "/action";
            method = "POST";
            url = MakeBaseUrl(urlPath);
            body = "{\"manage_node\":{}}";
            return SendRequest();
        }


        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="node_id">设备的ID,从获取设备API返回值中取得</param>
        /// <returns></returns>
        public object DeleteNode(string node_id)
        {
            string urlPath = "/nodes/" + node_id;
            method = "DELETE";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 获取设备ip信息
        /// </summary>
        /// <returns></returns>
        public object GetNodesIps()
        {
            string urlPath = "/nodes/ips";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 新增设备
        /// </summary>
        /// <param name="node_ip">设备的ip地址,目前仅支持v4</param>
        /// <returns></returns>
        public object AddNode(string node_ip)
        {
            string urlPath = "/nodes";
            method = "POST";
            body = "{\"node\":{\"ip\":\"" + node_ip + "\"}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 更新节点(设备)
        /// </summary>
        /// <param name="node_id"> 被修改节点(设备)的ID从获取设备的API返回值中取</param>
        /// <param name="proxy_agent">设置节点(设备)的代理, 格式:ip:port</param>
        /// <returns></returns>
        public object UpdateNodeProxyAgent(string node_id, string proxy_agent)
        {
            body = "{\"node\":{\"proxy_agent\":\"" + proxy_agent + "\"}}";
            string urlPath = "/nodes/" + node_id;
            method = "PUT";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }
    }
}

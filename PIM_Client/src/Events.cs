namespace PIM_Client
{
    /// <summary>
    /// Event calls. Ids and descriptor values are inserted verbatim into paths and JSON.
    /// </summary>
    public class Events: BaseClass
    {
        public Events(string username, string password, string ip, int port) :
            base(username, password, ip, port)
        {
        }
        /// <summary>
        /// 获取所有事件信息
        /// </summary>
        /// <returns></returns>
        public object GetEvents()
        {
            string urlPath = "/events";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 获取某个事件信息
        /// </summary>
        /// <param name="event_no">事件ID, 从获取所有事件信息API返回值中取</param>
        /// <returns></returns>
        public object GetEvent(string event_no)
        {
            string urlPath = "/events/" + event_no;
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取设备下的事件
        /// </summary>
        /// <param name="node_id">设备的ID, 在获取设备API返回值中取</param>
        /// <returns></returns>
        public object GetEventsByNode(string node_id)
        {
            string urlPath = "/events/bynode/" + node_id;
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取事件描述
        /// </summary>
        /// <param name="lan_code">目前仅支持zh (中文) 和 en (英文)</param>
        /// <param name="module">(选填) 事件大类(ping, windows, linux, snmp)</param>
        /// <param name="sensor_type">(选填) 测点类型 ( 目前仅snmp可用事件中事件类型, 后续版本可以支持其他类型的描述 )</param>
        /// <param name="event_type">(选填) 事件类型值 ( 目前仅snmp可用事件中事件类型, 后续版本可以支持其他类型的描述)</param>
        /// <param name="event_offset">(选填) 事件的临时值 ( 目前仅snmp可用事件中事件类型, 后续版本可以支持其他类型的描述)</param>
        /// <param name="direction">(选填) 值为up/down,仅在事件大类为ping时有效</param>
        /// <param name="severity">(选填) 事件严重级别</param>
        /// <returns></returns>
        public object GetEventDescribe(string lan_code,
                                       string module,
                                       string sensor_type,
                                       string event_type,
                                       string event_offset,
                                       string direction,
                                       string severity)
        {
            // Every field is always sent. An optional argument passed as null becomes "" (e.g.
            // module=null gives "module":""), so the server must treat empty strings as unset.
            body = "{\"describe\":{\"lan_code\":\"" + lan_code + "\"," + "\"module\":\"" + module + "\"," +
                             "\"sensor_type\":\"" + sensor_type + "\"," + "\"event_type\":\"" + event_type + "\"," + "\"event_offset\":\"" + event_offset + "\"," +
                             "\"direction\":\"" + direction + "\"," + "\"severity\":\"" + severity + "\"" +
                             "}" + "}";
            string urlPath = "/events/describe";
            // The describe lookup uses PUT with a body even though it only reads.
            method = "PUT";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 删除事件
        /// </summary>
        /// <param name="event_no">事件ID, 从获取所有事件信息API返回值中取</param>
        /// <returns></returns>
        public object DeleteEvent(string event_no)
        {
            string urlPath = "/events/" + event_no;
            method = "DELETE";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }
    }
}

/*
 * Reads and changes the PIM server's configuration: discovery address ranges, the periodic
 * discovery interval, the root password, PIM user accounts, the PIM address and database
 * connection settings. Every method follows the same steps on the inherited state. It picks a
 * relative path, sets the HTTP verb, sets a JSON body when one is sent, turns the path into a full
 * url with MakeBaseUrl, and returns the result of SendRequest as an object. Range and user ids
 * come from the GetRanges and GetPimUsers responses and are appended to the path unchanged. Bodies
 * are built by string concatenation, so values are placed between the JSON quotes exactly as
 * given.
 */
namespace PIM_Client
{
    public class Confs : BaseClass
    {
        public Confs(string username, string password, string ip, int port) :
            base(username, password, ip, port)
        {
        }
        /// <summary>
        /// 获取发现地址段
        /// </summary>
        /// <returns></returns>
        public object GetRanges()
        {
            // The whole /confs collection is read, and the range ids that EditRange and
            // DeleteRange need are taken from it.
            string urlPath = "/confs";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 编辑发现地址段
        /// </summary>
        /// <param name="range_id">地址段的ID, 从获取发现地址段API返回值中取</param>
        /// <param name="start_ip">更改后的start IP</param>
        /// <param name="end_ip">更改后的end IP</param>
        /// <returns></returns>
        public object EditRange(string range_id, string start_ip, string end_ip)
        {
            // Editing targets an /action sub-path, while deleting uses the bare range path; for
            // example, range_id "7" gives "/confs/7/action" here and "/confs/7" in DeleteRange.
            string urlPath = "/confs/" + range_id + "/action";
            method = "PUT";
            body = "{\"range\":{\"start_ip\":\"" + start_ip + "\",\"end_ip\":\"" + end_ip + "\"}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 删除发现地址段
        /// </summary>
        /// <param name="range_id">地址段的ID, 从获取发现地址段API返回值中取</param>
        /// <returns></returns>
        public object DeleteRange(string range_id)
        {
            string urlPath = "/confs/" + range_id;
            method = "DELETE";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 获取发现间隔,单位是秒
        /// </summary>
        /// <returns></returns>
        public object GetElapse()
        {
            string urlPath = "/confs/elapse";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 设置发现间隔
        /// </summary>
        /// <param name="elapse">定期发现时,设置发现间隔时间,单位是秒</param>
        /// <returns></returns>
        public object SetElapse(string elapse)
        {
            string urlPath = "/confs/elapse";
            method = "PUT";
            // The interval is sent as a JSON string, not a number: SetElapse("300") sends
            // {"elapse":"300"}, which means 300 seconds per the parameter note.
            body = "{\"elapse\":\"" + elapse + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取root账号的密码
        /// </summary>
        /// <returns></returns>
        public object GetPwRoot()
        {
            string urlPath = "/confs/pw/root";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 设置root账号的密码
        /// </summary>
        /// <param name="password">设置密码</param>
        /// <returns></returns>
        public object SetPwRoot(string password)
        {
            string urlPath = "/confs/pw/root";
            method = "PUT";
            // The new root password goes into the request body as a plain JSON string under the
            // key root_pwd.
            body = "{\"root_pwd\":\"" + password + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 获取PIM用户
        /// </summary>
        /// <returns></returns>
        public object GetPimUsers()
        {
            string urlPath = "/pim_users";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 新增一个PIM用户
        /// </summary>
        /// <param name="username">新增PIM用户的账号</param>
        /// <param name="password">新增PIM用户的密码</param>
        /// <returns></returns>
        public object AddPimUser(string username, string password)
        {
            string urlPath = "/pim_users";
            method = "POST";
            // Creation uses the keys username and password, while EditPimPwd below uses name,
            // old_pw and new_pw, so the two bodies are not interchangeable.
            body = "{\"user\":{\"username\":\"" + username + "\",\"password\":\"" + password + "\"}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 修改PIM密码
        /// </summary>
        /// <param name="user_id">用户的ID,从获取PIM用户API返回值中取得</param>
        /// <param name="username">用户验证,用户账号</param>
        /// <param name="old_password">用户验证,用户原始密码</param>
        /// <param name="new_password">用户设置的新密码</param>
        /// <returns></returns>
        public object EditPimPwd(string user_id, string username, string old_password, string new_password)
        {
            // The same /pim_users/{id} path serves both the password change (PUT) and
            // DeletePimUser (DELETE); only the verb differs.
            string urlPath = "/pim_users/" + user_id;
            method = "PUT";
            // Both the account name and the old password are sent along with the new one for
            // verification; for example, ("3","u","a","b") gives
            // {"user":{"name":"u","old_pw":"a","new_pw":"b"}}.
            body = "{\"user\":{\"name\":\"" + username + "\",\"old_pw\":\"" + old_password + "\",\"new_pw\":\"" + new_password + "\"}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 删除PIM用户
        /// </summary>
        /// <param name="user_id">用户的ID,从获取PIM用户API返回值中取得</param>
        /// <returns></returns>
        public object DeletePimUser(string user_id)
        {
            string urlPath = "/pim_users/" + user_id;
            method = "DELETE";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取当前PIM地址
        /// </summary>
        /// <returns></returns>
        public object GetPimIp()
        {
            string urlPath = "/confs/pim_ip";
            method = "GET";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 设置PIM地址
        /// </summary>
        /// <param name="pim_ip">要设置的PIM地址</param>
        /// <returns></returns>
        public object SetPimIp(string pim_ip)
        {
            string urlPath = "/confs/pim_ip";
            method = "PUT";
            body = "{\"pim_ip\":\"" + pim_ip + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 设置数据库DSN(**数据源名称**)
        /// </summary>
        /// <param name="dsn">要设置的DSN</param>
        /// <returns></returns>
        public object SetDsn(string dsn)
        {
            // The three database setters all PUT to /confs/db with one key each, so setting the
            // DSN, its password and the auth mode takes three separate requests.
            string urlPath = "/confs/db";
            method = "PUT";
            body = "{\"dsn\":\"" + dsn + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 设置数据库DSN的认证口令(**数据源名称的认证口令**)
        /// </summary>
        /// <param name="dsn_password">用来认证DSN的口令, 一般情况下使用数据库的连接口令</param>
        /// <returns></returns>
        public object SetDsnPwd(string dsn_password)
        {
            string urlPath = "/confs/db";
            method = "PUT";
            body = "{\"dsn_pwd\":\"" + dsn_password + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 设置数据库连接认证模式
        /// </summary>
        /// <param name="auth_mode">认证模式</param>
        /// <returns></returns>
        public object SetDsnAuthMode(string auth_mode)
        {
            string urlPath = "/confs/db";
            method = "PUT";
            body = "{\"auth_mode\":\"" + auth_mode + "\"}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }

        /// <summary>
        /// 获取数据库DSN(**数据源名称**)
        /// </summary>
        /// <returns></returns>
        public object GetDsn()
        {
            string urlPath = "/confs/db";
            // Database values are read with POST, not GET. The body names the wanted key mapped to
            // an empty object, for example {"dsn":{}}, whereas a PUT with a string value under
            // that key sets it.
            method = "POST";
            body = "{\"dsn\":{}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取数据库DSN的认证口令(**数据源名称的认证口令**)
        /// </summary>
        /// <returns></returns>
        public object GetDsnPwd()
        {
            string urlPath = "/confs/db";
            method = "POST";
            // Same request as GetDsn, with dsn_pwd as the selecting key instead of dsn.
            body = "{\"dsn_pwd\":{}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }


        /// <summary>
        /// 获取数据库连接认证模式
        /// </summary>
        /// <returns></returns>
        public object GetDsnAuthMode()
        {
            string urlPath = "/confs/db";
            method = "POST";
            // Same request as GetDsn, with auth_mode as the selecting key.
            body = "{\"auth_mode\":{}}";
            url = MakeBaseUrl(urlPath);
            return SendRequest();
        }
    }
}

/*
 * Holds process-wide mutable static settings: the authentication method name, the log level and
 * the log file name.
 */
using System.Dynamic;
using System.Web.Script.Serialization;

namespace PIM_Client
{
    public class Global
    {
        public Global()
        {

        }
        public static string auth_method = "AddHeader";
        public static string log_level = "DEBUG";
        public static string log_file = "pim_client_log.txt";
    }
}

/*
 * Holds what is known about one BMC endpoint: its IP string, product and manufacturer names, the
 * account and password to log in with, a boolean flag, and three ENTRY_CONTENT records that each
 * pair an integer entry number with text content. The constructor fills every field in one call.
 * Each property reads or replaces one field directly, with no checks, so null or empty values pass
 * through unchanged. ENTRY_CONTENT is a class, so the three records are held by reference, and a
 * change made through another reference to the same object shows here too.
 */
namespace Discovery_Lib_V02
{
    public class BMC_IP_Info
    {
        private bool _IsSetPEF;
        private string _productname;
        private string _manufacturername;
        private string _correct_accountname;
        private string _correct_pwdname;
        private string _ip;
        private ENTRY_CONTENT _pef;
        private ENTRY_CONTENT _alert;
        private ENTRY_CONTENT _des;
        /// <summary>
        /// Each argument goes to exactly one field, though the assignments below run in a different
        /// order than the parameters. The five string parameters share one type, so swapping two of
        /// them at a call site still compiles and silently stores values in the wrong properties.
        /// </summary>
        public BMC_IP_Info(string ip, string productname,string manufacturername,string correct_accountname,
            string correct_pwdname, bool IsSetPEF, ENTRY_CONTENT pef, ENTRY_CONTENT alert, ENTRY_CONTENT des)
        {
            _manufacturername = manufacturername;
            _correct_accountname = correct_accountname;
            _correct_pwdname = correct_pwdname;
            _productname = productname;
            _ip = ip;
            _IsSetPEF = IsSetPEF;
            _pef = pef;
            _alert = alert;
            _des = des;
        }
        /// <summary>
        /// 获取或者设置BMC_Product_Name属性的值
        /// </summary>
        public string BMC_Product_Name
        {
            get { return _productname; }
            set { _productname = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_Ip属性的值
        /// </summary>
        public string BMC_Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_Manufacturer_Name属性的值
        /// </summary>
        public string BMC_Manufacturer_Name
        {
            get { return _manufacturername; }
            set { _manufacturername = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_Login_Account属性的值
        /// </summary>
        public string BMC_Login_Account
        {
            get { return _correct_accountname; }
            set { _correct_accountname = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_Login_PWD属性的值
        /// </summary>
        public string BMC_Login_PWD
        {
            get { return _correct_pwdname; }
            set { _correct_pwdname = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_IsSetPEF属性的值
        /// </summary>
        public bool BMC_IsSetPEF
        {
            get { return _IsSetPEF; }
            set { _IsSetPEF = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_HIS_PEF属性的值
        /// </summary>
        public ENTRY_CONTENT BMC_HIS_PEF
        {
            get { return _pef; }
            set { _pef = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_HIS_ALERTPOLICE属性的值
        /// </summary>
        public ENTRY_CONTENT BMC_HIS_ALERTPOLICE
        {
            get { return _alert; }
            set { _alert = value; }
        }
        /// <summary>
        /// 获取或者设置BMC_HIS_DES属性的值
        /// </summary>
        public ENTRY_CONTENT BMC_HIS_DES
        {
            get { return _des; }
            set { _des = value; }
        }
    }
    /// <summary>
    /// Pairs an integer entry number with a text content string. BMC_IP_Info keeps three of these,
    /// for its PEF, alert and DES history. There is no parameterless constructor, so both values
    /// must be supplied up front, and both remain writable afterwards through the properties
    /// without validation.
    /// </summary>
    public class ENTRY_CONTENT
    {
        private int _entry;
        private string _content;
        public ENTRY_CONTENT(int entry, string content)
        {
            _entry = entry;
            _content = content;
        }
        /// <summary>
        /// 获取或者设置History_entry属性的值
        /// </summary>
        public int History_entry
        {
            get { return _entry; }
            set { _entry = value; }
        }
        /// <summary>
        /// 获取或者设置History_content属性的值
        /// </summary>
        public string History_content
        {
            get { return _content; }
            set { _content = value; }
        }
    }
}

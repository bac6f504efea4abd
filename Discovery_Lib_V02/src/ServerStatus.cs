/*
 * Holds two integer status codes for a server, DiscoveryStatus and PETStatus, each exposed as a
 * plain read/write property.
 */
namespace Discovery_Lib_V02
{
    public class ServerStatus
    {
        #region 属性
        /// <summary>
        /// The constructor sets this to -1, as it does _PETStatus, so a status never assigned reads
        /// -1 rather than the int default of 0.
        /// </summary>
        private int _Discoverystatus;
        /// <summary>
        /// 获取或者设置DiscoveryStatus属性的值
        /// </summary>
        public int DiscoveryStatus
        {
            get { return _Discoverystatus; }
            set { _Discoverystatus = value; }
        }

        private int _PETStatus;
        /// <summary>
        /// 获取或者设置PETStatus属性的值
        /// </summary>
        public int PETStatus
        {
            get { return _PETStatus; }
            set { _PETStatus = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ServerStatus()        {
            //init values
            _Discoverystatus = -1;
            _PETStatus = -1;          
        }
        #endregion
    }
}

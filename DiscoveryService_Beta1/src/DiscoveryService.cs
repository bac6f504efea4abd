namespace DiscoveryService_Beta1
{
    using System.ServiceProcess;

    /// <summary>
    /// The discovery service: its start runs the scheduled discovery of one working instance.
    /// </summary>
    public class DiscoveryService : ServiceBase
    {
        private working _working = new working();

        public DiscoveryService()
        {
            this.ServiceName = "DiscoveryService_Beta1";
        }

        protected override void OnStart(string[] args)
        {
            _working.dowork();
        }

        /// <summary>
        /// Runs the service; mono-service hosts it under Mono.
        /// </summary>
        public static void Main()
        {
            ServiceBase.Run(new DiscoveryService());
        }
    }
}

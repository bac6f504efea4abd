namespace SmartIntegration_PETParser
{
    using System.ServiceProcess;

    public static class Program
    {
        /// <summary>
        /// Runs the service; mono-service hosts it under Mono.
        /// </summary>
        public static void Main()
        {
            ServiceBase.Run(new SmartIntegration_PETParserWinService());
        }
    }
}

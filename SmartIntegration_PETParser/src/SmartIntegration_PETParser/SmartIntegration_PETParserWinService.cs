namespace SmartIntegration_PETParser
{
    using System.ServiceProcess;
    using System.Configuration.Install;
    using System.ComponentModel;


    /// <summary>
    /// This is the class created for the service.
    /// </summary>
    public class SmartIntegration_PETParserWinService : System.ServiceProcess.ServiceBase
    {
        #region Variable Declaration

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Null until OnStart runs; OnStop calls into it, so a stop must follow a start.
        /// </summary>
        private PETParser _PETParser = null;

        #endregion

        #region Constructor

        /// <summary>
        /// This is the constructor for the service.
        /// </summary>
        public SmartIntegration_PETParserWinService()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Disable pausing and continuing of the winservice
            CanPauseAndContinue = false;
        }

        #endregion

        #region Service Specific Functions

        /// <summary>
        /// This function will execute when a Start command is sent to the service
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // A new parser is built on each start, with its own table and threads.
            _PETParser = new PETParser();
            _PETParser.main();
        }

        /// <summary>
        /// This function will execute when a Stop command is sent to the service
        /// </summary>
        protected override void OnStop()
        {
            // Both threads are stopped before the table is released.
            _PETParser.Stop();
            _PETParser.Dispose();
        }
        #endregion

        /// <summary>
        /// The constructor calls this first and then sets CanPauseAndContinue back to false,
        /// overriding the value set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CanStop = true;
            this.CanPauseAndContinue = true;
            this.AutoLog = true;
            this.ServiceName = "SmartIntegration_PETParserWinService";
        }

        #region Clean Up Code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit dispose.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    // Runs even when disposing the components throws.
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}

// Stand-in for the Windows service control manager, a host program, as System.ServiceProcess's
// ServiceController sees it: a service is a command line in a file named after the service, in the
// folder named by SERVICE_CONTROL_DIR (else the current directory). Start runs it and keeps its pid
// beside it, Stop sends that process SIGTERM, and the service is Running while the process lives.
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string name;
        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            this.name = name;
        }

        private string Registered
        {
            get
            {
                string file = Path.Combine(Environment.GetEnvironmentVariable("SERVICE_CONTROL_DIR") ?? ".", name);
                if (!File.Exists(file))
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                return file;
            }
        }

        /// <summary>Read once, then kept until Refresh.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                    status = Pid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                return status.Value;
            }
        }

        public void Refresh()
        {
            status = null;
        }

        public void Start()
        {
            if (Pid() > 0)
                throw new InvalidOperationException("An instance of the service " + name + " is already running.");
            Process service = Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exec " + File.ReadAllText(Registered).Trim().Replace("\"", "\\\"") + "\"") { UseShellExecute = false });
            File.WriteAllText(Registered + ".pid", service.Id.ToString());
            status = null;
        }

        public void Stop()
        {
            int pid = Pid();
            if (pid == 0)
                throw new InvalidOperationException("The service " + name + " has not been started.");
            Process.Start(new ProcessStartInfo("kill", "-TERM " + pid) { UseShellExecute = false }).WaitForExit();
            status = null;
        }

        /// <summary>The pid of the service's process while it lives (a zombie doesn't), else 0.</summary>
        private int Pid()
        {
            string pidFile = Registered + ".pid";
            if (!File.Exists(pidFile))
                return 0;
            string pid = File.ReadAllText(pidFile).Trim();
            string stat = "/proc/" + pid + "/stat";
            try
            {
                string processState = File.ReadAllText(stat);
                return processState.Substring(processState.LastIndexOf(')') + 2, 1) == "Z" ? 0 : int.Parse(pid);
            }
            catch (IOException)
            {
                return 0;
            }
        }

        public void Dispose()
        {
        }
    }
}

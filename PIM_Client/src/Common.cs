/*
 * Bundles Nodes, Confs, Events and Client objects, each built with the same credentials and
 * endpoint, and disposes them together before its own base.
 */
namespace PIM_Client
{
	public class Common : BaseClass
	{
		#region "Dispose"
		private bool disposed = false;

		#endregion
		
		public Nodes nodes;
		public Confs confs;
		public Events events;
		public Client client;

		public Common(string username, string password, string ip, int port) : base(username, password, ip, port)
		{
			this.nodes = new Nodes(username, password, ip, port);
            this.confs = new Confs(username, password, ip, port);
            this.events = new Events(username, password, ip, port);
            this.client = new Client(username, password, ip, port);
		}  

		#region "Dispose funcions"
		/// <summary>
		/// Each child is disposed only on the first call, guarded by this class's own flag, while
		/// base.Dispose still runs every time.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				nodes.Dispose();
                confs.Dispose();
                events.Dispose();
                client.Dispose();

				this.disposed = true;
			}
		
			base.Dispose(disposing);

		}

		/// <summary>
		/// The finalizer path still disposes the four child objects, since the disposing argument
		/// is ignored.
		/// </summary>
		~Common()
		{
			this.Dispose(false);
		}
		#endregion 
		

		
	}	
}

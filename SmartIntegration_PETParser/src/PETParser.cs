/*
 * Holds a table, an event sender, the shared event log, and two threads running Receiver and
 * Consumer that share a counting semaphore; Stop aborts both threads, and Dispose then releases
 * the table and semaphore.
 */
using System;
using System.Threading;
using ImportPETTable;
using InsertEvent;

internal partial class PETParser : IDisposable
{
	private PETTable m_PetTable;
	private SendtoScom m_SendEventToScom;
	private System.Diagnostics.EventLog m_EventLog;
	private Thread m_Receiver;
	private Thread m_Consumer;
	private Semaphore m_fillCount;

	public PETParser()
	{
		m_PetTable = new PETTable();
		m_SendEventToScom = new SendtoScom();
		m_EventLog = Logger.EventLog.GetInstance();
		m_Receiver = new Thread(new ThreadStart(Receiver));
		m_Consumer = new Thread(new ThreadStart(Consumer));
		m_Consumer.Priority = ThreadPriority.AboveNormal;
		// The count starts at zero, so a wait on it blocks until something releases it.
		m_fillCount = new Semaphore(0, int.MaxValue);
	}

	public void Stop()
	{
		m_Receiver.Abort();
		m_Consumer.Abort();
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The table is disposed only if its type implements IDisposable.
			IDisposable petTable = m_PetTable as IDisposable;
			if (petTable != null)
				petTable.Dispose();
			m_fillCount.Close();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}

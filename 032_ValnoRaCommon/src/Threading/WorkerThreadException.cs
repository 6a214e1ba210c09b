using System;

namespace ValnoRa.Common.Threading
{
	/// <summary>
	/// Descrizione di riepilogo per WorkerThreadException.
	/// </summary>
	[Serializable()]
	public class WorkerThreadException : Exception 
	{ 
		// COSTRUTTORE DI DEFAULT
		public WorkerThreadException() : base() {}
		// COSTRUTTORE CHE ACCETTA UN PARAMETRO STRINGA
		public WorkerThreadException(string message) : base(message) {}
	}

	/// <summary>
	/// Summary description for WorkerThreadTerminateException.
	/// </summary>
	[Serializable()]
	public class WorkerThreadTerminateException : WorkerThreadException 
	{ 
		// COSTRUTTORE DI DEFAULT
		public WorkerThreadTerminateException() : base() {}
	}

	/// <summary>
	/// Descrizione di riepilogo per WorkerThreadMessageException.
	/// </summary>
	[Serializable()]
	public sealed class WorkerThreadMessageException : WorkerThreadException 
	{ 
		// COSTRUTTORE DI DEFAULT
		public WorkerThreadMessageException(string message) : base(message) {}
	}
}

namespace ValnoRa.Base.Components
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Pipes;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// Runs a helper program and talks to it over a named pipe whose name is its one argument:
	/// each request is one line &lt;Request Command=".."&gt;&lt;Parameter Name=".."&gt;value&lt;/Parameter&gt;&lt;/Request&gt;,
	/// each answer one line with the value as text and the fields of an object as attributes
	/// (&lt;Error&gt;message&lt;/Error&gt; for a failure).
	/// </summary>
	public class PipeProcess
	{
		private readonly string path;
		private Process process;
		private NamedPipeServerStream pipe;
		private StreamReader reader;
		private StreamWriter writer;

		public PipeProcess(string path)
		{
			this.path = path;
		}

		public void Start()
		{
			var pipeName = "PipeProcess" + Guid.NewGuid().ToString("N");
			pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut);
			process = Process.Start(new ProcessStartInfo(path, pipeName) { UseShellExecute = false, CreateNoWindow = true });
			pipe.WaitForConnection();
			reader = new StreamReader(pipe);
			writer = new StreamWriter(pipe) { AutoFlush = true };
		}

		/// <summary>
		/// Asks the program to end (OnRequestStop), then closes the pipe; a program still running
		/// after five seconds is killed.
		/// </summary>
		public void Stop()
		{
			try
			{
				OnRequestStop();
			}
			finally
			{
				pipe.Dispose();
				if (!process.WaitForExit(5000))
				{
					process.Kill();
				}
				process.Dispose();
			}
		}

		protected virtual void OnRequestStop()
		{
		}

		protected string GetValue(string command, IDictionary<string, string> parameters = null)
		{
			return Send(command, parameters).Value;
		}

		/// <summary>
		/// The answer's attributes fill the string properties of the same name.
		/// </summary>
		protected T GetObject<T>(string command, IDictionary<string, string> parameters) where T : new()
		{
			var answer = Send(command, parameters);
			var result = new T();
			foreach (var property in typeof(T).GetProperties().Where(x => x.CanWrite && x.PropertyType == typeof(string)))
			{
				property.SetValue(result, (string)answer.Attribute(property.Name), null);
			}
			return result;
		}

		private XElement Send(string command, IDictionary<string, string> parameters)
		{
			var request = new XElement("Request", new XAttribute("Command", command),
				(parameters ?? new Dictionary<string, string>()).Select(x => new XElement("Parameter", new XAttribute("Name", x.Key), x.Value)));
			writer.WriteLine(request.ToString(SaveOptions.DisableFormatting));
			var answer = XElement.Parse(reader.ReadLine());
			if (answer.Name == "Error")
			{
				throw new InvalidOperationException(answer.Value);
			}
			return answer;
		}
	}
}

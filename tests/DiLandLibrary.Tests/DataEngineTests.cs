using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.DiLand.Library.DataEngines;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>A small persistent class standing in for the kiosk's domain objects.</summary>
	public class Note : XPBaseObject
	{
		public Note(Session session) : base(session) { }

		[Key(true)]
		public int Oid
		{
			get { return GetPropertyValue<int>("Oid"); }
			set { SetPropertyValue("Oid", value); }
		}

		public string Text
		{
			get { return GetPropertyValue<string>("Text"); }
			set { SetPropertyValue("Text", value); }
		}
	}

	[Collection("DiLand domain")]
	public class DataEngineTests
	{
		private static void AddNote(IDataStore store, string text)
		{
			using (UnitOfWork uow = new UnitOfWork(new SimpleDataLayer(store)))
			{
				new Note(uow) { Text = text };
				uow.CommitChanges();
			}
		}

		private static string[] ReadNotes(IDataStore store)
		{
			using (UnitOfWork uow = new UnitOfWork(new SimpleDataLayer(store)))
				return new XPCollection<Note>(uow).Select(n => n.Text).OrderBy(t => t).ToArray();
		}

		[Fact]
		public void SQLiteEngineCreatesTheDatabaseFileOnFirstUse()
		{
			string file = Path.Combine(TestRepository.NewFolder(), "DiLand.sqlite");
			SQLiteDataEngine engine = new SQLiteDataEngine(file);
			Assert.True(engine.SupportsBackupAndRestore);
			// Nothing to maintain before the file exists.
			Assert.False(engine.CanExecuteStartupOperations());

			AddNote(engine.GetDataStore(), "first");

			Assert.True(File.Exists(file));
			Assert.True(engine.CanExecuteStartupOperations());
			// A second engine on the same file sees the saved row.
			Assert.Equal(new[] { "first" }, ReadNotes(new SQLiteDataEngine(file).GetDataStore()));
		}

		[Fact]
		public void SQLiteBackupAndRestoreBringBackTheSavedContent()
		{
			string folder = TestRepository.NewFolder();
			string file = Path.Combine(folder, "DiLand.sqlite"), backup = Path.Combine(folder, "DiLand.bak");
			SQLiteDataEngine engine = new SQLiteDataEngine(file);
			AddNote(engine.GetDataStore(), "kept");
			engine.Backup(backup);
			Assert.True(File.Exists(backup));

			AddNote(engine.GetDataStore(), "lost");
			Assert.Equal(new[] { "kept", "lost" }, ReadNotes(engine.GetDataStore()));

			engine.Restore(backup);
			Assert.Equal(new[] { "kept" }, ReadNotes(engine.GetDataStore()));
		}

		[Fact]
		public void ServerEngineReachesAStorePublishedOverRemoting()
		{
			string file = Path.Combine(TestRepository.NewFolder(), "DiLand.sqlite");
			IDataStore local = new SQLiteDataEngine(file).GetDataStore();
			AddNote(local, "from server");

			int port = FreePort();
			TcpChannel channel = new TcpChannel(new System.Collections.Hashtable { { "port", port }, { "name", "tcp" + port }, { "bindTo", "127.0.0.1" } }, null, new BinaryServerFormatterSinkProvider { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full });
			ChannelServices.RegisterChannel(channel, false);
			DataStoreLogger published = new DataStoreLogger(local, TextWriter.Null);
			try
			{
				RemotingServices.Marshal(published, "DataStore", typeof(IDataStore));
				IDataStore remote = new DiLandServerDataEngine("tcp://127.0.0.1:" + port + "/DataStore").GetDataStore();
				Assert.True(RemotingServices.IsTransparentProxy(remote));

				Assert.Equal(new[] { "from server" }, ReadNotes(remote));
				AddNote(remote, "from client");
				Assert.Equal(new[] { "from client", "from server" }, ReadNotes(local));
			}
			finally
			{
				RemotingServices.Disconnect(published);
				ChannelServices.UnregisterChannel(channel);
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}

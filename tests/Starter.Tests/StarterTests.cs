using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Xunit;

namespace Starter.Tests
{
	public class StarterTests
	{
		static object Call(string name, params object[] args)
		{
			var m = typeof(ValnoRa.DiLand.Starter.Program).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
			return m.Invoke(null, args);
		}

		[Fact]
		public void UpdateIntegrityFollowsTheMd5OfLocalVersion()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string update = Path.Combine(dir, "UpdateToRun.exe");
			File.WriteAllBytes(update, new byte[] { 1, 2, 3, 4 });
			string md5 = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(update))).Replace("-", "").ToLowerInvariant();
			string version = Path.Combine(dir, "LocalVersion.xml");
			File.WriteAllText(version, "<VersionInfo><LastVersionCheck>" + md5 + "</LastVersionCheck></VersionInfo>");
			Assert.True((bool)Call("CheckUpdateFileIntegrity", version, update));
			File.WriteAllBytes(update, new byte[] { 9 });
			Assert.False((bool)Call("CheckUpdateFileIntegrity", version, update));
		}

		[Fact]
		public void KioskIsPreferredToStudio()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Assert.Null(Call("GetProgramToStartByDirectory", dir));
			File.WriteAllText(Path.Combine(dir, "ValnoRa.DiLand.Studio.exe"), "");
			Assert.EndsWith("ValnoRa.DiLand.Studio.exe", (string)Call("GetProgramToStartByDirectory", dir));
			File.WriteAllText(Path.Combine(dir, "ValnoRa.DiLand.Kiosk.exe"), "");
			Assert.EndsWith("ValnoRa.DiLand.Kiosk.exe", (string)Call("GetProgramToStartByDirectory", dir));
		}
	}
}

/*
 * Checks XmlIo's save and load round trip, its validation against a schema, and its constructor
 * checks. Each test uses a fresh folder under the temp path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UndertakerService.Tests
{
	public class XmlIoTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own folder named by a
		/// GUID.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public XmlIoTests()
		{
			Directory.CreateDirectory(_folder);
		}

		[Fact]
		public void SaveThenLoadGivesBackTheValuesAndKeyBindings()
		{
			// ObeyTrafficLaws is left at its default, and the load must give back false for it.
			var config = new ConfigurationContainer { ChaseSpeed = 40, CollectionRadius = 25, FollowPlayer = true, VehicleName = "ROMERO", WorkTimePerDeadPed = 1500 };
			config.Keys.Add(new KeyContainer { Name = "CallUndertaker", Key = Keys.F9, Ctrl = true, Shift = true });
			var xmlIo = new XmlIo(Path.Combine(_folder, "config.xml"));

			xmlIo.Save(config);
			var loaded = xmlIo.Load<ConfigurationContainer>();

			Assert.Equal(40, loaded.ChaseSpeed);
			Assert.Equal(25, loaded.CollectionRadius);
			Assert.True(loaded.FollowPlayer);
			Assert.False(loaded.ObeyTrafficLaws);
			Assert.Equal("ROMERO", loaded.VehicleName);
			Assert.Equal(1500, loaded.WorkTimePerDeadPed);
			var key = Assert.Single(loaded.Keys);
			Assert.Equal("CallUndertaker", key.Name);
			Assert.Equal(Keys.F9, key.Key);
			Assert.True(key.Ctrl && key.Shift && !key.Alt);

			// After a failed save of null, the same XmlIo must still save and load.
			Assert.Throws<NullReferenceException>(() => xmlIo.Save<ConfigurationContainer>(null));
			xmlIo.Save(config);
			Assert.Equal(40, xmlIo.Load<ConfigurationContainer>().ChaseSpeed);
		}

		[Fact]
		public void FileIsValidWithTellsWhetherTheFileFitsTheSchema()
		{
			// The schema allows only a root Radius holding an int, so "far" breaks it with exactly
			// one validation event. The schema is passed by name alone and sits beside the XML
			// files.
			File.WriteAllText(Path.Combine(_folder, "radius.xsd"), "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Radius' type='xs:int'/></xs:schema>");
			File.WriteAllText(Path.Combine(_folder, "good.xml"), "<Radius>30</Radius>");
			File.WriteAllText(Path.Combine(_folder, "bad.xml"), "<Radius>far</Radius>");
			var bad = new XmlIo(Path.Combine(_folder, "bad.xml"));
			var raised = 0;
			bad.ValidationEvent += (sender, e) => raised++;

			Assert.False(bad.FileIsValidWith("radius.xsd"));
			Assert.Equal(1, raised);
			Assert.True(new XmlIo(Path.Combine(_folder, "good.xml")).FileIsValidWith("radius.xsd"));
		}

		[Fact]
		public void ConstructorsRejectAMissingFolderAndANameWithoutXml()
		{
			// The folder "missing" is never created.
			Assert.Throws<ArgumentException>(() => new XmlIo(Path.Combine(_folder, "missing", "config.xml")));
#pragma warning disable 618
			// Warning 618 is suppressed because this two-argument constructor is marked obsolete.
			Assert.Throws<ArgumentException>(() => new XmlIo(_folder, "config.txt"));
#pragma warning restore 618
		}
	}
}

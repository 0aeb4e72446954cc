/*
 * Runs Core's hearse call from start to end by pressing key chords and raising ticks, then checks
 * the shared World and the messages Core printed. The constructor builds a fresh world for each
 * test: the player at the origin, a living bystander at (-4, 2, 0), two dead bodies at (5, 3, 0)
 * and (6, 3, 0), and ROMERO and PONY as the known models. Console output goes into a StringWriter,
 * so tests compare messages line by line. Parallel runs are disabled because World,
 * Game.LocalPlayer, Console.Out and the settings file are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UndertakerService.Tests
{
	/// <summary>
	/// Drives Core as the host does, in the stand-in's shared world, with the settings written where
	/// ConfigurationHandling reads them. The user's own settings file is put back afterwards.
	/// </summary>
	public class CoreTests : IDisposable
	{
		/// <summary>
		/// Core reads its settings from this real per-user path, so the tests overwrite it.
		/// </summary>
		private static readonly string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GTA IV", "ModSettings");
		private static readonly string SettingsFile = Path.Combine(SettingsFolder, "UndertakerServiceConfig.xml");
		/// <summary>
		/// Null means no settings file existed before the test, so Dispose deletes the file instead
		/// of writing it back.
		/// </summary>
		private readonly string _usersSettings;
		/// <summary>
		/// Field initializers run before the constructor calls Console.SetOut, so this holds the
		/// real console that Dispose puts back.
		/// </summary>
		private readonly TextWriter _consoleOut = Console.Out;
		private readonly StringWriter _screen = new StringWriter();
		private readonly Ped _bystander;
		private readonly Ped[] _bodies;

		public CoreTests()
		{
			Directory.CreateDirectory(SettingsFolder);
			// This is read before WriteSettings overwrites the file.
			_usersSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
			// Tests that never call WriteSettings still get a valid file with the shipped values.
			WriteSettings(config => { });

			// This deletes the previous test's peds and vehicles and resets PedPoolSize. Without
			// it, Hearse's SingleOrDefault would see an old hearse and throw.
			World.Clear();
			World.VehicleModelNames.Add("ROMERO");
			World.VehicleModelNames.Add("PONY");
			Game.LocalPlayer.Character = World.CreatePed(new Vector3(0, 0, 0));
			_bystander = World.CreatePed(new Vector3(-4, 2, 0));
			// The bodies are about 5.83 and 6.71 units from the player (√(25+9) and √(36+9)). The
			// bystander is 4.47 units away and stays alive.
			_bodies = new[] { World.CreatePed(new Vector3(5, 3, 0)), World.CreatePed(new Vector3(6, 3, 0)) };

			foreach (var body in _bodies)
				body.isDead = true;

			Console.SetOut(_screen);
		}

		public void Dispose()
		{
			// The console is restored first, so a failing file operation below can't leave output
			// redirected.
			Console.SetOut(_consoleOut);

			if (_usersSettings == null)
				File.Delete(SettingsFile);
			else
				File.WriteAllText(SettingsFile, _usersSettings);
		}

		private static Vehicle Hearse
		{
			// The result is null when no vehicle exists, and the call throws if there are two.
			// Each test therefore expects at most one live vehicle.
			get { return World.GetVehicles(new Vector3(0, 0, 0), 1000).SingleOrDefault(); }
		}

		/// <summary>
		/// The shipped settings, with a short work time, changed by edit.
		/// </summary>
		private static void WriteSettings(Action<ConfigurationContainer> edit)
		{
			// The shipped file beside the test binaries supplies F7 and ROMERO, which the tests
			// rely on.
			var config = new XmlIo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UndertakerServiceConfig.xml")).Load<ConfigurationContainer>();
			config.WorkTimePerDeadPed = 100;
			// The edit runs after the override, so it can change any value, the work time
			// included.
			edit(config);
			new XmlIo(SettingsFile).Save(config);
		}

		[Fact]
		public void OnlyTheExactChordCallsAndTheSettingsAreReadAgainOnEveryCall()
		{
			// With Shift required, plain F7 and Ctrl+Shift+F7 both fail, because an extra modifier
			// breaks the match too.
			WriteSettings(config => config.Keys[0].Shift = true);
			var core = new Core();

			core.RaiseKeyDown(Keys.F7);
			core.RaiseKeyDown(Keys.Control | Keys.Shift | Keys.F7);
			Assert.Null(Hearse);

			// The same Core instance uses PONY after the file changes, which shows the file is
			// read again on every press.
			WriteSettings(config => { config.Keys[0].Shift = true; config.VehicleName = "PONY"; });
			core.RaiseKeyDown(Keys.Shift | Keys.F7);
			Assert.Equal("PONY", Hearse.Model.Name);

			WriteSettings(config => config.Keys[0].Name = "Other");
			new Core().RaiseKeyDown(Keys.F7);
			Assert.Contains("Error: Key configuration not found! Check KeyContainer.Name", _screen.ToString());
		}

		[Fact]
		public void ACallSendsTheHearseWithDriverAndBlipToTheFirstBody()
		{
			var farBody = World.CreatePed(new Vector3(100, 0, 0));
			farBody.isDead = true;

			new Core().RaiseKeyDown(Keys.F7);

			Assert.Equal("The undertaker is on his way to you." + Environment.NewLine, _screen.ToString());
			Assert.Equal("ROMERO", Hearse.Model.Name);
			// GetNextPositionOnStreet returns its input, so the hearse lands on the first body.
			// The tolerance only absorbs float rounding.
			Assert.True(Hearse.Position.DistanceTo(_bodies[0].Position) < 0.01f);
			Assert.True(Hearse.GetPedOnSeat(VehicleSeat.Driver).Exists());
			Assert.Equal("Undertaker", Hearse.Blip.Name);
			Assert.True(Hearse.Blip.Friendly);
			Assert.True(_bodies.All(body => body.isRequiredForMission));
			// At 100 units away, farBody lies outside the collected group.
			Assert.False(farBody.isRequiredForMission);
		}

		[Fact]
		public void OnArrivalEveryBodyIsCollectedAndThePlayerReleased()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			var blip = Hearse.Blip;

			// The do-while loop runs its body once before it checks the clock, so this raises
			// exactly one tick.
			core.RaiseTicks(1);

			Assert.Equal(new[] { "The undertaker is on his way to you.", "Undertaker: Collecting dead person number 1...", "Undertaker: Collecting dead person number 2...", "Undertaker: My work is done here." }, Lines());
			Assert.True(_bodies.All(body => !body.Exists()));
			Assert.True(_bystander.Exists());
			Assert.False(Game.LocalPlayer.Character.Invincible);
			Assert.False(Game.Exists(blip));
		}

		[Fact]
		public void ACallWithoutBodiesIsAPrankCall()
		{
			foreach (var body in _bodies)
				body.Delete();

			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			core.RaiseTicks(1);

			Assert.Equal("Undertaker: Another prank call? Very funny! Ha ha!", Lines().Last());
		}

		[Fact]
		public void AStuckHearseIsPutAtTheTargetAfter20Seconds()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			// The hearse is moved 40 units from the bodies. The two RaiseTicks calls then run
			// about 22 seconds of real time.
			Hearse.Position = new Vector3(40, 0, 0);

			core.RaiseTicks(5000);
			Assert.True(_bodies.All(body => body.Exists()));

			core.RaiseTicks(17000);
			Assert.True(_bodies.All(body => !body.Exists()));
			Assert.True(Hearse.Position.DistanceTo2D(_bodies[0].Position) <= 10);
		}

		[Fact]
		public void AHearseThatObeysTrafficLawsIsNeverMoved()
		{
			WriteSettings(config => config.ObeyTrafficLaws = true);
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			Hearse.Position = new Vector3(40, 0, 0);

			core.RaiseTicks(22000);

			Assert.True(_bodies.All(body => body.Exists()));
			// The X value is still exactly 40, so nothing moved the hearse.
			Assert.Equal(40, Hearse.Position.X);
		}

		[Fact]
		public void ASecondPressDismissesAndTheHearseDrivesOffWithoutTheBodies()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			var blip = Hearse.Blip;

			core.RaiseKeyDown(Keys.F7);
			core.RaiseTicks(1);

			Assert.Equal("Dude, could you please make up your mind?!", Lines().Last());
			Assert.True(_bodies.All(body => body.Exists() && !body.isRequiredForMission));
			Assert.True(Hearse.GetPedOnSeat(VehicleSeat.Driver).Exists());
			Assert.False(Hearse.GetPedOnSeat(VehicleSeat.Driver).Task.AlwaysKeepTask);
			// The speed comes from CruiseWithVehicle. The driver is still seated, so the call
			// takes effect.
			Assert.True(Hearse.Speed > 0);
			Assert.False(Game.Exists(blip));

			core.RaiseKeyDown(Keys.F7);
			Assert.Equal("The undertaker is on his way to you.", Lines().Last());
		}

		[Fact]
		public void AfterTheWorkAHearseThatStoodStill20SecondsIsDeleted()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			var hearse = Hearse;
			var driver = hearse.GetPedOnSeat(VehicleSeat.Driver);

			core.RaiseTicks(1);
			core.RaiseTicks(1);
			// CruiseWithVehicle sets Speed, but nothing in World moves a vehicle. The hearse's
			// position therefore stays fixed through the next 21 seconds.
			Assert.True(hearse.Exists() && hearse.Speed > 0);

			core.RaiseTicks(21000);
			Assert.False(hearse.Exists());
			Assert.False(driver.Exists());
		}

		[Fact]
		public void AfterTheWorkTheHearseIsDeletedOnceOffScreenAndFarAway()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			var hearse = Hearse;
			core.RaiseTicks(1);
			core.RaiseTicks(1);

			// At 100 units the hearse is far away, and only isOnScreen keeps it alive.
			hearse.Position = new Vector3(100, 0, 0);
			hearse.isOnScreen = true;
			core.RaiseTicks(1);
			Assert.True(hearse.Exists());

			hearse.isOnScreen = false;
			core.RaiseTicks(1);
			Assert.False(hearse.Exists());
		}

		[Fact]
		public void ADriverNotBackInTheHearseAfter5SecondsIsDeletedWithIt()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			var hearse = Hearse;
			var driver = hearse.GetPedOnSeat(VehicleSeat.Driver);
			core.RaiseTicks(1);

			// The driver is outside the hearse when the next tick comes.
			driver.Task.LeaveVehicle();
			core.RaiseTicks(1);

			Assert.False(hearse.Exists());
			Assert.False(driver.Exists());
		}

		[Fact]
		public void AVehicleOrDriverThatCantBeCreatedHasTheBodiesHandledOnTheSpot()
		{
			WriteSettings(config => config.VehicleName = "UNKNOWN");
			var core = new Core();

			core.RaiseKeyDown(Keys.F7);
			// CreateVehicle returns null for a model missing from VehicleModelNames.
			Assert.Null(Hearse);
			Assert.True(_bodies.All(body => !body.Exists()));
			Assert.Equal("Undertaker: My work is done here.", Lines().Last());

			core.RaiseKeyDown(Keys.F7);
			Assert.Equal("Undertaker: Another prank call? Very funny! Ha ha!", Lines().Last());

			WriteSettings(config => { });
			var newBody = World.CreatePed(new Vector3(5, 3, 0));
			newBody.isDead = true;
			// With the two bodies deleted, the live peds are the player, the bystander and
			// newBody, which makes 3 ≥ 3. CreatePed then returns null for the driver, while the
			// vehicle is still created.
			World.PedPoolSize = 3;
			core.RaiseKeyDown(Keys.F7);
			Assert.NotNull(Hearse);
			Assert.False(newBody.Exists());
			Assert.Equal("Undertaker: My work is done here.", Lines().Last());
		}

		[Fact]
		public void AHearseThatVanishesOnItsWayHasTheBodiesHandledOnTheSpot()
		{
			var core = new Core();
			core.RaiseKeyDown(Keys.F7);
			Hearse.Delete();

			core.RaiseTicks(1);

			Assert.True(_bodies.All(body => !body.Exists()));
			Assert.Equal("Undertaker: My work is done here.", Lines().Last());
		}

		private string[] Lines()
		{
			// Every WriteLine ends with a newline, and RemoveEmptyEntries drops the empty piece
			// that follows it.
			return _screen.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}

/*
 * Runs the whole program through the scene Player builds. Each test builds the scene afresh,
 * writes G-code or pictures into the blueprint folders and acts through Player.Run. It then checks
 * what is shown, the tool, the drawing and the machine's log. The tests share engine statics, the
 * tool position, Console output and the same folders, so parallel runs are switched off. Tests
 * that need a machine first start the grbl.sh process, and Dispose kills it and deletes its port
 * file and log.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the program does, through the Player's scene and clicks; Documents is a scratch folder.</summary>
public class ProgramTests : IDisposable {
	static readonly string BluePrints = RAWGRBL_Main.GetUserDocumentsPath() + "/CalriZoCarver/BluePrints/";
	static readonly string log = RAWGRBL_Main.GetUserDocumentsPath() + "/grbl.log";
	Process grbl;

	void Start(bool machine = false) {
		if (machine) {
			grbl = Process.Start("sh", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../stubs/grbl/grbl.sh ") + log);
			// Polls every 50 ms, for about 5 s at most, for the port file. This lets
			// RAWGRBL_Main.Start find the machine during the first frame Build runs.
			for (int wait = 0; wait < 100 && !File.Exists("/dev/ttyACM0"); wait++) Thread.Sleep(50);
		}
		Player.Build();
		// The tool position is static and Build does not reset it, so this clears whatever an
		// earlier test left.
		Player.main.ButtonClick_Clear();
	}

	public void Dispose() {
		grbl?.Kill();
		grbl?.WaitForExit();
		File.Delete("/dev/ttyACM0");
		File.Delete(log);
	}

	/// <summary>
	/// Find sees only objects active in the hierarchy, so anything inside a hidden panel counts as
	/// not shown.
	/// </summary>
	static bool Shown(string name) => GameObject.Find(name) != null;
	static void Click(string name) => Player.Run("click " + name);
	static string Tool => new Vector3(RAWGRBL_Main.simulatedCNCX, RAWGRBL_Main.simulatedCNCY, RAWGRBL_Main.simulatedCNCZ).ToString();
	static string Selected => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name;
	static string CarveLabel => GameObject.Find("TextCarve").GetComponent<UnityEngine.UI.Text>().text;
	static LineRenderer Drawing => Player.main.GetComponent<LineRenderer>();

	static void Choose(string name, params string[] lines) {
		File.WriteAllLines(BluePrints + "User/" + name, lines);
		// The book is reopened first because the click looks its target up with Find, and a
		// finished run closes the book.
		Player.Run("book");
		Player.main.ShowDirectoryContents(BluePrints + "User");
		Click("file_" + name);
	}

	[Fact]
	public void StartMakesFoldersListsBluePrintsAndConnects() {
		Start(machine: true);
		Assert.True(Directory.Exists(BluePrints + "Temp") && Directory.Exists(BluePrints + "User"));
		Assert.True(Shown("dir_User") && Shown("dir_Temp"));
		Assert.True(Player.main.connected);
	}

	[Fact]
	public void BrowseGoesIntoAFolderAndUpToTheRoot() {
		Start();
		File.WriteAllText(BluePrints + "User/browse.nc", "");
		Click("dir_User");
		Assert.True(Shown("file_browse.nc") && !Shown("dir_User"));
		Click("TextSketch");
		Assert.True(Shown("dir_User") && !Shown("file_browse.nc"));
		// Going up from the root is expected to leave the folder unchanged.
		Player.main.ShowDirectoryContents("/");
		Click("TextSketch");
		Assert.Equal("/", Player.main.GetCurrentDirectory());
	}

	[Fact]
	public void ChoosingAToolpathShowsItsButtonsAndCarveOnlyWhenConnected() {
		Start();
		Choose("choose.nc", "G1 X1");
		Assert.True(Shown("Button_ExecuteSimulation") && Shown("Button_Freedraw") && Shown("TextReady"));
		Assert.False(Shown("Button_ExecuteProgram"));
		// Build resets the engine, so this gives a fresh scene that is now connected.
		Start(machine: true);
		Choose("choose.nc", "G1 X1");
		Assert.Equal("CARVE", CarveLabel);
		// With LaserModel active, the same button is expected to read LASER ETCH instead of CARVE.
		Player.main.LaserModel.SetActive(true);
		Choose("choose.nc", "G1 X1");
		Assert.Equal("LASER ETCH", CarveLabel);
	}

	[Fact]
	public void ConvertingAPictureMakesAToolpathThatSimulates() {
		Start();
		using (Bitmap picture = new Bitmap(60, 40))
		using (Graphics graphics = Graphics.FromImage(picture)) {
			graphics.Clear(System.Drawing.Color.White);
			graphics.FillRectangle(Brushes.Black, 10, 10, 40, 20);
			picture.Save(BluePrints + "shape.png");
		}
		Player.main.ShowDirectoryContents(BluePrints.TrimEnd('/'));
		Click("file_shape.png");
		Assert.Contains("G1 X", File.ReadAllText(BluePrints + "User/shape.nc"));
		Assert.True(Shown("file_shape.nc") && Player.main.currentFile.EndsWith("shape.nc"));
		Click("Button_ExecuteSimulation");
		Assert.True(Drawing.positionCount > 4);
		// Empty files with picture names are expected not to start a conversion or offer a
		// simulation.
		foreach (string broken in new[] { "broken.png", "broken.bmp" }) {
			File.WriteAllText(BluePrints + broken, "");
			Player.Run("book");
			Player.main.ShowDirectoryContents(BluePrints.TrimEnd('/'));
			Click("file_" + broken);
			Assert.False(Shown("PanelWorking") || Shown("Button_ExecuteSimulation"));
		}
	}

	[Fact]
	public void SimulateFollowsArcsJogsAndInchesLineByLine() {
		Start();
		for (int run = 0; run < 2; run++) {
			Choose("simulate.nc", "(arcs, a jog, inches)", "G0 X0 Y0 (to the origin)", "G2 X5 Y5 R5", "G3 X10 Y0 I0 J-5", "$J=G91 X5 Y-5", "G20", "G1 X1");
			Click("Button_ExecuteSimulation");
			// The G2 ends at (5, 5) and the G3 at (10, 0). The jog adds (5, -5) to reach (15, -5),
			// and after G20, X1 is 25.4 with Y kept. The second run checks that the first run's
			// G20 does not carry over.
			Assert.Equal("(25.40, -5.00, 0.00)", Tool);
		}
		string[] points = Enumerable.Range(0, Drawing.positionCount).Select(i => Drawing.GetPosition(i).ToString()).ToArray();
		// The G2 about (5, 0) takes ceil(π/2 × 5) = 8 pieces, and its fourth, at 135°, is (1.46,
		// 3.54). The G3 goes the long way in ceil(3π/2 × 5) = 24 pieces, passing (5, -5). 71 = 36
		// points from the first run (start, G0, 8, 24, jog, G1) plus 35 from the second, which
		// adds to the same drawing.
		Assert.True(points.Contains("(5.00, -5.00, 0.00)") && points.Contains("(1.46, 3.54, 0.00)") && points.Length == 71);
		Assert.False(Shown("PanelBook"));
	}

	[Fact]
	public void FreedrawDrawsAfreshWithoutMovingTheTool() {
		Start();
		Choose("freedraw.nc", "G1 X3 Y4");
		Click("Button_ExecuteSimulation");
		Choose("freedraw.nc", "G1 X10 Y10", "G1 X20");
		Click("Button_Freedraw");
		// The three points are the start (3, 4, 0), then (10, 10, 0) and (20, 10, 0), and the tool
		// returns to the start.
		Assert.Equal((3, "(3.00, 4.00, 0.00)"), (Drawing.positionCount, Tool));
	}

	[Fact]
	public void CarveSendsEachLineToTheMachineAndFollowsIt() {
		Start(machine: true);
		Choose("carve.nc", "G0 X5 Y5", "G1 Z-1 F300", "G1 X15");
		Click("Button_ExecuteProgram");
		Assert.Equal(new[] { "G0 X5 Y5", "G1 Z-1 F300", "G1 X15" }, File.ReadAllLines(log));
		// G0 reaches (5, 5, 0), the plunge sets Z to -1, and X15 keeps Y and Z.
		Assert.Equal("(15.00, 5.00, -1.00)", Tool);
	}

	[Fact]
	public void ClearDrawingKeepsTheToolAndClearSendsItHome() {
		Start();
		Choose("clear.nc", "G1 X3 Y4");
		Click("Button_ExecuteSimulation");
		Player.Run("book");
		Click("Button_ClearDrawing");
		// ClearDrawing empties the points but keeps the tool where the simulation left it.
		Assert.Equal((0, "(3.00, 4.00, 0.00)"), (Drawing.positionCount, Tool));
		Player.Run("book");
		Click("Button_Clear");
		Assert.Equal("(0.00, 0.00, 0.00)", Tool);
	}

	[Fact]
	public void ExitClosesTheBookAndItOpensAgain() {
		Start();
		Click("Button_BookExit");
		Assert.False(Shown("PanelBook"));
		Player.Run("book");
		Assert.True(Shown("dir_User"));
	}

	[Fact]
	public void HelpLinksOpenTheirAddresses() {
		Start();
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		foreach (string link in new[] { "Inkscape", "Autodesk", "PaintDotNet", "Instructable" }) Click("Button_" + link);
		// OpenURL prints its address here, so capturing Console output counts the four links.
		Assert.Equal(4, output.ToString().Split('\n').Count(l => l.StartsWith("OpenURL https://")));
	}

	[Fact]
	public void TabOrReturnMovesFocusToTheNextFieldThenOk() {
		Start();
		// InputField is Selectable, so the click selects the first field.
		Click("InputField1");
		Player.Run("key Tab");
		Assert.Equal("InputField2", Selected);
		Player.Run("key Return");
		Assert.Equal("Button_OK", Selected);
	}
}

/*
 * Checks how GCodeLine turns single lines into a type, axes, feed, spindle and arc values, with
 * each test comparing the parsed fields as one tuple.
 */
using Xunit;

/// <summary>GCodeLine's rules; omitted axes come from the simulated position.</summary>
public class GCodeLineTests {
	/// <summary>
	/// xUnit makes a new instance for every test, so the shared statics are set before each one.
	/// Without the scaler reset, the G20 test could leave later tests in inches.
	/// </summary>
	public GCodeLineTests() {
		RAWGRBL_Main.scaler = 1f;
		RAWGRBL_Main.simulatedCNCX = 1;
		RAWGRBL_Main.simulatedCNCY = 2;
		RAWGRBL_Main.simulatedCNCZ = 3;
	}

	[Fact]
	public void WordsLowercaseAndComments() {
		GCodeLine line = new GCodeLine("g1 x10 f500 s20 (y99)");
		Assert.Equal(("Line", 10f, 2f, 3f, 500f, 20f), (line.type, line.x, line.y, line.z, line.F, line.S));
		Assert.Equal("Ignore", new GCodeLine("(G1 X5)").type);
		Assert.Equal("Ignore", new GCodeLine("G17 G90").type);
		Assert.Equal("Spindle", new GCodeLine("S1000").type);
	}

	[Fact]
	public void JogsAndG91AreRelative() {
		GCodeLine jog = new GCodeLine("$J=G91 X5");
		Assert.Equal(("Jog", "Jog", 5f, 0f, 0f), (jog.style, jog.type, jog.x, jog.y, jog.z));
		// Without G91 a jog is expected as an absolute Line, and the Y it leaves out stays at the
		// 2 set above.
		Assert.Equal(("Line", 2f), (new GCodeLine("$J=X5").type, new GCodeLine("$J=X5").y));
	}

	[Fact]
	public void G20ScalesLaterLinesButNotFeed() {
		new GCodeLine("G20");
		GCodeLine line = new GCodeLine("G1 X1.5 F10");
		// 1.5 inches × 25.4 = 38.1 mm, while the feed F10 is expected unscaled.
		Assert.Equal((38.1f, 10f), (line.x, line.F));
	}

	[Fact]
	public void ArcsKeepDirectionCentreAndRadius() {
		GCodeLine clockwise = new GCodeLine("G2 X1 Y2 I3 J4");
		Assert.Equal(("Arc", -1, 3f, 4f), (clockwise.type, clockwise.direction, clockwise.I, clockwise.J));
		GCodeLine counter = new GCodeLine("G03 X1 R2");
		Assert.Equal((1, 2f), (counter.direction, counter.R));
	}
}

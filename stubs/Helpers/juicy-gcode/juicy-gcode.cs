// Stand-in for the outside program juicy-gcode.exe: juicy-gcode "<in.svg>" -o "<out.nc>" turns the SVG's
// paths into G-code, a subpath a plunge. One SVG unit is one millimetre; Y points up as on the machine.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

static class JuicyGcode {
	static List<string> gcode = new List<string>();
	static float height;

	static void Main(string[] args) {
		XElement svg = XDocument.Load(File.OpenRead(args[0])).Root;
		height = ((string)svg.Attribute("viewBox") ?? "0").Split(' ').Select(Number).Last();
		Walk(svg, new float[] { 1, 1, 0, 0 });
		gcode.Add("G0 Z5");
		File.WriteAllLines(args[2], gcode);
	}

	static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	/// <summary>t is the transform down to e's parent: x * t[0] + t[2], y * t[1] + t[3].</summary>
	static void Walk(XElement e, float[] t) {
		foreach (Match m in Regex.Matches((string)e.Attribute("transform") ?? "", @"(translate|scale)\(([^)]*)\)")) {
			float[] v = m.Groups[2].Value.Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
			float[] op = m.Groups[1].Value == "scale" ? new[] { v[0], v.Length > 1 ? v[1] : v[0], 0, 0 } : new[] { 1, 1, v[0], v.Length > 1 ? v[1] : 0 };
			t = new[] { t[0] * op[0], t[1] * op[1], t[0] * op[2] + t[2], t[1] * op[3] + t[3] };
		}
		if (e.Name.LocalName == "path") Path((string)e.Attribute("d"), t);
		foreach (XElement child in e.Elements()) Walk(child, t);
	}

	static void Path(string d, float[] t) {
		string[] tokens = Regex.Matches(d, @"[A-DF-Za-df-z]|[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Cast<Match>().Select(m => m.Value).ToArray();
		float x = 0, y = 0, startX = 0, startY = 0;
		char command = 'M';
		int i = 0;
		float Next() => Number(tokens[i++]);
		void Move(string code, float toX, float toY) {
			x = toX;
			y = toY;
			gcode.Add(string.Format(CultureInfo.InvariantCulture, "{0} X{1:0.###} Y{2:0.###}", code, x * t[0] + t[2], height - (y * t[1] + t[3])));
		}
		void Curve(float x1, float y1, float x2, float y2, float x3, float y3) {
			float x0 = x, y0 = y;
			// Each curve becomes ten straight G1 moves here, whereas juicy-gcode itself
			// approximates curves with circular arcs (G2/G3).
			for (int piece = 1; piece <= 10; piece++) {
				float s = piece / 10f;
				float a = (1 - s) * (1 - s) * (1 - s), b = 3 * (1 - s) * (1 - s) * s, c = 3 * (1 - s) * s * s, e = s * s * s;
				Move("G1", a * x0 + b * x1 + c * x2 + e * x3, a * y0 + b * y1 + c * y2 + e * y3);
			}
		}
		while (i < tokens.Length) {
			if (char.IsLetter(tokens[i][0])) command = tokens[i++][0];
			float ox = char.IsLower(command) ? x : 0, oy = char.IsLower(command) ? y : 0;
			switch (char.ToUpper(command)) {
				case 'M':
					gcode.Add("G0 Z5");
					Move("G0", ox + Next(), oy + Next());
					gcode.Add("G1 Z-1 F300");
					startX = x;
					startY = y;
					command = char.IsLower(command) ? 'l' : 'L';
					break;
				case 'L': Move("G1", ox + Next(), oy + Next()); break;
				case 'H': Move("G1", ox + Next(), y); break;
				case 'V': Move("G1", x, oy + Next()); break;
				case 'C': Curve(ox + Next(), oy + Next(), ox + Next(), oy + Next(), ox + Next(), oy + Next()); break;
				case 'Q':
					float qx = ox + Next(), qy = oy + Next(), endX = ox + Next(), endY = oy + Next();
					Curve(x + (qx - x) * 2 / 3, y + (qy - y) * 2 / 3, endX + (qx - endX) * 2 / 3, endY + (qy - endY) * 2 / 3, endX, endY);
					break;
				case 'Z': Move("G1", startX, startY); break;
			}
		}
	}
}

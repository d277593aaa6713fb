// Stand-in for the outside program autotrace.exe: autotrace -output-file="<out.svg>" ... "<picture>" traces
// the picture to SVG by handing the work to Debian's potrace; the other options are not used.
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

static class Autotrace {
	static void Main(string[] args) {
		string output = args.First(a => a.StartsWith("-output-file=")).Substring("-output-file=".Length);
		Process potrace = Process.Start(new ProcessStartInfo("potrace", "-s -o - -") {
			UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
		// On white, so that transparent parts of the picture are background.
		using (Bitmap picture = new Bitmap(File.OpenRead(args.Last())))
		using (Bitmap bmp = new Bitmap(picture.Width, picture.Height, PixelFormat.Format24bppRgb))
		using (Graphics graphics = Graphics.FromImage(bmp)) {
			graphics.Clear(Color.White);
			graphics.DrawImage(picture, 0, 0, picture.Width, picture.Height);
			bmp.Save(potrace.StandardInput.BaseStream, ImageFormat.Bmp);
		}
		potrace.StandardInput.Close();
		File.WriteAllText(output, potrace.StandardOutput.ReadToEnd());
	}
}

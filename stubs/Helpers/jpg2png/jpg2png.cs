// Stand-in for the outside program jpg2png.exe: jpg2png "<picture>" "<out.png>" saves a JPG or PNG as PNG.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

static class Jpg2Png {
	static void Main(string[] args) {
		using (Bitmap picture = new Bitmap(File.OpenRead(args[0])))
		using (MemoryStream png = new MemoryStream()) {
			picture.Save(png, ImageFormat.Png);
			File.WriteAllBytes(args[1], png.ToArray());
		}
	}
}

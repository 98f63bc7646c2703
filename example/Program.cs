using System;
using System.Drawing;

namespace Talbenor.Drawing.Example
{
	/// <summary>
	/// Usage: Example PEN BRUSH OUT.png. Prints the pen and the brush in their V6 and JSON forms and
	/// draws a rectangle filled with the brush and outlined with the pen.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("Usage: Example PEN BRUSH OUT.png");
				return 1;
			}
			GeognoSISPen pen = new GeognoSISPen(args[0]);
			GeognoSISBrush brush = new GeognoSISBrush(args[1]);
			Console.WriteLine("Pen V6:     " + pen.GetV6String());
			Console.WriteLine("Pen JSON:   " + pen.GetJSON());
			Console.WriteLine("Brush V6:   " + brush.GetV6String());
			Console.WriteLine("Brush JSON: " + brush.GetJSON());

			using (Bitmap bitmap = new Bitmap(200, 150))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush fill = brush.DrawingBrush)
			using (Pen outline = pen.ScaledDrawingPen(g))
			{
				g.Clear(Color.White);
				g.FillRectangle(fill, 20, 20, 160, 110);
				g.DrawRectangle(outline, 20, 20, 160, 110);
				bitmap.Save(args[2], System.Drawing.Imaging.ImageFormat.Png);
			}
			Console.WriteLine("Wrote " + args[2]);
			return 0;
		}
	}
}

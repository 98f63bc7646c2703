/*
 * Unit tests that pin down how GeognoSISBrush reads brush codes (the V6 underscore form, old names
 * and JSON), writes them back and turns them into System.Drawing brushes. Each test builds brushes
 * from literal codes and checks the parsed properties, the regenerated strings or the pixels
 * drawn. JSON output is fed back into the constructor to show that both forms carry the same
 * brush.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;
using HatchStyleEnum = Talbenor.Drawing.GeognoSISBrush.GeognoSISHatchStyleEnum;

namespace Talbenor.Drawing.Tests
{
	public class BrushTests
	{
		/// <summary>
		/// Field order after the colours is GapX, GapY, Angle, HatchX, HatchY, RotateShape, then
		/// the pen, shape and bitmap names in braces, so 1_0_1 reads as true, false, true.
		/// </summary>
		private const string Extended = "B_+O_0:128:0_255:255:255_10_20_45_1_0_1_{pn,sh,bm}";

		[Fact]
		public void ReadsV6Brush()
		{
			GeognoSISBrush brush = new GeognoSISBrush("B_+T_0:128:0_255:255:0");
			Assert.Equal(HatchStyleEnum.Cross, brush.BrushHatchStyle);
			Assert.True(brush.Transparent);
			Assert.Equal(Color.FromArgb(0, 128, 0), brush.Colour);
			Assert.Equal(Color.FromArgb(255, 255, 0), brush.BackColour);
			Assert.False(brush.HasExtendedProperties);

			brush = new GeognoSISBrush(Extended);
			Assert.Equal(new object[] { 10, 20, 45, true, false, true, "pn", "sh", "bm" },
				new object[] { brush.GapX, brush.GapY, brush.Angle, brush.HatchX, brush.HatchY, brush.RotateShape, brush.Pen, brush.Shape, brush.BitMap });
			// An extended brush must write back to exactly the text it was read from.
			Assert.Equal(Extended, brush.GetV6String());

			// '-' and '=' both read as Horizontal; a missing back colour is white.
			Assert.Equal(HatchStyleEnum.Horizontal, new GeognoSISBrush("B_-O_0:0:0").BrushHatchStyle);
			Assert.Equal(HatchStyleEnum.Horizontal, new GeognoSISBrush("B_=O_0:0:0").BrushHatchStyle);
			Assert.Equal(Color.White, new GeognoSISBrush("B_-O_0:0:0").BackColour);
		}

		[Fact]
		public void ReadsOldNamesAndRejectsBadCodes()
		{
			// Each legacy name becomes a transparent solid brush with white for both colours.
			foreach (string name in new[] { "Blank", "Hollow", "Invisible" })
				Assert.Equal("B_ST_255:255:255_255:255:255", new GeognoSISBrush(name).GetV6String());

			// These are too short, have a two-part colour, or have a trailing field that is not a
			// full extended set; each must throw a plain Exception whose message quotes the input.
			foreach (string bad in new[] { "B_", "B_SO_1:2", "B_SO_1:2:3_4:5:6_7" })
			{
				Exception ex = Assert.Throws<Exception>(() => new GeognoSISBrush(bad));
				Assert.Equal("Brush " + bad + " not recognised.", ex.Message);
			}
		}

		[Fact]
		public void ReadsJsonBrush()
		{
			// The fourth RGBA entry reads as transparency, so alpha becomes 255 minus it: 55 gives
			// 200 and 0 gives 255. A null HatchY reads as false.
			GeognoSISBrush brush = new GeognoSISBrush("{\"Brush\":{\"Style\":\"Hatched\",\"Pattern\":\"|\",\"Colour\":{\"RGBA\":[1,2,3,55]},"
				+ "\"BackgroundColour\":{\"RGBA\":[4,5,6,0]},\"GapX\":7,\"GapY\":8,\"HatchX\":true,\"HatchY\":null}}");
			Assert.Equal(HatchStyleEnum.Vertical, brush.BrushHatchStyle);
			Assert.Equal(Color.FromArgb(200, 1, 2, 3), brush.Colour);
			Assert.Equal(Color.FromArgb(255, 4, 5, 6), brush.BackColour);
			Assert.Equal(7, brush.GapX);
			Assert.Equal(8, brush.GapY);
			Assert.True(brush.HatchX);
			Assert.False(brush.HatchY);

			Assert.Equal(HatchStyleEnum.Hollow, new GeognoSISBrush("{\"Brush\":{\"Style\":\"Hollow\",\"Colour\":{\"RGBA\":[0,0,0,0]}}}").BrushHatchStyle);
			// A Solid style with no Colour must fail.
			Assert.ThrowsAny<Exception>(() => new GeognoSISBrush("{\"Brush\":{\"Style\":\"Solid\"}}"));
		}

		[Fact]
		public void MakesBrushFromColourOrDefault()
		{
			// The alpha of 100 is dropped: V6 codes carry only RGB, the colour comes back opaque,
			// and the back colour defaults to white.
			GeognoSISBrush brush = new GeognoSISBrush(Color.FromArgb(100, 10, 20, 30));
			Assert.Equal("B_SO_10:20:30_255:255:255", brush.GetV6String());
			Assert.Equal(255, brush.Colour.A);

			// A null or blank code yields an empty brush whose V6 and ToString forms are both
			// empty.
			Assert.Equal("", new GeognoSISBrush((string)null).GetV6String());
			Assert.Equal("", new GeognoSISBrush(" ").ToString());
			brush.SetDefaultBrush();
			Assert.Equal("", brush.GetV6String());
			Assert.Equal(Color.Empty, brush.Colour);
			// After SetDefaultBrush, StandardBrush still writes black on black, even though the V6
			// form is empty.
			Assert.Equal("B_SO_0:0:0_0:0:0", brush.StandardBrush);
		}

		[Fact]
		public void WritesBrush()
		{
			GeognoSISBrush brush = new GeognoSISBrush(Extended);
			// StandardBrush keeps only the style and the two colours, and it follows later changes
			// to the hatch style.
			Assert.Equal("B_+O_0:128:0_255:255:255", brush.StandardBrush);
			brush.BrushHatchStyle = HatchStyleEnum.Horizontal;
			Assert.Equal("B_-O_0:128:0_255:255:255", brush.StandardBrush);
		}

		[Fact]
		public void JsonReadsBackToSameBrush()
		{
			// Round-trips every hatch style through JSON, so adding an enum member without a JSON
			// pattern fails here.
			foreach (HatchStyleEnum hatch in Enum.GetValues(typeof(HatchStyleEnum)))
			{
				GeognoSISBrush brush = new GeognoSISBrush(Extended);
				brush.BrushHatchStyle = hatch;
				GeognoSISBrush copy = new GeognoSISBrush(brush.GetJSON());
				Assert.Equal(hatch, copy.BrushHatchStyle);
				Assert.Equal(brush.Colour, copy.Colour);
				Assert.Equal(brush.BackColour, copy.BackColour);
				Assert.Equal(brush.GapX, copy.GapX);
				Assert.Equal(brush.GapY, copy.GapY);
				Assert.Equal(brush.HatchX, copy.HatchX);
				Assert.Equal(brush.GetV6String(), copy.GetV6String());
			}
			Assert.EndsWith("\"Pen\":\"pn\",\"Symbol\":\"sh\",\"Bitmap\":\"bm\"}}", new GeognoSISBrush(Extended).GetJSON());
			// Empty names in the braces must survive the round trip.
			GeognoSISBrush empty = new GeognoSISBrush("B_XO_1:2:3_4:5:6_1_2_3_0_0_0_{,,}");
			Assert.Equal(HatchStyleEnum.DiagonalCross, new GeognoSISBrush(empty.GetJSON()).BrushHatchStyle);
			// Backslashes and quotes in the bitmap path must be escaped in the JSON and read back
			// unchanged.
			empty.BitMap = "C:\\maps\\\"a\".bmp";
			Assert.Equal(empty.BitMap, new GeognoSISBrush(empty.GetJSON()).BitMap);
		}

		[Fact]
		public void FillsWithBrush()
		{
			using (SolidBrush solid = (SolidBrush)new GeognoSISBrush("B_SO_1:2:3").DrawingBrush)
				Assert.Equal(Color.FromArgb(1, 2, 3), solid.Color);
			// A hollow brush fills with white, not with its own colour.
			using (SolidBrush hollow = (SolidBrush)new GeognoSISBrush("B_HO_1:2:3").DrawingBrush)
				Assert.Equal(Color.White.ToArgb(), hollow.Color.ToArgb());

			HatchStyle[] expected = { HatchStyle.ForwardDiagonal, HatchStyle.BackwardDiagonal, HatchStyle.Vertical,
				HatchStyle.Cross, HatchStyle.Horizontal, HatchStyle.DiagonalCross };
			string[] codes = { "\\", "/", "|", "+", "-", "X" };
			for (int i = 0; i < codes.Length; i++)
			{
				using (HatchBrush hatch = (HatchBrush)new GeognoSISBrush("B_" + codes[i] + "O_1:2:3_4:5:6").DrawingBrush)
				{
					Assert.Equal(expected[i], hatch.HatchStyle);
					Assert.Equal(Color.FromArgb(1, 2, 3), hatch.ForegroundColor);
					Assert.Equal(Color.FromArgb(4, 5, 6), hatch.BackgroundColor);
				}
			}
			// A transparent hatch gets white as its background, replacing the given back colour.
			using (HatchBrush transparent = (HatchBrush)new GeognoSISBrush("B_+T_1:2:3_4:5:6").DrawingBrush)
				Assert.Equal(Color.White.ToArgb(), transparent.BackgroundColor.ToArgb());

			using (Bitmap bitmap = new Bitmap(8, 8))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush fill = new GeognoSISBrush("B_SO_0:128:0").DrawingBrush)
			{
				// Draws with the brush and checks a pixel, so the test covers real rendering as
				// well as the brush's properties.
				g.FillRectangle(fill, 0, 0, 8, 8);
				Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), bitmap.GetPixel(4, 4).ToArgb());
			}
		}

		[Fact]
		public void ClonesBrush()
		{
			GeognoSISBrush brush = new GeognoSISBrush(Extended);
			GeognoSISBrush copy = (GeognoSISBrush)brush.Clone();
			Assert.NotSame(brush, copy);
			Assert.Equal(brush.GetV6String(), copy.GetV6String());
			// Changing the copy must leave the original's GapX at 10.
			copy.GapX = 99;
			Assert.Equal(10, brush.GapX);
			Assert.Equal("", new GeognoSISBrush("").Clone().ToString());
			brush.Colour = Color.FromArgb(100, 1, 2, 3);
			Assert.Equal(brush.Colour, ((GeognoSISBrush)brush.Clone()).Colour);
		}
	}
}

/*
 * Reads a pen description in either of two text forms, an underscore-separated form that starts
 * with "P_" or a JSON object holding a "Pen" member, and turns it into System.Drawing pens and
 * brushes. Both constructors pass text to Hydrate, which picks the parser by prefix; each parser
 * fills the same private fields: colour, dash style and its text, width and offset in hundredths,
 * round caps, and start and end shapes. GetV6String and GetJSON write those fields back out, and
 * the properties read and change them. DrawingPen, DrawingBrush and ScaledDrawingPen build a new
 * drawing object from the fields on each call.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using NetServ.Net.Json;

#endregion

namespace Talbenor.Drawing
{
	/// <summary>
	/// This class deals with pen properties.
	/// </summary>
	public class GeognoSISPen : ICloneable
	{
		/// <summary>
		/// Null or blank text gives an empty colour, solid style, round caps and width 0; any other
		/// text goes to Hydrate, and malformed text can throw from there.
		/// </summary>
		public GeognoSISPen(string thePen)
		{
			if (thePen == null || thePen.Trim() == "")
			{
				m_colour = Color.Empty;
				SetDashStyle("SOLID");
				m_RoundEndCaps = true;
				m_Width = 0;
			}
			else
				Hydrate(thePen);
		}

		/// <summary>
		/// Both shapes must be non-empty, so GetV6String drops a lone start or end shape, while
		/// GetJSON writes either one on its own.
		/// </summary>
		private Boolean HasExtendedProperties()
		{
			return m_StartShape != "" && m_EndShape != "";
		}

        public GeognoSISPen(Color colour)
		{
            // For red this builds "P_SOLID_255:0:0", which has no width part, so HydrateV6 falls
            // back to width 0 and square caps; the alpha of the given colour is not carried over.
            Hydrate("P_SOLID_" + colour.R.ToString() + ":" + colour.G.ToString() + ":" + colour.B);
		}

        private void Hydrate(string pen)
        {
            // Any text without the "P_" prefix is treated as JSON.
            if (pen.StartsWith("P_"))
                HydrateV6(pen);
            else
                HydrateJSON(pen);
        }

        private void HydrateJSON(string jsonPen)
        {
            StringReader sr = new StringReader(jsonPen);
            JsonParser jp = new JsonParser(sr, true);
            JsonObject json = jp.ParseObject();
            // The parsed object must hold a "Pen" object; a member of another JSON type fails the
            // cast.
            JsonObject pen = (JsonObject)json["Pen"];

            HydrateJsonObject(pen);
        }

        private void HydrateJsonObject(JsonObject pen)
        {
            JsonObject cols = (JsonObject)pen["Colour"];
            JsonArray colsArr = (JsonArray)cols["RGBA"];
            // RGBA needs at least four numbers, each truncated to int. Alpha is stored inverted:
            // [10,20,30,0] gives alpha 255, and GetJSON writes 255-A, so alpha survives the round
            // trip; a stored alpha above 255 makes Color.FromArgb throw.
            int r = (int)((JsonNumber)colsArr[0]).Value;
            int g = (int)((JsonNumber)colsArr[1]).Value;
            int b = (int)((JsonNumber)colsArr[2]).Value;
            int a = (int)((JsonNumber)colsArr[3]).Value;

            // stupid alpha channel has to be flipped or the colours get shown as transparent/negative
            m_colour = Color.FromArgb(255-a, r, g, b);

            if (pen.ContainsKey("Style"))
            {
                string style = ((JsonString)pen["Style"]).Value;
                // GetJSON writes enum names such as "DashDot", which SetDashStyle matches once
                // uppercased.
                SetDashStyle(style);
            }
            else
                SetDashStyle("SOLID");

            if (pen.ContainsKey("Width"))
                m_Width = (int)((JsonNumber)pen["Width"]).Value;
            else
                m_Width = 0;

            if (pen.ContainsKey("Offset"))
                m_Offset = (int)((JsonNumber)pen["Offset"]).Value;
            else
                m_Offset = 0;


            if (pen.ContainsKey("RoundCaps"))
                m_RoundEndCaps = ((JsonBoolean)pen["RoundCaps"]).Value;
            else
                m_RoundEndCaps = false;

            // A shape missing here keeps its current value, which is "" on a new pen.
            if (pen.ContainsKey("Symbols"))
            {
                JsonObject symbols = (JsonObject)pen["Symbols"];
                if (symbols.ContainsKey("Start"))
                    m_StartShape = ((JsonString)symbols["Start"]).Value;
                if (symbols.ContainsKey("End"))
                    m_EndShape = ((JsonString)symbols["End"]).Value;
            }
        }

        private void HydrateV6(string v6Pen)
        {
            string[] PenPropArray;
            string[] RGB;
            try
            {
                // The layout is P_STYLE_R:G:B_WIDTH[R]_OFFSET{START,END,0,0}; text with fewer than
                // three parts fails here and is rethrown naming the pen.
                PenPropArray = v6Pen.Split('_');
                RGB = PenPropArray[2].Split(':');
            }
            catch(Exception ex)
            {
                throw new Exception("Pen " + v6Pen + " not recognised.");
            }

            SetDashStyle(PenPropArray[1]);

            int Red;
            int Green;
            int Blue;
            // These parses are not guarded, so a missing or non-numeric colour part throws, and a
            // value above 255 makes FromArgb throw.
            Red = int.Parse(RGB[0]);
            Green = int.Parse(RGB[1]);
            Blue = int.Parse(RGB[2]);

            m_colour = Color.FromArgb(Red, Green, Blue);

            try
            {
                // 3rd refers to pen width, optionally followed by R for round caps.
                string round = PenPropArray[3];
                // "50R" gives round caps and width 50, and "50" gives square caps and width 50; a
                // missing, empty or non-numeric part lands in the catch as width 0 with square
                // caps.
                if ('R' == round[round.Length - 1])
                {
                    m_RoundEndCaps = true;
                    m_Width = int.Parse(round.Substring(0, round.Length - 1));
                }
                else
                {
                    m_RoundEndCaps = false;
                    m_Width = int.Parse(round);
                }
            }
            catch (Exception ex)
            {
                m_RoundEndCaps = false;
                m_Width = 0;
            }

            if (PenPropArray.Length > 4)
            {
                // The v6-16 form ends the offset with the symbols, as in "10{ARROW,DOT,0,0}".
                string[] OffsetAndSymbols = PenPropArray[4].Split('{', ',');
                if (OffsetAndSymbols.Length > 2)
                {
                    m_StartShape = OffsetAndSymbols[1];
                    m_EndShape = OffsetAndSymbols[2];
                }
                try
                {
                    m_Offset = int.Parse(OffsetAndSymbols[0]);
                }
                catch (Exception ex)
                {
                    m_Offset = 0;
                }
            }
        }

        /// <summary>
        /// Holds the uppercased style text exactly as given, even an unknown one, and GetV6String
        /// writes it back verbatim.
        /// </summary>
        private string m_StyleString;

		private void SetDashStyle(string PenStyle)
		{
			m_StyleString = PenStyle.ToUpper();

			// An unknown style leaves m_DashStyle unchanged, which is Solid on a new pen, while
			// m_StyleString still keeps the unknown name.
			switch (m_StyleString)
			{
			case "SOLID":
				m_DashStyle = DashStyle.Solid;
				break;
			case "DASH":
				m_DashStyle = DashStyle.Dash;
				break;
			case "DOT":
				m_DashStyle = DashStyle.Dot;
				break;
			case "DASHDOT":
				m_DashStyle = DashStyle.DashDot;
				break;
			case "DASHDOTDOT":
				m_DashStyle = DashStyle.DashDotDot;
				break;
			default:
				break;
			}
		}

        public override String ToString()
        {
            return GetV6String();
        }

        public String GetV6String()
        {
            // this one is the v6-16 format
            String sPen = String.Format("{0}:{1}:{2}", m_colour.R.ToString(), m_colour.G.ToString(), m_colour.B.ToString());
            // A red pen of width 50 with round caps, offset 10 and shapes ARROW and DOT gives
            // "P_SOLID_255:0:0_50R_10{ARROW,DOT,0,0}"; alpha is not written.
            String sPenStyle = String.Format("P_{0}_{1}_{2}", m_StyleString, sPen, m_Width);
            if (m_RoundEndCaps)
                sPenStyle += "R";

            sPenStyle += "_" + m_Offset;

            if (HasExtendedProperties())
                sPenStyle += "{" + m_StartShape + "," + m_EndShape + ",0,0" + "}";

            return sPenStyle;
        }

        /// <summary>
        /// encode as a JSON (RFC4627) pen value
        /// </summary>
        /// <returns></returns>
        public string GetJSON()
        {
            StringBuilder sb = new StringBuilder("{\"Pen\":{");
            // This writes the enum name, so an unrecognised style string is replaced by the name
            // of the dash style in use.
            sb.AppendFormat("\"Style\":\"{0}\",", Enum.GetName(m_DashStyle.GetType(), m_DashStyle));

            // colours have to be stored with inverted alpha or they go ckunky everywhere
            sb.AppendFormat("\"Colour\":{{\"RGBA\":[{0},{1},{2},{3}] }},", m_colour.R, m_colour.G, m_colour.B, 255-m_colour.A);

            sb.AppendFormat("\"Width\":{0},", m_Width);
            sb.AppendFormat("\"Offset\":{0},", m_Offset);
            // A missing RoundCaps is read back as false, so writing it only when true keeps the
            // value through a round trip.
            if (m_RoundEndCaps)
                sb.Append("\"RoundCaps\":true,");

            // The Symbols object is written when either shape is set, and the inner trailing comma
            // is removed when only Start is present.
            if (!(String.IsNullOrEmpty(m_StartShape) && String.IsNullOrEmpty(m_EndShape)))
            {
                sb.Append("\"Symbols\":{");
                if (!String.IsNullOrEmpty(m_StartShape))
                    sb.AppendFormat("\"Start\":\"{0}\",", m_StartShape);
                if (!String.IsNullOrEmpty(m_EndShape))
                    sb.AppendFormat("\"End\":\"{0}\"", m_EndShape);
                if (sb[sb.Length - 1] == ',')
                    sb.Remove(sb.Length - 1, 1);
                sb.Append("}");
            }

            // remove trailing comma if necessary
            if (sb[sb.Length - 1] == ',')
                sb.Remove(sb.Length - 1, 1);

            sb.Append("}}");
            return sb.ToString();
        }

		// Members.
		private System.Drawing.Drawing2D.DashStyle		m_DashStyle;
		private System.Drawing.Color					m_colour;
		/// <summary>
		/// m_Width and m_Offset hold hundredths of the units used by PenWidth and Offset.
		/// </summary>
		private int										m_Width;
		private Boolean                                 m_RoundEndCaps;
		private int                                     m_Offset = 0;
		private string                                  m_StartShape = "";
		private string                                  m_EndShape = "";

		public String StyleString
		{
			get { return m_StyleString; }
			set { SetDashStyle(value); }
		}

		public Color PenColour
		{
			get { return m_colour; }
			set
			{
				m_colour = value;
			}
		}

        /// <summary>
        /// Pen width in mm
        /// </summary>
		public double PenWidth
		{
			// A stored 50 reads as 0.5, and the setter rounds 0.256 to a stored 26.
			get { return ((double)m_Width) / 100; }
			set
			{
				m_Width = (int)Math.Round(value*100);
			}
		}

        public double Offset
        {
            get { return ((double)m_Offset) / 100; }
            set
            {
                m_Offset = (int)Math.Round(value * 100);
            }
        }

        public Boolean RoundEndCaps
        {
            get { return m_RoundEndCaps; }
            set { m_RoundEndCaps = value; }
        }

		public DashStyle PenDashStyle
		{
			get { return m_DashStyle; }
			// DashDotDot becomes "DASHDOTDOT", which keeps the V6 text consistent; Custom becomes
			// "CUSTOM", which SetDashStyle does not match on a later parse.
			set { m_DashStyle = value; m_StyleString = value.ToString().ToUpper(); }
		}

        public String StartShape
        {
            get { return m_StartShape; }
            set { m_StartShape = value; }
        }

        public String EndShape
        {
            get { return m_EndShape; }
            set { m_EndShape = value; }
        }

		/// <summary>
		/// Generate a pen based on the properties of this.
		/// </summary>
		public System.Drawing.Pen DrawingPen
		{
			get
			{
				// A new Pen is created on each read and the caller owns it; its width is left at
				// the Pen default, and only ScaledDrawingPen sets a width.
				System.Drawing.Pen oThePen = new System.Drawing.Pen(m_colour);

                oThePen.DashStyle = m_DashStyle;

                if (m_RoundEndCaps)
                    oThePen.EndCap = LineCap.Round;
                else
                    oThePen.EndCap = LineCap.Square;

                // The start cap copies the end cap, so both ends of a line match.
                oThePen.StartCap = oThePen.EndCap;

				return oThePen;
			}
		}

		public System.Drawing.Brush DrawingBrush
		{
			get
			{
				// A new SolidBrush is created on each read, using the stored colour with its
				// alpha.
				return new SolidBrush(m_colour);
			}
		}

		/// <summary>
		/// Generate a pen based on the properties of this.
		/// </summary>
		public System.Drawing.Pen ScaledDrawingPen(System.Drawing.Graphics g)
		{
			System.Drawing.Pen oThePen = DrawingPen;

			// If m_Width is 0, then drawn pen is thinner than one pixel irrespective of scale.
			if (this.PenWidth != 0.0)
			{
				// Calculate scaled DPI for this graphics context.
				float fDPI = g.DpiY / 2.54f;
				// Dividing millimetres by 10 gives centimetres, and fDPI is in pixels per
				// centimetre. For example, a width of 0.5 at a DpiY of 96 gives 0.05 × 37.8, which
				// is about 1.89 pixels.
				oThePen.Width = (Math.Abs((float)this.PenWidth) / 10) * fDPI;
			}
			return oThePen;
		}

		///<summary>
		///Copy this GeognoSIS Pen.
		///</summary>
		public object Clone()
		{
			// The copy takes every field, including what the V6 text cannot hold (alpha, a lone
			// shape); the fields are values or strings, so it shares no state with this pen.
			return MemberwiseClone();
		}
	}
}

using System;
using System.Drawing;
using System.Text;
using System.IO;
using NetServ.Net.Json;

namespace Talbenor.Drawing
{
	/// <summary>
	/// Encapsulation for GeognoSIS Brush object.
	/// </summary>
	public class GeognoSISBrush:
	ICloneable
	{
		#region Static structures
		public enum GeognoSISHatchStyleEnum
		{
			Solid			= 'S',
			Hollow			= 'H',
			ForwardDiagonal = '\\',
			BackwardDiagonal= '/',
			Vertical		= '|',
			Cross			= '+',
			Horizontal		= '=',
			DiagonalCross	= 'X'
		}
		#endregion

		#region Member variables
		private Color	m_BackColour;
		private Color	m_ForeColour;
		private Boolean m_Transparent;
		private GeognoSISHatchStyleEnum	m_Hatch;
		private Boolean	m_DefaultBrush;

		/// <summary>
		/// The range is not enforced by the setter or by the parser.
		/// </summary>
		private int			m_GapX;			// 0 - 9999
		private int			m_GapY;			// 0 - 9999
		private int			m_Angle;		// 0-360
		private Boolean		m_HatchX;
		private Boolean		m_HatchY;
		private Boolean		m_RotateShape;
		private string		m_Pen;
		private string		m_Shape;
		private string		m_Bitmap;
		private Boolean		m_HasExtendedProperties;
		#endregion

		#region Properties
		public int GapX
		{
			get { return m_GapX; }
			set { m_GapX = value; }
		}
		public int GapY
		{
			get { return m_GapY; }
			set { m_GapY = value; }
		}
		public int Angle
		{
			get { return m_Angle; }
			set { m_Angle = value; }
		}
		public Boolean HatchX
		{
			get { return m_HatchX; }
			set { m_HatchX = value; }
		}
		public Boolean HatchY
		{
			get { return m_HatchY; }
			set { m_HatchY = value; }
		}
		public Boolean RotateShape
		{
			get { return m_RotateShape; }
			set { m_RotateShape = value; }
		}
		public string Pen
		{
			get { return m_Pen; }
			set { m_Pen = value; }
		}
		public string Shape
		{
			get { return m_Shape; }
			set { m_Shape = value; }
		}
		public string BitMap 
		{
			get { return m_Bitmap; }
			set { m_Bitmap = value; }
		}
		public Boolean HasExtendedProperties
		{
			get { return m_HasExtendedProperties; }
			set { m_HasExtendedProperties = value; }
		}

		/// <summary>
		/// The Colour value for this brush.
		/// </summary>
		public Color Colour		
		{
			get {return m_ForeColour;}
			// Setting any colour, transparency or hatch clears the default flag, so GetV6String
			// writes the full code from then on.
			set {m_ForeColour=value;m_DefaultBrush=false;}
		}
		/// <summary>
		/// The Background Colour value for this brush.
		/// </summary>
		public Color BackColour
		{
			get {return m_BackColour;}
			set {m_DefaultBrush=false;m_BackColour=value;}
		}
		/// <summary>
		/// Transparent flag for this brush.
		/// </summary>
		public Boolean Transparent	
		{
			get {return m_Transparent;}
			set {m_DefaultBrush=false;m_Transparent=value;}
		}
		public GeognoSISHatchStyleEnum BrushHatchStyle
		{
			get {return m_Hatch;}
			set {m_DefaultBrush=false;m_Hatch=value;}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor that hydrates the brush from a string.
		/// </summary>
		/// <param name="Brush">GeognoSIS style brush string B_*</param>
		public GeognoSISBrush(String Brush)
		{
			// Initialise member variables
			if (Brush == null || Brush.Trim().Length == 0)
			{
				// Store the default brush as empty colours
				this.m_ForeColour = Color.Empty;
				this.m_BackColour = Color.Empty;
				this.m_Transparent = false;
				this.m_Hatch = GeognoSISHatchStyleEnum.Solid;
				this.m_DefaultBrush = true;
			}
			else
				// Parse string
				Hydrate(Brush);
		}

		/// <summary>
		/// "Covenience" constructor from Colour.  Will force a solid GeognoSIS brushstring.
		/// </summary>
		public GeognoSISBrush(Color colour)
		{
			// The colour's alpha is dropped, because the text code holds only R:G:B, and the brush
			// is always solid and opaque.
			this.Hydrate("B_SO_" + colour.R.ToString() + ":" + colour.G.ToString() + ":" + colour.B);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Sets the default brush
		/// </summary>
		public void SetDefaultBrush()
		{
			// Initialise member variables
			this.m_ForeColour = Color.Empty;
			this.m_BackColour = Color.Empty;
			this.m_Transparent = false;
			this.m_Hatch = GeognoSISHatchStyleEnum.Solid;
			this.m_DefaultBrush = true;
		}

		/// <summary>
		/// Overridden ToString method.  Dumps the object GeognoSISBrush in the original V6
		/// GeognoSIS encoded GeognoSIS format.  Recommend using the getV6String method instead
		/// of this method. Calls GetV6String.
		/// </summary>
		public override string ToString()
		{
			return this.GetV6String();
		}

		public string GetV6String()
		{
			StringBuilder builder = new StringBuilder();

			if (m_DefaultBrush == false)
			{
				String colour;
				String backcolour;

				// Set up colours (in GeognoSIS form)
				colour = String.Format("{0}:{1}:{2}",m_ForeColour.R.ToString(),m_ForeColour.G.ToString(),m_ForeColour.B.ToString());
				backcolour = String.Format("{0}:{1}:{2}",m_BackColour.R.ToString(),m_BackColour.G.ToString(),m_BackColour.B.ToString());

				if (m_HasExtendedProperties == false)
				{
					// The short form carries only the hatch, the opacity and the two colours, so
					// the extended fields are not written unless HasExtendedProperties is set.
					builder.AppendFormat("B_{0}{1}_{2}_{3}", GetHatchStyleString(), (m_Transparent ? "T" : "O"), colour, backcolour);
				}
				else
				{
					// In string.Format, "{{" and "}}" stand for literal braces, so the last field
					// comes out as {pen,shape,bitmap}. ParseExtendedProperties strips those braces
					// and splits on commas, so pen, shape and bitmap must never contain ',' or
					// '_'.
					builder.AppendFormat("B_{0}{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}_{9}_{{{10},{11},{12}}}",
						GetHatchStyleString(), (m_Transparent ? "T" : "O"), colour, backcolour, m_GapX, m_GapY, m_Angle,
						(m_HatchX ? 1 : 0), (m_HatchY ? 1 : 0), (m_RotateShape ? 1 : 0), m_Pen, m_Shape, m_Bitmap);
				}
			}
			return builder.ToString();
		}
		#endregion

		/// <summary>
		/// Get the JSON encoded string for this brush.
		/// </summary>
		public string GetJSON()
		{
			// Setup the json string
			StringBuilder builder = new StringBuilder("{\"Brush\":{");
			
			// JSON Style entry
			switch (m_Hatch)
			{
				case GeognoSISBrush.GeognoSISHatchStyleEnum.Solid:
					builder.Append("\"Style\":\"Solid\",");
					break;
				case GeognoSISBrush.GeognoSISHatchStyleEnum.Hollow:
					builder.Append("\"Style\":\"Hollow\",");
					break;
				case GeognoSISBrush.GeognoSISHatchStyleEnum.BackwardDiagonal:
				case GeognoSISBrush.GeognoSISHatchStyleEnum.Horizontal:
				case GeognoSISBrush.GeognoSISHatchStyleEnum.ForwardDiagonal:
				case GeognoSISBrush.GeognoSISHatchStyleEnum.Vertical:
				case GeognoSISBrush.GeognoSISHatchStyleEnum.Cross:
				case GeognoSISBrush.GeognoSISHatchStyleEnum.DiagonalCross:
					// The pattern is written as the enum name, for example "Cross".
					builder.AppendFormat("\"Style\":\"Hatched\",\"Pattern\":\"{0}\",",Enum.GetName(m_Hatch.GetType(),m_Hatch));
					break;
			}
			
			// Colour
			builder.AppendFormat("\"Colour\":{{\"RGBA\":[{0},{1},{2},{3}] }},", m_ForeColour.R, m_ForeColour.G, m_ForeColour.B, // We need to invert the alpha from BRILATIA to JSON
				255-m_ForeColour.A);
			
			// Background colour
			builder.AppendFormat("\"BackgroundColour\":{{\"RGBA\":[{0},{1},{2},{3}] }}", m_BackColour.R, m_BackColour.G, m_BackColour.B,
				255 - m_BackColour.A);

			// Add extended properties
			if (HasExtendedProperties)
			{
				builder.AppendFormat(",\"GapX\":{0},\"GapY\":{1},\"Angle\":{2},\"HatchX\":{3},\"HatchY\":{4},\"RotateSymbol\":{5},\"Pen\":\"{6}\",\"Symbol\":\"{7}\",\"Bitmap\":\"{8}\"",
					m_GapX,m_GapY,m_Angle,m_HatchX.ToString().ToLower(),m_HatchY.ToString().ToLower(),m_RotateShape.ToString().ToLower(),JsonEscape(m_Pen),JsonEscape(m_Shape),JsonEscape(m_Bitmap));
			}

			// JSON termination
			builder.Append("}}");
			return builder.ToString();
		}

        /// <summary>
        /// Return the approximated brush
        /// </summary>
        public string StandardBrush
        {
            get
            {
                // Set up colours (in GeognoSIS form)
                String colour = string.Format("{0}:{1}:{2}", m_ForeColour.R.ToString(), m_ForeColour.G.ToString(), m_ForeColour.B.ToString());
                String backcolour = string.Format("{0}:{1}:{2}", m_BackColour.R.ToString(), m_BackColour.G.ToString(), m_BackColour.B.ToString());

                // Unlike GetV6String, this always writes the short form, even for a default brush.
                // In that case the empty colours come out as 0:0:0.
                return string.Format("B_{0}{1}_{2}_{3}", GetHatchStyleString(), (m_Transparent ? "T" : "O"), colour, backcolour);
            }
        }

		#region Private methods
		#region Hydration
        private void Hydrate(string brush)
        {
            // Adjust if we have an older "void" brush
            if (brush == "Blank" || brush == "Hollow" || brush == "Invisible")
                brush = "B_ST_255:255:255";

            // Hydrate from V6 style brush, which begins with B_
            if (brush.StartsWith("B_"))
                HydrateV6(brush);
            else
            {
                // Expect the style to be JSON encoded
                HydrateJSON(brush);
            }
        }

        private void HydrateJSON(string jsonBrush)
        {
            StringReader rdr = new StringReader(jsonBrush);
            JsonParser parser = new JsonParser(rdr, true);
            JsonObject root = parser.ParseObject();

            // The "Brush" object and its "Colour" entry are required, because a missing key or a
            // wrong JSON type fails at the lookup or the cast. All other keys are optional.
            JsonObject brush = (JsonObject)root["Brush"];

            // Brush style; a missing or unknown style, or a hatch without a pattern, is solid.
            m_Hatch = GeognoSISHatchStyleEnum.Solid;
            if (brush.ContainsKey("Style"))
            {
                JsonString style = (JsonString)brush["Style"];
                if (style == "Solid")
                    m_Hatch = GeognoSISHatchStyleEnum.Solid;
                else if (style == "Hollow")
                    m_Hatch = GeognoSISHatchStyleEnum.Hollow;
                else if (style == "Hatched")
                {
                    // Get the pattern 
                    if (brush.ContainsKey("Pattern"))
                    {
                        JsonString pattern = (JsonString)brush["Pattern"];
                        // A one-character pattern is the V6 hatch code; a longer one is the enum
                        // name that GetJSON writes.
                        if (pattern.Value.Length == 1)
                            SetHatchStyle(pattern.Value[0]);
                        else
                            m_Hatch = (GeognoSISHatchStyleEnum)Enum.Parse(typeof(GeognoSISHatchStyleEnum), pattern.Value);
                    }
                }
            }

            if (brush.ContainsKey("Pattern"))
            {
                JsonString pattern = (JsonString)brush["Pattern"];
            }

            // Colour
            JsonObject colOb = (JsonObject)brush["Colour"];
            JsonArray colArray = (JsonArray)colOb["RGBA"];
           
            int r=(int)((JsonNumber)colArray[0]).Value;
            int g=(int)((JsonNumber)colArray[1]).Value;
            int b=(int)((JsonNumber)colArray[2]).Value;
            // The JSON alpha is inverted when read. A value of 0 becomes alpha 255, and a value
            // above 255 or below 0 makes Color.FromArgb throw.
            int a=(int)((JsonNumber)colArray[3]).Value;

            // We need to reverse the alpha for BRILATIA
            m_ForeColour = Color.FromArgb(255-a,r,g,b);

            // Background colour
            if (brush.ContainsKey("BackgroundColour"))
            {
                JsonObject bgOb = (JsonObject)brush["BackgroundColour"];
                JsonArray bgArray = (JsonArray)bgOb["RGBA"];
                r = (int)((JsonNumber)bgArray[0]).Value;
                g = (int)((JsonNumber)bgArray[1]).Value;
                b = (int)((JsonNumber)bgArray[2]).Value;
                a = (int)((JsonNumber)bgArray[3]).Value;

                m_BackColour = Color.FromArgb(255-a,r,g,b);
            }

            // GetJSON writes the extended properties together, starting with GapX.
            m_HasExtendedProperties = brush.ContainsKey("GapX");

            // Gap
            if (brush.ContainsKey("GapX"))
            {
                JsonNumber gap = (JsonNumber)brush["GapX"];
                if (gap != null)
                    m_GapX = (int)gap.Value;
            }

            // Gap
            if (brush.ContainsKey("GapY"))
            {
                JsonNumber gap = (JsonNumber)brush["GapY"];
                if (gap != null)
                    m_GapY = (int)gap.Value;
            }

            // HatchX
            if (brush.ContainsKey("HatchX"))
            {
                JsonBoolean hatch = (JsonBoolean)brush["HatchX"];
                if (hatch != null)
                    m_HatchX = hatch.Value;
            }

            // HatchY
            if (brush.ContainsKey("HatchY"))
            {
                JsonBoolean hatch = (JsonBoolean)brush["HatchY"];
                if (hatch != null)
                    m_HatchY = hatch.Value;
            }

            // Angle
            if (brush.ContainsKey("Angle"))
            {
                JsonNumber angle = (JsonNumber)brush["Angle"];
                if (angle != null)
                    m_Angle = (int)angle.Value;
            }

            // RotateSymbol
            if (brush.ContainsKey("RotateSymbol"))
            {
                JsonBoolean rotate = (JsonBoolean)brush["RotateSymbol"];
                if (rotate != null)
                    m_RotateShape = rotate.Value;
            }

            // Pen, symbol and bitmap names
            if (brush.ContainsKey("Pen") && brush["Pen"] != null)
                m_Pen = ((JsonString)brush["Pen"]).Value;
            if (brush.ContainsKey("Symbol") && brush["Symbol"] != null)
                m_Shape = ((JsonString)brush["Symbol"]).Value;
            if (brush.ContainsKey("Bitmap") && brush["Bitmap"] != null)
                m_Bitmap = ((JsonString)brush["Bitmap"]).Value;
        }
        
		private void HydrateV6(string brush)
		{
			try
			{
				string[] parsedBrush;
				
				// Fields are split on '_', so the layout is B, hatch plus opacity letter, fore
				// colour, back colour, and then the extended fields. For example
				// "B_ST_255:255:255" gives ["B","ST","255:255:255"], which is a solid transparent
				// white brush with the back colour set to white.
				parsedBrush = brush.Split('_');
				SetHatchStyle(parsedBrush[1][0]);
				m_Transparent = (parsedBrush[1][1]=='T');
				// Colour
				m_ForeColour = ParseColour(parsedBrush[2]);

				// Colour
				if (parsedBrush.Length > 3)
					m_BackColour = ParseColour(parsedBrush[3]);
				else
					m_BackColour = Color.White;

				// Check for extended properties
				if (parsedBrush.Length > 4)
					ParseExtendedProperties(parsedBrush);
				else
					m_HasExtendedProperties = false;
			}
			catch (Exception)
			{
				throw new Exception("Brush " + brush + " not recognised.");
			}
			
        }

        private Color ParseColour(string Colour)
		{
			string[] parsedCol;
			int red,green,blue;

			parsedCol = Colour.Split(':');
			red = Int32.Parse(parsedCol[0]);
			green = Int32.Parse(parsedCol[1]);
			blue = Int32.Parse(parsedCol[2]);
			// Colours from the text code are always fully opaque. Values outside 0 to 255 make
			// Color.FromArgb throw.
			return Color.FromArgb(red,green,blue);
		}

        private void ParseExtendedProperties(string[] Brush)
		{
			m_HasExtendedProperties = true;
			m_GapX = Int32.Parse(Brush[4]);
			m_GapY = Int32.Parse(Brush[5]);
			m_Angle = Int32.Parse(Brush[6]);
			m_HatchX = (Brush[7]=="1");
			m_HatchY = (Brush[8]=="1");
			m_RotateShape = (Brush[9]=="1");
			// This removes the first and last characters, which are the enclosing braces, and then
			// expects exactly three comma-separated names.
			string listPropString = Brush[10].Substring(1,Brush[10].Length-2);
			string[] symbols = listPropString.Split(',');
			m_Pen = symbols[0];
			m_Shape = symbols[1];
			m_Bitmap = symbols[2];
		}

        private void SetHatchStyle(char HatchStyle)
		{
			if (HatchStyle == '-' )
				m_Hatch = GeognoSISHatchStyleEnum.Horizontal;
			else
				m_Hatch = (GeognoSISHatchStyleEnum)HatchStyle;				
		}

		/// <summary>
		/// Escapes a name for a JSON string; a null name is written empty.
		/// </summary>
		private static string JsonEscape(string name)
		{
			return name == null ? "" : name.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		private char GetHatchStyleString()
		{
			// Horizontal is stored as '=' in the enum but written as '-' in the text code.
			// SetHatchStyle maps '-' back to Horizontal and also accepts '=' by direct cast, so
			// both forms can be read.
			if (m_Hatch == GeognoSISHatchStyleEnum.Horizontal)
				return '-';
			
			return (char)m_Hatch;
		}
		#endregion

		#region Drawing
		/// <summary>
		/// Maps this brush's hatch style to the System.Drawing hatch style.
		/// </summary>
		private System.Drawing.Drawing2D.HatchStyle GetSystemHatchStyle()
		{
			// Solid and Hollow have no cases here and fall back to ForwardDiagonal, but
			// DrawingBrush handles them before this is called.
			System.Drawing.Drawing2D.HatchStyle ret=System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal;
			switch ( this.m_Hatch )
			{
				case GeognoSISHatchStyleEnum.ForwardDiagonal:
					ret = System.Drawing.Drawing2D.HatchStyle.ForwardDiagonal;
					break;
				case GeognoSISHatchStyleEnum.BackwardDiagonal:
					ret = System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal;
					break;
				case GeognoSISHatchStyleEnum.Vertical:
					ret = System.Drawing.Drawing2D.HatchStyle.Vertical;
					break;
				case GeognoSISHatchStyleEnum.Cross:
					ret = System.Drawing.Drawing2D.HatchStyle.Cross;
					break;
				case GeognoSISHatchStyleEnum.Horizontal:
					ret = System.Drawing.Drawing2D.HatchStyle.Horizontal;
					break;
				case GeognoSISHatchStyleEnum.DiagonalCross:
					ret = System.Drawing.Drawing2D.HatchStyle.DiagonalCross;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Returns a native system.drawing brush from this brush.
		/// </summary>
		public Brush DrawingBrush
		{
			get
			{
				Brush ret = null;
				switch ( this.m_Hatch )
				{
					case GeognoSISHatchStyleEnum.Solid:
						ret = new SolidBrush( this.m_ForeColour );
						break;
					case GeognoSISHatchStyleEnum.Hollow:
						// A hollow brush is drawn as solid white rather than left unfilled.
						ret = new SolidBrush( Color.White );
						break;
					default :
						// For transparent hatches the background is drawn white instead of using
						// BackColour.
						if (m_Transparent == true)
							ret = new System.Drawing.Drawing2D.HatchBrush( GetSystemHatchStyle(), m_ForeColour, Color.White );
						else
						{
							ret = new System.Drawing.Drawing2D.HatchBrush(GetSystemHatchStyle(), m_ForeColour, m_BackColour);
						}
						break;
				}
				return ret;
			}
		}
		#endregion
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// The copy takes every field, including the alpha that the text code cannot hold; the
			// fields are values or strings, so it shares no state with this brush.
			return this.MemberwiseClone();
		}

		#endregion
	}
}

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PocketEarth
{
	/// <summary>
	/// The map on the form: a window of width x height pixels centred on one point of the tile
	/// pyramid (spherical Mercator, 256-pixel tiles, 2^zoom tiles a side, y growing south), and
	/// the route and pins drawn over it. The centre is kept as latitude and longitude; X and Y are
	/// the same point in world pixels at the current zoom level.
	/// </summary>
	public class Map
	{
		private const double MaximumLatitude = 85.05112878;

		private int m_width;
		private int m_height;
		private double m_latitude;
		private double m_longitude;
		private int m_zoomLevel;
		private MapStyle m_mapStyle;
		private MapInputMode m_inputMode = MapInputMode.PanMap;
		private FormPocketEarth m_owner;
		private TileManager m_tileManager;
		private Bitmap m_backBuffer;
		private Point m_lastMouse;
		private bool m_closed;

		private NumberedPushPin[] m_pushpins;
		private PushPin m_startingLocation;
		private PushPin m_destination;
		private Directions m_directions;
		// the pins the digit keys choose from: the last list put on the map
		private NumberedPushPin[] m_selectablePins;
		private int m_poppedUp = -1;
		private bool m_poppedUpPushPinHijacksSetAsDestination;

		/// <summary>
		/// Raised, off the UI thread, when a tile has been downloaded.
		/// </summary>
		public event EventHandler NewTileAvailable;

		public Map(int width, int height, double latitude, double longitude, int zoomLevel, MapStyle mapStyle, FormPocketEarth owner)
		{
			m_width = width;
			m_height = height;
			m_latitude = latitude;
			m_longitude = longitude;
			m_zoomLevel = zoomLevel;
			m_mapStyle = mapStyle;
			m_owner = owner;
			m_tileManager = TileManager.Create();
			m_tileManager.NewTileAvailable += new EventHandler(TileManager_NewTileAvailable);
		}

		private void TileManager_NewTileAvailable(object sender, EventArgs e)
		{
			EventHandler handler = NewTileAvailable;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		#region Position
		public double Latitude
		{
			get { return m_latitude; }
			set { m_latitude = value; }
		}

		public double Longitude
		{
			get { return m_longitude; }
			set { m_longitude = value; }
		}

		public int X
		{
			get { return (int)Math.Round(LongitudeToX(m_longitude, m_zoomLevel)); }
			set { m_longitude = XToLongitude(value, m_zoomLevel); }
		}

		public int Y
		{
			get { return (int)Math.Round(LatitudeToY(m_latitude, m_zoomLevel)); }
			set { m_latitude = YToLatitude(value, m_zoomLevel); }
		}

		public int MinimumZoom
		{
			// Zoom 0 would be a single tile with an empty quadkey.
			get { return 1; }
		}

		public int MaximumZoom
		{
			get { return 19; }
		}

		/// <summary>
		/// Kept within MinimumZoom and MaximumZoom; the centre stays where it is.
		/// </summary>
		public int ZoomLevel
		{
			get { return m_zoomLevel; }
			set { m_zoomLevel = Math.Max(MinimumZoom, Math.Min(MaximumZoom, value)); }
		}

		public MapStyle MapStyle
		{
			get { return m_mapStyle; }
			set { m_mapStyle = value; }
		}

		public MapInputMode InputMode
		{
			get { return m_inputMode; }
			set { m_inputMode = value; }
		}

		private static double MapSize(int zoomLevel)
		{
			return (double)TileManager.TileSize * (1 << zoomLevel);
		}

		internal static double LongitudeToX(double longitude, int zoomLevel)
		{
			return (longitude + 180) / 360 * MapSize(zoomLevel);
		}

		internal static double XToLongitude(double x, int zoomLevel)
		{
			return x / MapSize(zoomLevel) * 360 - 180;
		}

		internal static double LatitudeToY(double latitude, int zoomLevel)
		{
			double sinLatitude = Math.Sin(Math.Max(-MaximumLatitude, Math.Min(MaximumLatitude, latitude)) * Math.PI / 180);
			return (0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)) * MapSize(zoomLevel);
		}

		internal static double YToLatitude(double y, int zoomLevel)
		{
			return 90 - 360 * Math.Atan(Math.Exp(-(0.5 - y / MapSize(zoomLevel)) * 2 * Math.PI)) / Math.PI;
		}

		/// <summary>
		/// Where a place is drawn in the window.
		/// </summary>
		private Point ToScreen(double latitude, double longitude)
		{
			return new Point(
				(int)Math.Round(LongitudeToX(longitude, m_zoomLevel)) - X + m_width / 2,
				(int)Math.Round(LatitudeToY(latitude, m_zoomLevel)) - Y + m_height / 2);
		}

		/// <summary>
		/// Centres the box (corners in any order) and takes the closest zoom at which it fits.
		/// </summary>
		public void SetViewport(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
		{
			m_latitude = YToLatitude((LatitudeToY(fromLatitude, 0) + LatitudeToY(toLatitude, 0)) / 2, 0);
			m_longitude = (fromLongitude + toLongitude) / 2;
			int zoomLevel = MaximumZoom;
			while (zoomLevel > MinimumZoom &&
				(Math.Abs(LongitudeToX(toLongitude, zoomLevel) - LongitudeToX(fromLongitude, zoomLevel)) > m_width ||
				Math.Abs(LatitudeToY(toLatitude, zoomLevel) - LatitudeToY(fromLatitude, zoomLevel)) > m_height))
			{
				zoomLevel--;
			}
			m_zoomLevel = zoomLevel;
		}

		/// <summary>
		/// The visible box: from its south-west corner to its north-east corner.
		/// </summary>
		public void GetViewport(out double fromLatitude, out double fromLongitude, out double toLatitude, out double toLongitude)
		{
			fromLatitude = YToLatitude(Y + m_height / 2, m_zoomLevel);
			fromLongitude = XToLongitude(X - m_width / 2, m_zoomLevel);
			toLatitude = YToLatitude(Y - m_height / 2, m_zoomLevel);
			toLongitude = XToLongitude(X + m_width / 2, m_zoomLevel);
		}

		public void Resize(Size size)
		{
			m_width = size.Width;
			m_height = size.Height;
		}

		/// <summary>
		/// Moves the centre to the serial GPS's last fix; false when there is none.
		/// </summary>
		public bool SetMapLocationToGPS()
		{
			double latitude, longitude;
			if (!TryGetGpsFix(out latitude, out longitude))
			{
				return false;
			}
			m_latitude = latitude;
			m_longitude = longitude;
			return true;
		}

		/// <summary>
		/// The serial GPS's last fix, as the owner form's reader keeps it.
		/// </summary>
		internal bool TryGetGpsFix(out double latitude, out double longitude)
		{
			return m_owner.TrySerialGps(out latitude, out longitude);
		}
		#endregion

		#region Mouse
		public void OnMouseDown(MouseEventArgs e)
		{
			m_lastMouse = new Point(e.X, e.Y);
		}

		/// <summary>
		/// Dragging with the stylus down pans the map with it.
		/// </summary>
		public void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			X -= e.X - m_lastMouse.X;
			Y -= e.Y - m_lastMouse.Y;
			m_lastMouse = new Point(e.X, e.Y);
		}
		#endregion

		#region Pins and directions
		public NumberedPushPin[] Pushpins
		{
			get { return m_pushpins; }
			set
			{
				m_pushpins = value;
				SelectPins(value != null ? value : (m_directions != null ? m_directions.PushPins : null));
			}
		}

		public PushPin StartingLocation
		{
			get { return m_startingLocation; }
			set { m_startingLocation = value; }
		}

		public PushPin Destination
		{
			get { return m_destination; }
			set { m_destination = value; }
		}

		/// <summary>
		/// The route drawn on the map, its steps numbered for the digit keys.
		/// </summary>
		public Directions Directions
		{
			get { return m_directions; }
			set
			{
				m_directions = value;
				SelectPins(value != null ? value.PushPins : m_pushpins);
			}
		}

		public bool PoppedUpPushPinHijacksSetAsDestination
		{
			get { return m_poppedUpPushPinHijacksSetAsDestination; }
			set { m_poppedUpPushPinHijacksSetAsDestination = value; }
		}

		private void SelectPins(NumberedPushPin[] pins)
		{
			m_selectablePins = pins;
			m_poppedUp = -1;
		}

		private NumberedPushPin PoppedUpPushPin
		{
			get { return m_poppedUp < 0 ? null : m_selectablePins[m_poppedUp]; }
		}

		/// <summary>
		/// Pops up pin n (1 for the first) of the pins on the map, if there is one.
		/// </summary>
		public void PopupPushPin(int n)
		{
			if (m_selectablePins != null && n >= 1 && n <= m_selectablePins.Length)
			{
				m_poppedUp = n - 1;
			}
		}

		public void NextPushPin()
		{
			if (m_selectablePins != null && m_selectablePins.Length > 0)
			{
				m_poppedUp = (m_poppedUp + 1) % m_selectablePins.Length;
			}
		}

		public void PreviousPushPin()
		{
			if (m_selectablePins != null && m_selectablePins.Length > 0)
			{
				m_poppedUp = (m_poppedUp <= 0 ? m_selectablePins.Length : m_poppedUp) - 1;
			}
		}

		public void SetStartingLocation()
		{
			m_startingLocation = new NumberedPushPin(0, null, Color.Green, m_latitude, m_longitude, false);
			m_startingLocation.IsStartingLocation = true;
		}

		/// <summary>
		/// The map centre becomes the destination; after Map All, the popped-up result does.
		/// </summary>
		public void SetDestination()
		{
			if (m_poppedUpPushPinHijacksSetAsDestination && PoppedUpPushPin != null)
			{
				m_destination = PoppedUpPushPin;
			}
			else
			{
				m_destination = new NumberedPushPin(0, null, Color.Blue, m_latitude, m_longitude, false);
			}
			m_destination.IsDestination = true;
		}
		#endregion

		#region Painting
		/// <summary>
		/// Draws the whole window: tiles, route, pins, then the popped-up pin's text. Tiles not
		/// cached yet are fetched; NewTileAvailable tells when one arrives.
		/// </summary>
		public void Paint(Graphics g)
		{
			if (m_width <= 0 || m_height <= 0)
			{
				return;
			}
			if (m_backBuffer == null || m_backBuffer.Width != m_width || m_backBuffer.Height != m_height)
			{
				if (m_backBuffer != null)
				{
					m_backBuffer.Dispose();
				}
				m_backBuffer = new Bitmap(m_width, m_height);
			}
			using (Graphics buffer = Graphics.FromImage(m_backBuffer))
			{
				buffer.Clear(Color.LightGray);
				int left = X - m_width / 2;
				int top = Y - m_height / 2;
				int size = TileManager.TileSize;
				for (int ty = (int)Math.Floor(top / (double)size); ty * size < top + m_height; ty++)
				{
					for (int tx = (int)Math.Floor(left / (double)size); tx * size < left + m_width; tx++)
					{
						Bitmap tile = m_tileManager.GetTile(tx, ty, m_zoomLevel, m_mapStyle);
						if (tile != null)
						{
							buffer.DrawImage(tile, tx * size - left, ty * size - top);
						}
					}
				}
				m_tileManager.BeginGettingMissingTiles();

				if (m_directions != null)
				{
					DrawRoute(buffer);
					DrawPins(buffer, m_directions.PushPins);
				}
				DrawPins(buffer, m_pushpins);
				DrawPin(buffer, m_startingLocation, "S");
				DrawPin(buffer, m_destination, "D");
				DrawPopup(buffer, PoppedUpPushPin);
			}
			g.DrawImage(m_backBuffer, 0, 0);
		}

		/// <summary>
		/// The generalised line for this zoom level, or every waypoint where there is none.
		/// </summary>
		private void DrawRoute(Graphics g)
		{
			double[] latitudes = m_directions.WaypointLatitudes;
			double[] longitudes = m_directions.WaypointLongitudes;
			Route route = m_directions.RouteForZoomLevel(m_zoomLevel);
			int count = route != null ? route.WaypointIndices.Count : Math.Min(latitudes.Length, longitudes.Length);
			if (count < 2)
			{
				return;
			}
			Point[] points = new Point[count];
			for (int i = 0; i < count; i++)
			{
				int index = route != null ? (int)route.WaypointIndices[i] : i;
				points[i] = ToScreen(latitudes[index], longitudes[index]);
			}
			using (Pen pen = new Pen(Color.Red, DpiHelper.Scale(3)))
			{
				g.DrawLines(pen, points);
			}
		}

		private void DrawPins(Graphics g, NumberedPushPin[] pins)
		{
			if (pins == null)
			{
				return;
			}
			foreach (NumberedPushPin pin in pins)
			{
				DrawPin(g, pin, pin.DrawNumber ? pin.Number.ToString() : null);
			}
		}

		/// <summary>
		/// A round marker in the pin's colour with its label, its point on the place.
		/// </summary>
		private void DrawPin(Graphics g, PushPin pin, string label)
		{
			if (pin == null)
			{
				return;
			}
			Point p = ToScreen(pin.Latitude, pin.Longitude);
			int r = DpiHelper.Scale(7);
			Color color = pin is NumberedPushPin ? ((NumberedPushPin)pin).Color : Color.Orange;
			using (Brush brush = new SolidBrush(color))
			{
				g.FillEllipse(brush, p.X - r, p.Y - 2 * r, 2 * r, 2 * r);
			}
			g.DrawEllipse(Stock.BlackPen, p.X - r, p.Y - 2 * r, 2 * r, 2 * r);
			g.DrawLine(Stock.BlackPen, p.X, p.Y, p.X, p.Y - 1);
			if (label != null)
			{
				using (Font font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold))
				{
					SizeF size = g.MeasureString(label, font);
					g.DrawString(label, font, Stock.WhiteBrush, p.X - size.Width / 2, p.Y - r - size.Height / 2);
				}
			}
		}

		/// <summary>
		/// The pin's text, address and phone in a framed box above it, kept inside the window.
		/// </summary>
		private void DrawPopup(Graphics g, PushPin pin)
		{
			if (pin == null)
			{
				return;
			}
			string text = pin.Text;
			if (pin.Address != null && pin.Address.Length > 0)
			{
				text = text == null ? pin.Address : text + "\n" + pin.Address;
			}
			if (pin.Phone != null && pin.Phone.Length > 0)
			{
				text = text + "\n" + pin.Phone;
			}
			if (text == null)
			{
				text = pin.ToString();
			}
			using (Font font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular))
			{
				SizeF size = g.MeasureString(text, font, m_width - 8);
				Point p = ToScreen(pin.Latitude, pin.Longitude);
				int width = (int)size.Width + 4;
				int height = (int)size.Height + 4;
				int x = Math.Max(0, Math.Min(m_width - width - 1, p.X - width / 2));
				int y = Math.Max(0, p.Y - DpiHelper.Scale(16) - height);
				g.FillRectangle(Stock.WhiteBrush, x, y, width, height);
				g.DrawRectangle(Stock.BlackPen, x, y, width, height);
				g.DrawString(text, font, Stock.BlackBrush, new RectangleF(x + 2, y + 2, width - 2, height - 2));
			}
		}
		#endregion

		public void PurgeBadBitmaps()
		{
			m_tileManager.PurgeBadBitmaps();
		}

		#region Registry
		/// <summary>
		/// The position, zoom and map type saved by Close; each missing value keeps what the
		/// constructor set.
		/// </summary>
		public void LoadFromRegistry()
		{
			IntPtr key = FormPocketEarth.OpenRegistryKey();
			object latitude = Registry.GetValue(key, "Latitude");
			object longitude = Registry.GetValue(key, "Longitude");
			object zoomLevel = Registry.GetValue(key, "ZoomLevel");
			object mapStyle = Registry.GetValue(key, "MapStyle");
			Registry.CloseKey(key);

			if (latitude is string && longitude is string)
			{
				m_latitude = Utility.ParseDouble((string)latitude);
				m_longitude = Utility.ParseDouble((string)longitude);
			}
			if (zoomLevel is int)
			{
				ZoomLevel = (int)zoomLevel;
			}
			if (mapStyle is int)
			{
				m_mapStyle = (MapStyle)(int)mapStyle;
			}
		}

		/// <summary>
		/// Saves the position, zoom and map type, and stops the tile downloads. Only the first
		/// call does anything.
		/// </summary>
		public void Close()
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;

			IntPtr key = FormPocketEarth.OpenRegistryKey();
			if (key != IntPtr.Zero)
			{
				Registry.SetValue(key, "Latitude", m_latitude.ToString("R", CultureInfo.InvariantCulture));
				Registry.SetValue(key, "Longitude", m_longitude.ToString("R", CultureInfo.InvariantCulture));
				Registry.SetValue(key, "ZoomLevel", m_zoomLevel);
				Registry.SetValue(key, "MapStyle", (int)m_mapStyle);
				Registry.CloseKey(key);
			}

			m_tileManager.NewTileAvailable -= new EventHandler(TileManager_NewTileAvailable);
			m_tileManager.Close();
			if (m_backBuffer != null)
			{
				m_backBuffer.Dispose();
				m_backBuffer = null;
			}
		}
		#endregion
	}
}

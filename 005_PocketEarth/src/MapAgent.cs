using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PocketEarth
{
	/// <summary>
	/// Serves the Today-screen plug-in, through its PluginAdapter, a map of the GPS position: a
	/// picture of the size the plug-in asked for, at its zoom level, in "My Documents" as
	/// MapAgent-Location.png. Runs only while the form is in the background; its commands
	/// arrive on the message queue's thread, so it keeps away from the form's controls.
	/// </summary>
	public class MapAgent
	{
		private Map m_map;
		private Size m_canvasSize;
		private int m_mapZoomLevel;
		private double m_latitude;
		private double m_longitude;
		private bool m_waitingForTiles;
		private string m_imagePath;
		private PluginAdapter m_adapter;

		public MapAgent(Map map)
		{
			m_map = map;
			m_mapZoomLevel = map.ZoomLevel;
			m_imagePath = Path.Combine(FormPocketEarth.PersonalFolder, "MapAgent-Location.png");
			m_adapter = new PluginAdapter(this);
			m_adapter.Init();
		}

		public void Pause()
		{
			m_adapter.Paused = true;
		}

		public void Resume()
		{
			m_adapter.Paused = false;
		}

		public void Close()
		{
			lock (this)
			{
				StopWaitingForTiles();
			}
			// Not under the lock: closing waits for the queue's thread, which may be waiting for it.
			m_adapter.Close();
		}

		public void SetCanvasSize(Size size)
		{
			m_canvasSize = size;
		}

		public int MapZoomLevel
		{
			get { return m_mapZoomLevel; }
			set { m_mapZoomLevel = Math.Max(m_map.MinimumZoom, Math.Min(m_map.MaximumZoom, value)); }
		}

		/// <summary>
		/// Draws the map around the GPS fix and tells the plug-in (gps=1); false without a fix.
		/// Tiles that are not cached yet are fetched, and the map is drawn and sent again as
		/// they arrive.
		/// </summary>
		public bool GetGPSMap()
		{
			lock (this)
			{
				if (!m_map.TryGetGpsFix(out m_latitude, out m_longitude))
				{
					return false;
				}
				RenderAndSend();
				return true;
			}
		}

		private void RenderAndSend()
		{
			int size = TileManager.TileSize;
			TileManager tileManager = TileManager.Create();
			int left = (int)Math.Round(Map.LongitudeToX(m_longitude, m_mapZoomLevel)) - m_canvasSize.Width / 2;
			int top = (int)Math.Round(Map.LatitudeToY(m_latitude, m_mapZoomLevel)) - m_canvasSize.Height / 2;
			bool missing = false;
			using (Bitmap canvas = new Bitmap(m_canvasSize.Width, m_canvasSize.Height))
			{
				using (Graphics g = Graphics.FromImage(canvas))
				{
					g.Clear(Color.LightGray);
					for (int ty = (int)Math.Floor(top / (double)size); ty * size < top + m_canvasSize.Height; ty++)
					{
						for (int tx = (int)Math.Floor(left / (double)size); tx * size < left + m_canvasSize.Width; tx++)
						{
							string file = tileManager.GetTileFile(tx, ty, m_mapZoomLevel, m_map.MapStyle);
							if (file == null)
							{
								missing |= tx >= 0 && ty >= 0 && tx < (1 << m_mapZoomLevel) && ty < (1 << m_mapZoomLevel);
								continue;
							}
							try
							{
								using (Bitmap tile = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
								{
									g.DrawImage(tile, tx * size - left, ty * size - top);
								}
							}
							catch (ArgumentException)
							{
								// a tile that does not decode is left out, as on the map
							}
						}
					}
					// the position itself, in the middle
					g.FillEllipse(Brushes.Blue, m_canvasSize.Width / 2 - 4, m_canvasSize.Height / 2 - 4, 8, 8);
					g.DrawEllipse(Stock.WhitePen, m_canvasSize.Width / 2 - 4, m_canvasSize.Height / 2 - 4, 8, 8);
				}
				// Written beside and then moved, so the plug-in never opens half a picture.
				canvas.Save(m_imagePath + ".new", ImageFormat.Png);
			}
			File.Delete(m_imagePath);
			File.Move(m_imagePath + ".new", m_imagePath);
			m_adapter.SendP2PMessage(PluginAdapter.MapAgentMessageType.GpsOK);

			if (missing)
			{
				tileManager.BeginGettingMissingTiles();
				if (!m_waitingForTiles)
				{
					m_waitingForTiles = true;
					m_map.NewTileAvailable += new EventHandler(Map_NewTileAvailable);
				}
			}
			else
			{
				StopWaitingForTiles();
			}
		}

		private void StopWaitingForTiles()
		{
			if (m_waitingForTiles)
			{
				m_waitingForTiles = false;
				m_map.NewTileAvailable -= new EventHandler(Map_NewTileAvailable);
			}
		}

		private void Map_NewTileAvailable(object sender, EventArgs e)
		{
			lock (this)
			{
				if (m_waitingForTiles)
				{
					RenderAndSend();
				}
			}
		}
	}
}

using System;
using System.Drawing;
using System.Web;
using System.IO;
using System.Collections;
using System.Threading;

namespace PocketEarth
{
	public class Tile
	{
		private string url;
		private Bitmap bitmap;
		private TileType type;

		internal TileType Type { get { return type; } }
		public string Url { get { return url; } }
		public Bitmap Bitmap { get { return bitmap; } }

		public Tile(string url, Bitmap bitmap, TileType type)
		{
			this.url = url;
			this.bitmap = bitmap;
			this.type = type;
		}
	}

	/// <summary>
	/// Singleton that looks up cached tiles and fetches missing ones on one background thread.
	/// </summary>
	public class TileManager
	{
		//constants for tile version
		//this is to force a redownload of the tile if there is a version change
		private const int TileVersion = 15;

		public const int TileSize = 256;

		private ArrayList m_missingTiles = new ArrayList();

		private ArrayList m_downloadQueue = new ArrayList();
		private AutoResetEvent m_downloadQueueEvent = new AutoResetEvent(false);
		private Thread m_downloadQueueThread = null;
		private bool m_terminateDownloadThread = false;

		private TileCache m_tileCache = new TileCache();

		private static TileManager s_singleton = null;

		public static TileManager Create()
		{
			if(s_singleton == null)
			{
				// s_singleton must be assigned before the thread starts, because the thread proc
				// calls Create again to reach this same instance.
				s_singleton = new TileManager();
				s_singleton.m_downloadQueueThread = new Thread(new ThreadStart(DownloadQueueThreadProc));
				s_singleton.m_downloadQueueThread.Start();
			}
			return s_singleton;
		}

		private TileManager()
		{
		}

		private delegate void DelegateRedrawMap();

		private static void DownloadQueueThreadProc()
		{
			TileManager tm = TileManager.Create();
			tm.DownloadQueueThread();
		}

		private void DownloadQueueThread()
		{
			DownloadRequest request = null;

			do
			{
				// Sleeps until BeginGettingMissingTiles or Close signals.
				m_downloadQueueEvent.WaitOne();
				
				// Loop while there are tiles in the queue.
				do
				{
					lock(m_downloadQueue)
					{
						//see if there is anything to download
						if(m_downloadQueue.Count > 0)
						{
							// The request stays queued while it downloads, so
							// BeginGettingMissingTiles will not queue it a second time. That
							// method may still abort it and remove it.
							request = (DownloadRequest)m_downloadQueue[0];
						}
						else
						{
							request = null;
						}
					}

					if(request != null)
					{
						//Download the current tile
						request.Download(m_tileCache);
						
						//Terminate if signalled or no reactor
						if( m_terminateDownloadThread	||
							NewTileAvailable == null )
						{
							// Leaves the request queued; it is downloaded again on the next
							// signal.
							break;
						}
						
						//Notify download complete				
						NewTileAvailable(this, EventArgs.Empty);
														
						//Remove the tile from the queue
						lock(m_downloadQueue)
						{
							m_downloadQueue.Remove(request);
						}
					}					
				}while(request != null);
			}while(!m_terminateDownloadThread);
		}

		public void PurgeBadBitmaps()
		{
			m_tileCache.PurgeBadBitmaps();
		}

		public Bitmap GetTile(int tx, int ty, int zoomLevel, MapStyle mapStyle)
		{
			Bitmap retVal = null;
			bool missingTile = false;

			// A zoom level has 2^zoomLevel tiles per side, e.g. 8 at zoom 3, so valid indices run
			// 0 to 7.
			int m_max = 1 << zoomLevel;
			if( tx < 0 ||
				ty < 0 ||
				tx >= m_max ||
				ty >= m_max )
			{
				return null;
			}

			string url = BuildUrl(tx, ty, zoomLevel, mapStyle);
			retVal =  m_tileCache.LookupUrl(url, out missingTile);
			if(missingTile)
			{
				// Only recorded here; nothing is fetched until BeginGettingMissingTiles runs.
				m_missingTiles.Add(url);
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Treats the tiles recorded since the last call as the full set still needed. Queued
		/// requests outside that set are aborted.
		/// </summary>
		public void BeginGettingMissingTiles()
		{
			lock(m_downloadQueue)
			{
				//
				// Go through downloading queue to see if there is already a request
				// for a tile which is no longer a required tile
				//
				ArrayList deletedTiles = new ArrayList();
				foreach(DownloadRequest dr in m_downloadQueue)
				{
					if(!m_missingTiles.Contains(dr.Url))
					{
						//Queue for deletion
						deletedTiles.Add(dr);
					}
				}

				//Remove tiles not missing anymore 
				foreach(DownloadRequest dr in deletedTiles)
				{
					//Remove tile from the download queue
					m_downloadQueue.Remove(dr);
					dr.Abort();
				}
				
				//
				// Loop through the missing tiles and create a download queue element
				// for each tile requested for downloading.
				//
				foreach(string url in m_missingTiles)
				{
					bool found = false;
					for(int i = 0; i < m_downloadQueue.Count; i++)
					{
						if( ((DownloadRequest)m_downloadQueue[i]).Url == url)
						{
							found = true;
							break;
						}
					}
					if(!found)
					{
						m_downloadQueue.Add(new DownloadRequest(url));
					}		
				}

				//Clear missing tiles after processing
				m_missingTiles.Clear();

				//Signal download thread
				m_downloadQueueEvent.Set();
			}
		}

		/// <summary>
		/// Interleaves the bits of tx and ty from the highest bit down, one digit per level. For
		/// tx=3, ty=5, zl=3 the result is "213".
		/// </summary>
		private static string TileToQuadKey(int tx, int ty, int zl)
		{
			string quad = "";
			for(int index = zl; index > 0; index--)
			{
				int mask = 1 << (index - 1);
				int cell = 0;
				if( ( tx & mask ) != 0 )
				{
					cell++;
				}
				if( ( ty & mask ) != 0 )
				{
					cell += 2;
				}
				quad += cell;
			}
			return quad;
		}

		private string BuildUrl(int tx, int ty, int zoomLevel, MapStyle ms)
		{
			string quadKey = TileToQuadKey(tx, ty, zoomLevel);
			// 'h' (hybrid) is the fallback for any style not listed.
			char ch = 'h';
			switch(ms)
			{
				case MapStyle.Traffic: ch = 't'; break;
				case MapStyle.Aerial: ch = 'a'; break;
				case MapStyle.Road: ch = 'r'; break;
			}

			//Serve the protocol and tile coordinates
			if(ms == MapStyle.Traffic)
			{
				// The traffic host is picked by the parity of tx, which spreads requests over two
				// servers.
				return "http://"
					+ ch
					+ (tx & 1)
					+ ".traffic.virtualearth.net/Flow/"
					+ ch + quadKey + ".png";
			}
			else
			{
				// The host digit is the last quadkey digit. TileVersion in the query string makes
				// a new version produce new URLs, so older cached tiles are never matched.
				return "http://"
					+ ch + quadKey[quadKey.Length-1] 
					+ ".ortho.tiles.virtualearth.net/tiles/"
					+ ch + quadKey + (ms == MapStyle.Road ? ".png" : ".jpeg") 
					+ "?g="
					+ TileVersion;
			}
		}

		public void Close()
		{
			m_terminateDownloadThread = true;
			// Wakes the thread from WaitOne so it can see the flag. A download already in progress
			// still finishes first.
			m_downloadQueueEvent.Set();
		}

		public string GetTileFile(int tx, int ty, int zoomLevel, MapStyle mapStyle)
		{
			string retVal = null;
			bool missingTile = false;

			int m_max = 1 << zoomLevel;
			if( tx < 0 ||
				ty < 0 ||
				tx >= m_max ||
				ty >= m_max )
			{
				return null;
			}

			string url = BuildUrl(tx, ty, zoomLevel, mapStyle);
			retVal =  m_tileCache.LookupUrlForFile(url, out missingTile);
			if(missingTile)
			{
				m_missingTiles.Add(url);
			}
			
			return retVal;
		}
		
		public EventHandler NewTileAvailable = null;
	}
}

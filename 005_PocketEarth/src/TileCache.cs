using System;
using System.Collections;
using System.Drawing;
using System.IO;

namespace PocketEarth
{
	/// <summary>
	/// Tiles kept as files, one per URL, in built-in storage or on the storage card
	/// (UseStorageCard), their total size kept near CacheSizeKB by deleting the least recently
	/// used. Used from the UI thread and the download thread, so the index is locked.
	/// </summary>
	public class TileCache
	{
		/// <summary>
		/// How many decoded tiles stay in memory.
		/// </summary>
		private const int MaxBitmaps = 48;

		private string m_folder;
		// file name -> sequence number of its last use; a higher number is a later use
		private Hashtable m_lastUse = new Hashtable();
		private long m_useCount = 0;
		// url -> Bitmap, with the urls in order of last use
		private Hashtable m_bitmaps = new Hashtable();
		private ArrayList m_bitmapOrder = new ArrayList();
		// files that exist but do not decode as pictures
		private ArrayList m_badFiles = new ArrayList();

		public TileCache()
		{
			IntPtr key = FormPocketEarth.OpenRegistryKey();
			object useStorageCard = Registry.GetValue(key, "UseStorageCard");
			Registry.CloseKey(key);

			string folder = FormPocketEarth.PersonalFolder;
			if (useStorageCard != null && (int)useStorageCard == 1)
			{
				// The storage card is mounted beside "My Documents", at the root of the phone.
				folder = Path.Combine(Path.GetDirectoryName(folder), "Storage Card");
			}
			m_folder = Path.Combine(folder, "VirtualEarthMobile");
			Directory.CreateDirectory(m_folder);

			// The files already cached, oldest first, as they were last used.
			FileInfo[] files = new DirectoryInfo(m_folder).GetFiles();
			DateTime[] times = new DateTime[files.Length];
			for (int i = 0; i < files.Length; i++)
			{
				times[i] = files[i].LastWriteTimeUtc;
			}
			Array.Sort(times, files);
			foreach (FileInfo file in files)
			{
				if (file.Name.EndsWith(".incomplete"))
				{
					file.Delete();
				}
				else
				{
					m_lastUse[file.FullName] = ++m_useCount;
				}
			}
		}

		public string UrlToFilename(string url)
		{
			// The last segment of the path and the query name a tile: the host only spreads the
			// load. ".../tiles/r0212.png?g=15" gives "r0212.png_g15".
			Uri uri = new Uri(url);
			string name = uri.Segments[uri.Segments.Length - 1] + uri.Query.Replace('?', '_').Replace("=", "").Replace('&', '_');
			return Path.Combine(m_folder, name);
		}

		/// <summary>
		/// Adds a downloaded file, then deletes the least recently used files, never this one nor
		/// one whose tile is in memory, until the cache fits in CacheSizeKB again.
		/// </summary>
		public void InsertFile(string filename, string url)
		{
			IntPtr key = FormPocketEarth.OpenRegistryKey();
			object cacheSizeKB = Registry.GetValue(key, "CacheSizeKB");
			Registry.CloseKey(key);

			lock (this)
			{
				m_lastUse[filename] = ++m_useCount;
				if (cacheSizeKB == null)
				{
					return;
				}
				long limit = (int)cacheSizeKB * 1024L;
				ArrayList names = new ArrayList(m_lastUse.Keys);
				long[] uses = new long[names.Count];
				long total = 0;
				for (int i = 0; i < names.Count; i++)
				{
					uses[i] = (long)m_lastUse[names[i]];
					total += FileSize((string)names[i]);
				}
				string[] byUse = (string[])names.ToArray(typeof(string));
				Array.Sort(uses, byUse);
				for (int i = 0; i < byUse.Length && total > limit; i++)
				{
					string name = byUse[i];
					if (name == filename || IsInMemory(name))
					{
						continue;
					}
					total -= FileSize(name);
					File.Delete(name);
					m_lastUse.Remove(name);
				}
			}
		}

		/// <summary>
		/// The tile's picture; null with missingTile set when it is not cached, null alone when
		/// its file does not decode (it is then remembered for PurgeBadBitmaps).
		/// </summary>
		public Bitmap LookupUrl(string url, out bool missingTile)
		{
			missingTile = false;
			lock (this)
			{
				string filename = UrlToFilename(url);
				Bitmap bitmap = (Bitmap)m_bitmaps[url];
				if (bitmap != null)
				{
					m_bitmapOrder.Remove(url);
					m_bitmapOrder.Add(url);
					m_lastUse[filename] = ++m_useCount;
					return bitmap;
				}
				if (m_badFiles.Contains(filename))
				{
					return null;
				}
				if (!File.Exists(filename))
				{
					missingTile = true;
					return null;
				}
				try
				{
					// Read through memory so the file stays free to be deleted. A file that is no
					// picture may only fail when the picture is first used.
					bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(filename)));
					if (bitmap.Width <= 0)
					{
						throw new ArgumentException(filename);
					}
				}
				catch (ArgumentException)
				{
					m_badFiles.Add(filename);
					return null;
				}
				m_bitmaps[url] = bitmap;
				m_bitmapOrder.Add(url);
				m_lastUse[filename] = ++m_useCount;
				File.SetLastWriteTimeUtc(filename, DateTime.UtcNow);
				if (m_bitmapOrder.Count > MaxBitmaps)
				{
					string oldest = (string)m_bitmapOrder[0];
					m_bitmapOrder.RemoveAt(0);
					((Bitmap)m_bitmaps[oldest]).Dispose();
					m_bitmaps.Remove(oldest);
				}
				return bitmap;
			}
		}

		/// <summary>
		/// The cached tile's file; null with missingTile set when it is not cached.
		/// </summary>
		public string LookupUrlForFile(string url, out bool missingTile)
		{
			string filename = UrlToFilename(url);
			missingTile = !File.Exists(filename);
			if (missingTile)
			{
				return null;
			}
			lock (this)
			{
				m_lastUse[filename] = ++m_useCount;
			}
			return filename;
		}

		/// <summary>
		/// Deletes the files that did not decode, so they are fetched again.
		/// </summary>
		public void PurgeBadBitmaps()
		{
			lock (this)
			{
				foreach (string filename in m_badFiles)
				{
					File.Delete(filename);
					m_lastUse.Remove(filename);
				}
				m_badFiles.Clear();
			}
		}

		private bool IsInMemory(string filename)
		{
			foreach (string url in m_bitmapOrder)
			{
				if (UrlToFilename(url) == filename)
				{
					return true;
				}
			}
			return false;
		}

		private static long FileSize(string filename)
		{
			FileInfo info = new FileInfo(filename);
			return info.Exists ? info.Length : 0;
		}
	}
}

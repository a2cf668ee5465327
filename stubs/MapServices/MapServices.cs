// Stand-in for the map web services PocketEarth calls: the tile servers (*.ortho.tiles and
// *.traffic.virtualearth.net), local.live.com's search, directions and Wi-Fi locate, and the
// usage web service (www.ellaren.com/VEM). One small HTTP proxy on 127.0.0.1 that the program
// reaches through http_proxy; https (locate) comes as CONNECT and is answered with TLS using the
// certificate given at start. Every answer is computed from the request: tiles are drawn from
// their quadkey and style, places, businesses and access points are looked up in the data files
// beside this program, routes are built between the two points asked for. Each request is
// written to the log file as one line.
//
//   mono MapServices.exe [--stdin] PORTFILE LOGFILE [CERTIFICATE.pfx]
// listens on a free port and writes its number to PORTFILE; with --stdin it ends when its standard
// input ends (when the program that started it does).
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace MapServices
{
	public class Server
	{
		private static string s_logFile;
		private static X509Certificate2 s_certificate;
		private static string s_dataFolder = AppDomain.CurrentDomain.BaseDirectory;

		public static void Main(string[] args)
		{
			if (args[0] == "--stdin")
			{
				Thread watch = new Thread(new ThreadStart(EndWithInput));
				watch.IsBackground = true;
				watch.Start();
				string[] rest = new string[args.Length - 1];
				Array.Copy(args, 1, rest, 0, rest.Length);
				args = rest;
			}
			s_logFile = args[1];
			if (args.Length > 2)
			{
				s_certificate = new X509Certificate2(args[2], "");
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			File.WriteAllText(args[0], ((IPEndPoint)listener.LocalEndpoint).Port + "\n");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(new ParameterizedThreadStart(Serve));
				thread.IsBackground = true;
				thread.Start(client);
			}
		}

		private static void EndWithInput()
		{
			while (Console.In.ReadLine() != null)
			{
			}
			Environment.Exit(0);
		}

		private static void Log(string line)
		{
			lock (typeof(Server))
			{
				File.AppendAllText(s_logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + line + "\n");
			}
		}

		private static void Serve(object state)
		{
			TcpClient client = (TcpClient)state;
			try
			{
				Stream stream = client.GetStream();
				string host = null;
				while (true)
				{
					string[] request = ReadRequest(stream);
					if (request == null)
					{
						break;
					}
					if (request[0] == "CONNECT")
					{
						// https: the tunnel's far end is this server, speaking TLS as the host.
						Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
						host = request[1].Split(':')[0];
						SslStream tls = new SslStream(stream);
						tls.AuthenticateAsServer(s_certificate);
						stream = tls;
						continue;
					}
					string url = request[1].StartsWith("/") ? "https://" + host + request[1] : request[1];
					Log(request[0] + " " + url + (request[2].Length > 0 ? " " + request[2] : ""));
					string contentType;
					byte[] body = Answer(request[0], new Uri(url), request[2], out contentType);
					if (body == null)
					{
						Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
						break;
					}
					Write(stream, "HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length +
						"\r\nConnection: keep-alive\r\n\r\n");
					stream.Write(body, 0, body.Length);
					stream.Flush();
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException))
				{
					Log("error " + e.Message);
				}
			}
			client.Close();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Method, target and body of the next request; null when the connection ends.
		/// </summary>
		private static string[] ReadRequest(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					return null;
				}
				head.Append((char)b);
			}
			string[] lines = head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			int length = 0;
			foreach (string line in lines)
			{
				if (line.ToLower().StartsWith("content-length:"))
				{
					length = int.Parse(line.Substring(15).Trim());
				}
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length; )
			{
				int n = stream.Read(body, read, length - read);
				if (n <= 0)
				{
					return null;
				}
				read += n;
			}
			string[] parts = lines[0].Split(' ');
			return new string[] { parts[0], parts[1], Encoding.UTF8.GetString(body) };
		}

		private static byte[] Answer(string method, Uri url, string body, out string contentType)
		{
			contentType = "text/plain; charset=utf-8";
			string host = url.Host;
			string path = url.AbsolutePath;
			if (host.EndsWith(".ortho.tiles.virtualearth.net") || host.EndsWith(".traffic.virtualearth.net"))
			{
				string name = Path.GetFileNameWithoutExtension(path);
				bool png = path.EndsWith(".png");
				contentType = png ? "image/png" : "image/jpeg";
				return Tiles.Draw(name[0], name.Substring(1), png);
			}
			if (host == "local.live.com" && path == "/search.ashx")
			{
				return Encoding.UTF8.GetBytes(Search.Answer(HttpUtility.ParseQueryString(body), s_dataFolder));
			}
			if (host == "local.live.com" && path == "/directions.ashx")
			{
				return Encoding.UTF8.GetBytes(Directions.Answer(HttpUtility.ParseQueryString(body)));
			}
			if (host == "local.live.com" && path == "/locate.ashx")
			{
				return Encoding.UTF8.GetBytes(Locate.Answer(HttpUtility.ParseQueryString(url.Query), s_dataFolder));
			}
			if (host == "www.ellaren.com" && path == "/VEM/VEM.asmx")
			{
				contentType = "text/xml; charset=utf-8";
				return Encoding.UTF8.GetBytes(Usage.Answer(body));
			}
			return null;
		}

		internal static string Number(double value)
		{
			return value.ToString("0.######", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The lines of a data file beside the program, without its comments, split at tabs.
		/// </summary>
		internal static ArrayList ReadData(string folder, string name)
		{
			ArrayList rows = new ArrayList();
			foreach (string line in File.ReadAllLines(Path.Combine(folder, name)))
			{
				if (line.Length > 0 && !line.StartsWith("#"))
				{
					rows.Add(line.Split('\t'));
				}
			}
			return rows;
		}
	}

	/// <summary>
	/// Tiles drawn from their quadkey: the tile's own box of the world with a grid of roads along
	/// round meridians and parallels, labelled with the quadkey.
	/// </summary>
	internal class Tiles
	{
		public static byte[] Draw(char style, string quadKey, bool png)
		{
			int tx = 0, ty = 0;
			foreach (char digit in quadKey)
			{
				tx = tx * 2 + ((digit - '0') & 1);
				ty = ty * 2 + ((digit - '0') >> 1);
			}
			int zoom = quadKey.Length;
			using (Bitmap tile = new Bitmap(256, 256))
			{
				using (Graphics g = Graphics.FromImage(tile))
				{
					bool aerial = style == 'a' || style == 'h';
					g.Clear(style == 't' ? Color.Transparent : aerial ? Color.FromArgb(70, 90 + (tx * 7 + ty * 3) % 40, 60) : Color.FromArgb(242, 239, 233));
					if (style != 'a')
					{
						Color road = style == 't' ? ((tx + ty) % 2 == 0 ? Color.LimeGreen : Color.Orange) : aerial ? Color.Khaki : Color.White;
						using (Pen pen = new Pen(road, style == 'r' ? 3 : 2))
						{
							DrawRoads(g, pen, tx, ty, zoom);
						}
					}
					if (style != 't')
					{
						g.DrawRectangle(aerial ? Pens.DarkGreen : Pens.Gainsboro, 0, 0, 255, 255);
						g.DrawString(quadKey, SystemFonts.DefaultFont, aerial ? Brushes.White : Brushes.Gray, 4, 4);
					}
				}
				MemoryStream stream = new MemoryStream();
				tile.Save(stream, png ? ImageFormat.Png : ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Roads every "step" degrees, the step chosen so a tile holds a few of them.
		/// </summary>
		private static void DrawRoads(Graphics g, Pen pen, int tx, int ty, int zoom)
		{
			double size = 256.0 * (1 << zoom);
			double west = tx * 256 / size * 360 - 180;
			double east = (tx + 1) * 256 / size * 360 - 180;
			double north = Latitude(ty * 256 / size);
			double south = Latitude((ty + 1) * 256 / size);
			double step = Math.Pow(10, Math.Floor(Math.Log10(east - west)));
			for (double lon = Math.Ceiling(west / step) * step; lon < east; lon += step)
			{
				float x = (float)((lon - west) / (east - west) * 256);
				g.DrawLine(pen, x, 0, x, 256);
			}
			for (double lat = Math.Ceiling(south / step) * step; lat < north; lat += step)
			{
				double y = (0.5 - Math.Log((1 + Math.Sin(lat * Math.PI / 180)) / (1 - Math.Sin(lat * Math.PI / 180))) / (4 * Math.PI)) * size - ty * 256;
				g.DrawLine(pen, 0, (float)y, 256, (float)y);
			}
		}

		private static double Latitude(double y)
		{
			return 90 - 360 * Math.Atan(Math.Exp(-(0.5 - y) * 2 * Math.PI)) / Math.PI;
		}
	}

	/// <summary>
	/// The usage web service: the call is recorded in the log (with its request); LogUsage
	/// answers that it was.
	/// </summary>
	internal class Usage
	{
		public static string Answer(string soap)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
				"<soap:Body><LogUsageResponse xmlns=\"http://tempuri.org/\"><LogUsageResult>" + soap.Contains("<LogUsage ").ToString().ToLower() +
				"</LogUsageResult></LogUsageResponse></soap:Body></soap:Envelope>";
		}
	}
}

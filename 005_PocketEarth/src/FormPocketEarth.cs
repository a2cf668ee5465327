/*
 * A map viewer's main window for Windows Mobile: it owns one Map drawn over the client area and
 * turns menu clicks, hardware keys, stylus input and paint events into calls on that map, each
 * change ending in a RedrawMap that invalidates the form. The constructor builds the menus, gates
 * features by OS version, creates the map, restores it from the registry, lets a geo: argument
 * override the centre, starts the serial GPS cache and finally wraps the map in a MapAgent.
 * Address, business and contact searches go through Search and come back as pushpins, a starting
 * location or a destination, from which GetDirections builds routes. Activation subscribes to tile
 * arrivals and pauses the agent, deactivation reverses both, and Closing shuts down the GPS cache,
 * map, agent and logger.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Microsoft.WindowsMobile.Samples.Location;
using Microsoft.WindowsMobile.Forms;
using Microsoft.WindowsMobile.PocketOutlook;
using DataStore=Microsoft.WindowsMobile.PocketOutlook.MessageInterception.DataStore;


namespace PocketEarth
{
	/// <summary>
	/// Every handler that changes map state ends with RedrawMap, so the change only appears on the
	/// next Paint.
	/// </summary>
	public class FormPocketEarth : System.Windows.Forms.Form
	{
		#region App Name and Version String Constants
		/// <summary>
		///  Name of this application; used for registry and other ids
		/// </summary>
		public const string AppName = "Virtual Earth Mobile";
		/// <summary>
		///  Name of this application. This name includes spaces.
		/// </summary>
		public const string FullAppName = "Virtual Earth Mobile";
		/// <summary>
		///  Version of this application.
		/// </summary>
		public const string AppVersion = "1.71";
		#endregion

		#region Local Variables
		private System.Windows.Forms.MenuItem menuFindAddress;
		private System.Windows.Forms.MenuItem menuMenu;
		private System.Windows.Forms.MenuItem menuLatLong;
		private System.Windows.Forms.MenuItem menuMapType;
		private System.Windows.Forms.MenuItem menuRoad;
		private System.Windows.Forms.MenuItem menuAerial;
		private System.Windows.Forms.MenuItem menuHybrid;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuGps;
		private System.Windows.Forms.MenuItem menuFindContact;
		private System.Windows.Forms.MenuItem menuFindBusiness;		
		private System.Windows.Forms.MenuItem menuMapCache;



		/// <summary>
		/// Created in the constructor and used without null checks by the handlers; only Activate
		/// and Deactivate test it for null.
		/// </summary>
		private Map map;


		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuDrivingDirections;
		private System.Windows.Forms.MenuItem menuStartingLocation;
		private System.Windows.Forms.MenuItem menuDestination;
		private System.Windows.Forms.MenuItem menuGetDirectionsOnMap;
		private System.Windows.Forms.MenuItem menuSeparator;
		private System.Windows.Forms.MenuItem menuViewStartingLocation;
		private System.Windows.Forms.MenuItem menuViewDestination;
		private System.Windows.Forms.MenuItem menuMore;
		private System.Windows.Forms.MenuItem menuWiFi;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuZoomOut;
		private System.Windows.Forms.MenuItem menuLocateMe;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuZoomIn;
		/// <summary>
		/// Replaced by OpenGpsComPort, which stops the old instance first; Closing calls Stop on it
		/// and so relies on the constructor having opened one.
		/// </summary>
		private SerialGps.GpsCache m_gpsCache;
		private System.Windows.Forms.MenuItem menuPrivacy;
		private System.Windows.Forms.MenuItem menuClearPushpins;
		private System.Windows.Forms.MenuItem menuGpsOptions;
		private System.Windows.Forms.MenuItem menuOptions;
		private System.Windows.Forms.MenuItem menuMilesKilometers;
		private System.Windows.Forms.MenuItem menuGetReverseDirectionsOnMap;
		private System.Windows.Forms.MenuItem menuTraffic;
		private System.Windows.Forms.MenuItem menuLicense;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuGetWrittenDirections;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuGetWrittenReverseDirections;
		#endregion

		/// <summary>
		/// Sequential layout keeps the fields in the order the native process-information structure
		/// uses, and being a class it is passed as a pointer so CreateProcess can fill in the
		/// handles and ids.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class ProcessInfo
		{
			public IntPtr hProcess = IntPtr.Zero;
			public IntPtr hThread = IntPtr.Zero;
			public int dwProcessId = 0;
			public int dwThreadId = 0;
		}

		/// <summary>
		/// Wraps the same map as the form; it is paused while the form is active, resumed when the
		/// form loses focus, and closed and cleared on Closing.
		/// </summary>
		public MapAgent m_mapAgent;

		
		/// <summary>
		/// The startup information is passed as a raw zero-filled byte buffer rather than a
		/// declared structure; the int return is the native BOOL.
		/// </summary>
		[DllImport("CoreDll.DLL", SetLastError = true)]
		extern static int CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes,
			IntPtr lpThreadAttributes, int bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment,
			IntPtr lpCurrentDirectory, byte[] lpStartupInfo, ProcessInfo lpProcessInformation);

		[DllImport("coredll.dll")]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Writes the folder path into the caller's StringBuilder, whose capacity must already be
		/// large enough.
		/// </summary>
		[DllImport("coredll.dll")]
		static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, System.Text.StringBuilder lpszPath, int nFolder, bool fCreate);


		/// <summary>
		/// Zero means the version has not been read yet; the first OsVersion call caches the major
		/// number.
		/// </summary>
		private static int s_osVersion = 0;
		/// <summary>
		/// Only the major version is kept, so a 5.x system reads as 5; callers compare against 5 to
		/// gate contact search and the built-in GPS API.
		/// </summary>
		public static int OsVersion
		{
			get
			{
				if (s_osVersion == 0)
				{
					s_osVersion = System.Environment.OSVersion.Version.Major;
				}
				return s_osVersion;
			}
		}


		public static string Locale
		{
			get
			{
				return "en-us"; // For now we only support english
			}
		}

		/// <summary>
		/// Order matters: the menus must exist before OS gating disables one, the map must exist
		/// before LoadFromRegistry and the geo override, and MapAgent is built last around the
		/// finished map.
		/// </summary>
		public FormPocketEarth(string[] commandLineArgs)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			if (OsVersion < 5)
			{
				// Contact search is not available before version 5
				menuFindContact.Enabled = false;
			}
			else
			{
				// On version 5 or later, two values under the local machine's GPS settings key are
				// deleted; if the key cannot be opened the step is skipped.
				IntPtr hKey = Registry.OpenKey(Registry.GetRootKey(Registry.HKey.LOCAL_MACHINE), @"ControlPanel\GPS Settings");
				if (hKey != IntPtr.Zero)
				{
					Registry.DeleteValue(hKey, "Redirect");
					Registry.DeleteValue(hKey, "Hide");
					Registry.CloseKey(hKey);
				}
			}

			// Initialize the map
			map = new Map(ClientSize.Width, ClientSize.Height, 47.639611, -122.127204, 11, MapStyle.Road, this);
			// The hard-coded centre, zoom 11 and road style are only defaults; whatever
			// LoadFromRegistry restores replaces them.
			map.LoadFromRegistry();
			// Applied after the registry load so a geo: argument wins over the saved position.
			if ((commandLineArgs.Length > 0) && (commandLineArgs[0].StartsWith("geo:")))
			{
				// Geo protocol handling; format must be
				// geo:NN.NNNNNN,-NNN.NNNNNN
				int indexOfComma = commandLineArgs[0].IndexOf(',');
				// The text must contain a comma after the prefix. For "geo:47.5,-122.3" the comma
				// is at index 8, so Substring(4, 4) gives "47.5" and Substring(9) gives "-122.3".
				map.Latitude = Utility.ParseDouble(commandLineArgs[0].Substring(4, indexOfComma - 4));
				map.Longitude = Utility.ParseDouble(commandLineArgs[0].Substring(indexOfComma + 1));
			}

			RedrawMap();
			OpenGpsComPort();

			m_mapAgent = new MapAgent(this.map);
		}

		/// <summary>
		/// Returns the raw handle of the per-user settings key as Registry.OpenKey gives it.
		/// </summary>
		public static IntPtr OpenRegistryKey()
		{
			return Registry.OpenKey(Registry.GetRootKey(Registry.HKey.CURRENT_USER), @"Software\Sample Developer\VirtualEarthMobile");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the base form is disposed here; the map, GPS cache and agent are released in
			// the Closing handler instead.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuZoomOut = new System.Windows.Forms.MenuItem();
			this.menuMenu = new System.Windows.Forms.MenuItem();
			this.menuZoomIn = new System.Windows.Forms.MenuItem();
			this.menuMapType = new System.Windows.Forms.MenuItem();
			this.menuRoad = new System.Windows.Forms.MenuItem();
			this.menuTraffic = new System.Windows.Forms.MenuItem();
			this.menuAerial = new System.Windows.Forms.MenuItem();
			this.menuHybrid = new System.Windows.Forms.MenuItem();
			this.menuLocateMe = new System.Windows.Forms.MenuItem();
			this.menuGps = new System.Windows.Forms.MenuItem();
			this.menuWiFi = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuFindAddress = new System.Windows.Forms.MenuItem();
			this.menuFindBusiness = new System.Windows.Forms.MenuItem();
			this.menuFindContact = new System.Windows.Forms.MenuItem();
			this.menuDrivingDirections = new System.Windows.Forms.MenuItem();
			this.menuStartingLocation = new System.Windows.Forms.MenuItem();
			this.menuDestination = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuGetDirectionsOnMap = new System.Windows.Forms.MenuItem();
			this.menuGetWrittenDirections = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuGetReverseDirectionsOnMap = new System.Windows.Forms.MenuItem();
			this.menuGetWrittenReverseDirections = new System.Windows.Forms.MenuItem();
			this.menuSeparator = new System.Windows.Forms.MenuItem();
			this.menuViewStartingLocation = new System.Windows.Forms.MenuItem();
			this.menuViewDestination = new System.Windows.Forms.MenuItem();
			this.menuClearPushpins = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.menuMapCache = new System.Windows.Forms.MenuItem();
			this.menuGpsOptions = new System.Windows.Forms.MenuItem();
			this.menuMilesKilometers = new System.Windows.Forms.MenuItem();
			this.menuMore = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.menuPrivacy = new System.Windows.Forms.MenuItem();
			this.menuLicense = new System.Windows.Forms.MenuItem();
			this.menuLatLong = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();

			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuZoomOut);
			this.mainMenu1.MenuItems.Add(this.menuMenu);
			// 
			// menuZoomOut
			// 
			this.menuZoomOut.Text = "Zoom Out";
			this.menuZoomOut.Click += new System.EventHandler(this.menuZoomOut_Click);
			// 
			// menuMenu
			// 
			this.menuMenu.MenuItems.Add(this.menuZoomIn);
			this.menuMenu.MenuItems.Add(this.menuMapType);
			this.menuMenu.MenuItems.Add(this.menuLocateMe);
			this.menuMenu.MenuItems.Add(this.menuItem2);
			this.menuMenu.MenuItems.Add(this.menuDrivingDirections);
			this.menuMenu.MenuItems.Add(this.menuClearPushpins);
			this.menuMenu.MenuItems.Add(this.menuOptions);
			this.menuMenu.MenuItems.Add(this.menuMore);
			this.menuMenu.MenuItems.Add(this.menuExit);
			this.menuMenu.Text = "Menu";
			this.menuMenu.Popup += new System.EventHandler(this.menuMenu_Popup);
			// 
			// menuZoomIn
			// 
			this.menuZoomIn.Text = "Zoom In";
			this.menuZoomIn.Click += new System.EventHandler(this.menuZoomIn_Click);
			// 
			// menuMapType
			// 
			this.menuMapType.MenuItems.Add(this.menuRoad);
			this.menuMapType.MenuItems.Add(this.menuTraffic);
			this.menuMapType.MenuItems.Add(this.menuAerial);
			this.menuMapType.MenuItems.Add(this.menuHybrid);
			this.menuMapType.Text = "Map Type";
			// 
			// menuRoad
			// 
			this.menuRoad.Text = "Road";
			this.menuRoad.Click += new System.EventHandler(this.menuRoad_Click);
			// 
			// menuTraffic
			// 
			this.menuTraffic.Text = "Traffic";
			this.menuTraffic.Click += new System.EventHandler(this.menuTraffic_Click);
			// 
			// menuAerial
			// 
			this.menuAerial.Text = "Aerial";
			this.menuAerial.Click += new System.EventHandler(this.menuAerial_Click);
			// 
			// menuHybrid
			// 
			this.menuHybrid.Text = "Road and Aerial";
			this.menuHybrid.Click += new System.EventHandler(this.menuHybrid_Click);
			// 
			// menuLocateMe
			// 
			this.menuLocateMe.MenuItems.Add(this.menuGps);
			this.menuLocateMe.MenuItems.Add(this.menuWiFi);
			this.menuLocateMe.Text = "Locate Me";
			// 
			// menuGps
			// 
			this.menuGps.Text = "GPS";
			this.menuGps.Click += new System.EventHandler(this.menuGps_Click);
			// 
			// menuWiFi
			// 
			this.menuWiFi.Text = "Wi-Fi";
			this.menuWiFi.Click += new System.EventHandler(this.menuWiFi_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuFindAddress);
			this.menuItem2.MenuItems.Add(this.menuFindBusiness);
			this.menuItem2.MenuItems.Add(this.menuFindContact);
			this.menuItem2.Text = "Find";
			// 
			// menuFindAddress
			// 
			this.menuFindAddress.Text = "Address";
			this.menuFindAddress.Click += new System.EventHandler(this.menuFindAddress_Click);
			// 
			// menuFindBusiness
			// 
			this.menuFindBusiness.Text = "Business";
			this.menuFindBusiness.Click += new System.EventHandler(this.menuFindBusiness_Click);
			// 
			// menuFindContact
			// 
			this.menuFindContact.Text = "Contact";
			this.menuFindContact.Click += new System.EventHandler(this.menuFindContact_Click);
			// 
			// menuDrivingDirections
			// 
			this.menuDrivingDirections.MenuItems.Add(this.menuStartingLocation);
			this.menuDrivingDirections.MenuItems.Add(this.menuDestination);
			this.menuDrivingDirections.MenuItems.Add(this.menuItem3);
			this.menuDrivingDirections.MenuItems.Add(this.menuGetDirectionsOnMap);
			this.menuDrivingDirections.MenuItems.Add(this.menuGetWrittenDirections);
			this.menuDrivingDirections.MenuItems.Add(this.menuItem5);
			this.menuDrivingDirections.MenuItems.Add(this.menuGetReverseDirectionsOnMap);
			this.menuDrivingDirections.MenuItems.Add(this.menuGetWrittenReverseDirections);
			this.menuDrivingDirections.MenuItems.Add(this.menuSeparator);
			this.menuDrivingDirections.MenuItems.Add(this.menuViewStartingLocation);
			this.menuDrivingDirections.MenuItems.Add(this.menuViewDestination);
			this.menuDrivingDirections.Text = "Driving Directions";
			this.menuDrivingDirections.Popup += new System.EventHandler(this.menuDrivingDirections_Popup);
			// 
			// menuStartingLocation
			// 
			this.menuStartingLocation.Text = "Set as Starting Location";
			this.menuStartingLocation.Click += new System.EventHandler(this.menuStartingLocation_Click);
			// 
			// menuDestination
			// 
			this.menuDestination.Text = "Set as Destination";
			this.menuDestination.Click += new System.EventHandler(this.menuDestination_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "-";
			// 
			// menuGetDirectionsOnMap
			// 
			this.menuGetDirectionsOnMap.Text = "Get Directions on Map";
			this.menuGetDirectionsOnMap.Click += new System.EventHandler(this.menuGetDirectionsOnMap_Click);
			// 
			// menuGetWrittenDirections
			// 
			this.menuGetWrittenDirections.Text = "Get Written Directions";
			this.menuGetWrittenDirections.Click += new System.EventHandler(this.menuGetWrittenDirections_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "-";
			// 
			// menuGetReverseDirectionsOnMap
			// 
			this.menuGetReverseDirectionsOnMap.Text = "Get Reverse Directions on Map";
			this.menuGetReverseDirectionsOnMap.Click += new System.EventHandler(this.menuGetReverseDirectionsOnMap_Click);
			// 
			// menuGetWrittenReverseDirections
			// 
			this.menuGetWrittenReverseDirections.Text = "Get Written Reverse Directions";
			this.menuGetWrittenReverseDirections.Click += new System.EventHandler(this.menuGetWrittenReverseDirections_Click);
			// 
			// menuSeparator
			// 
			this.menuSeparator.Text = "-";
			// 
			// menuViewStartingLocation
			// 
			this.menuViewStartingLocation.Text = "View Starting Location";
			this.menuViewStartingLocation.Click += new System.EventHandler(this.menuViewStartingLocation_Click);
			// 
			// menuViewDestination
			// 
			this.menuViewDestination.Text = "View Destination";
			this.menuViewDestination.Click += new System.EventHandler(this.menuViewDestination_Click);
			// 
			// menuClearPushpins
			// 
			this.menuClearPushpins.Text = "Clear Pushpins";
			this.menuClearPushpins.Click += new System.EventHandler(this.menuClearPushpins_Click);
			// 
			// menuOptions
			// 
			this.menuOptions.MenuItems.Add(this.menuMapCache);
			this.menuOptions.MenuItems.Add(this.menuGpsOptions);
			this.menuOptions.MenuItems.Add(this.menuMilesKilometers);
			this.menuOptions.Text = "Options";
			// 
			// menuMapCache
			// 
			this.menuMapCache.Text = "Map Cache";
			this.menuMapCache.Click += new System.EventHandler(this.menuMapCache_Click);
			// 
			// menuGpsOptions
			// 
			this.menuGpsOptions.Text = "GPS";
			this.menuGpsOptions.Click += new System.EventHandler(this.menuGpsOptions_Click);
			// 
			// menuMilesKilometers
			// 
			this.menuMilesKilometers.Text = "Miles/ Kilometers";
			this.menuMilesKilometers.Click += new System.EventHandler(this.menuMilesKilometers_Click);
			// 
			// menuMore
			// 
			this.menuMore.MenuItems.Add(this.menuHelp);
			this.menuMore.MenuItems.Add(this.menuAbout);
			this.menuMore.MenuItems.Add(this.menuPrivacy);
			this.menuMore.MenuItems.Add(this.menuLicense);
			this.menuMore.MenuItems.Add(this.menuLatLong);
			this.menuMore.Text = "More";
			// 
			// menuHelp
			// 
			this.menuHelp.Text = "Help";
			this.menuHelp.Click += new System.EventHandler(this.menuHelp_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Text = "About";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// menuPrivacy
			// 
			this.menuPrivacy.Text = "Privacy Policy";
			this.menuPrivacy.Click += new System.EventHandler(this.menuPrivacy_Click);
			// 
			// menuLicense
			// 
			this.menuLicense.Text = "License";
			this.menuLicense.Click += new System.EventHandler(this.menuLicense_Click);
			// 
			// menuLatLong
			// 
			this.menuLatLong.Text = "Go to Lat/Long";
			this.menuLatLong.Click += new System.EventHandler(this.menuLatLong_Click);
			// 
			// menuExit
			// 
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// FormPocketEarth
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu1;
			this.Text = AppName;
			this.Deactivate += new System.EventHandler(this.FormPocketEarth_Deactivate);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormPocketEarth_Paint);
			this.Resize += new System.EventHandler(this.FormPocketEarth_Resize);
			this.Activated += new System.EventHandler(this.FormPocketEarth_Activate);
	
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormPocketEarth_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormPocketEarth_KeyDown);
			this.Load += new System.EventHandler(this.FormPocketEarth_Load);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormPocketEarth_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormPocketEarth_MouseDown);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			// The command-line arguments are passed through so the constructor can handle a geo:
			// location.
			Application.Run(new FormPocketEarth(args));
		}

		/// <summary>
		/// The four map-type handlers set the style and redraw; the new tiles are fetched by the
		/// map, not here.
		/// </summary>
		private void menuHybrid_Click(object sender, System.EventArgs e)
		{
			map.MapStyle = MapStyle.Hybrid;
			RedrawMap();
		}

		private void menuAerial_Click(object sender, System.EventArgs e)
		{
			map.MapStyle = MapStyle.Aerial;
			RedrawMap();
		}

		private void menuRoad_Click(object sender, System.EventArgs e)
		{
			map.MapStyle = MapStyle.Road;
			RedrawMap();
		}

		private void menuTraffic_Click(object sender, System.EventArgs e)
		{
			map.MapStyle = MapStyle.Traffic;
			RedrawMap();
		}

		/// <summary>
		/// The dialog starts at the current centre, and any result other than Cancel moves the map
		/// to the entered coordinates.
		/// </summary>
		private void menuLatLong_Click(object sender, System.EventArgs e)
		{
			FormLatLong latLongForm = new FormLatLong();
			latLongForm.Latitude = map.Latitude;
			latLongForm.Longitude = map.Longitude;

			if (latLongForm.ShowDialog() != DialogResult.Cancel)
			{
				map.Latitude = latLongForm.Latitude;
				map.Longitude = latLongForm.Longitude;
				RedrawMap();
			}
			latLongForm.Dispose();
		}

		/// <summary>
		/// The dialog's PushPin carries both the search text and the pin that will mark the result.
		/// </summary>
		private void menuFindAddress_Click(object sender, System.EventArgs e)
		{
			using (FormAddress formAddress = new FormAddress())
			{
				if (formAddress.ShowDialog() != DialogResult.Cancel)
				{
					SearchForAddress(formAddress.PushPin.Address, formAddress.PushPin);
				}
			}
		}

		/// <summary>
		/// With no pin, a successful search only moves the viewport.
		/// </summary>
		private void SearchForAddress(string address)
		{
			SearchForAddress(address, null);
		}

		/// <summary>
		/// Search returns a bounding box, and the pin goes at its midpoint; a box from 47.60 to
		/// 47.62 latitude puts the pin at 47.61.
		/// </summary>
		private void SearchForAddress(string address, PushPin pushPin)
		{
			double fromLatitude, fromLongitude, toLatitude, toLongitude;
			bool results = Search.SearchForAddress(address,
				out fromLatitude, out fromLongitude, out toLatitude, out toLongitude);

			if (results)
			{
				if (pushPin != null)
				{
					pushPin.Latitude = (fromLatitude + toLatitude) / 2;
					pushPin.Longitude = (fromLongitude + toLongitude) / 2;
					// The pin's flags choose its slot: starting location, destination, or else it
					// replaces all pushpins, which requires it to be a NumberedPushPin for the
					// cast.
					if (pushPin.IsStartingLocation)
					{
						map.StartingLocation = pushPin;
					}
					else if (pushPin.IsDestination)
					{
						map.Destination = pushPin;
					}
					else
					{
						map.Pushpins = new NumberedPushPin[] { (NumberedPushPin)pushPin };
					}					
				}
				// Zoom re-applies whatever level the map reports after SetViewport and triggers
				// the redraw.
				map.SetViewport(fromLatitude, fromLongitude, toLatitude, toLongitude);
				Zoom(map.ZoomLevel);
			}
			else
			{
				MessageBox.Show("No search results found for " + address, FullAppName);
			}
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			FormAboutPocketEarth formAbout = new FormAboutPocketEarth();
			formAbout.ShowDialog();
			formAbout.Dispose();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Do nothing to prevent flicker
		}

		/// <summary>
		/// All drawing is delegated to the map using the form's Graphics.
		/// </summary>
		private void FormPocketEarth_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			map.Paint(e.Graphics);
		}

		/// <summary>
		/// The pan step is a quarter of the form's Size, not ClientSize; a 240 by 320 form pans 60
		/// pixels sideways and 80 vertically.
		/// </summary>
		private void FormPocketEarth_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int xPan = Size.Width / 4;
			int yPan = Size.Height / 4;

			switch (e.KeyCode)
			{
				// The first switch only picks the input mode: digit keys select pushpin
				// enumeration and Up or Down select panning, while Left and Right keep whatever
				// mode is current.
				case Keys.D0:
				case Keys.D1:
				case Keys.D2:
				case Keys.D3:
				case Keys.D4:
				case Keys.D5:
				case Keys.D6:
				case Keys.D7:
				case Keys.D8:
				case Keys.D9:
					map.InputMode = MapInputMode.EnumeratePushPins;
					break;

				case Keys.Up:
				case Keys.Down:
					map.InputMode = MapInputMode.PanMap;
					break;
			}

			// The second switch acts on the key under the mode just chosen; Enter and F9 zoom in
			// and F8 zooms out in either mode.
			switch (e.KeyCode)
			{
                case Keys.Enter:
                case Keys.F9:
					ZoomIn();
					break;

				case Keys.F8:
					ZoomOut();
					break;

				// Decreasing Y moves the view up, increasing it moves down, the same sign used by
				// the digit cases.
				case Keys.Up:
					map.Y -= yPan;
					RedrawMap();
					break;

				case Keys.Down:
					map.Y += yPan;
					RedrawMap();
					break;

				// In pan mode Left and Right move the view; otherwise they step to the previous or
				// next pushpin.
				case Keys.Left:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.X -= xPan;
					}
					else
					{
						map.PreviousPushPin();
					}
					RedrawMap();
					break;

				case Keys.Right:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.X += xPan;
					}
					else
					{
						map.NextPushPin();
					}
					RedrawMap();
					break;

				// Digit 0 pops up pushpin 10, so the ten digit keys address pins 1 to 10.
				case Keys.D0:
					if (map.InputMode != MapInputMode.PanMap)
					{
						map.PopupPushPin(10);
					}
					RedrawMap();
					break;

				// In pan mode the digits act as a keypad: 1, 2 and 3 pan up-left, up and up-right,
				// 4 and 6 pan left and right, 5 zooms in, and 7, 8 and 9 pan down-left, down and
				// down-right.
				case Keys.D1:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y -= yPan;
						map.X -= xPan;
					}
					else
					{
						map.PopupPushPin(1);
					}
					RedrawMap();
					break;

				case Keys.D2:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y -= yPan;
					}
					else
					{
						map.PopupPushPin(2);
					}
					RedrawMap();
					break;
				case Keys.D3:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y -= yPan;
						map.X += xPan;
					}
					else
					{
						map.PopupPushPin(3);
					}
					RedrawMap();
					break;

				case Keys.D4:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.X -= xPan;
					}
					else
					{
						map.PopupPushPin(4);
					}
					RedrawMap();
					break;

				case Keys.D5:
					if (map.InputMode == MapInputMode.PanMap)
					{
						ZoomIn();
					}
					else
					{
						map.PopupPushPin(5);
					}
					RedrawMap();
					break;

				case Keys.D6:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.X += xPan;
					}
					else
					{
						map.PopupPushPin(6);
					}
					RedrawMap();
					break;

				case Keys.D7:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y += yPan;
						map.X -= xPan;
					}
					else
					{
						map.PopupPushPin(7);
					}
					RedrawMap();
					break;

				case Keys.D8:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y += yPan;
					}
					else
					{
						map.PopupPushPin(8);
					}
					RedrawMap();
					break;

				case Keys.D9:
					if (map.InputMode == MapInputMode.PanMap)
					{
						map.Y += yPan;
						map.X += xPan;
					}
					else
					{
						map.PopupPushPin(9);
					}
					RedrawMap();
					break;
			}
		}

		/// <summary>
		/// Sets the level with no range check; ZoomIn and ZoomOut are the bounded paths.
		/// </summary>
		private void Zoom(int zoomLevel)
		{
			map.ZoomLevel = zoomLevel;
			RedrawMap();
		}

		/// <summary>
		/// At MaximumZoom the next level exceeds the limit, so nothing changes and no redraw is
		/// requested.
		/// </summary>
		private void ZoomIn()
		{
			int zoomLevel = map.ZoomLevel + 1;
			if (zoomLevel <= map.MaximumZoom)
			{
				Zoom(zoomLevel);
			}
		}

		private void ZoomOut()
		{
			int zoomLevel = map.ZoomLevel - 1;
			if (zoomLevel >= map.MinimumZoom)
			{
				Zoom(zoomLevel);
			}
		}

		/// <summary>
		/// Nothing is drawn here: bad bitmaps are purged and the form is invalidated, so Paint
		/// redraws later.
		/// </summary>
		private void RedrawMap()
		{
			RedrawMap(this, null);
		}

		/// <summary>
		/// Public with an EventHandler signature so it can be passed to Invoke from the
		/// tile-arrival handler.
		/// </summary>
		public void RedrawMap(object sender, System.EventArgs e)
		{
			map.PurgeBadBitmaps();
			Invalidate();
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Close();			
		}

		/// <summary>
		/// Opens the platform GPS, reads one position and closes it again. It returns false, with
		/// both outputs zero, before version 5, when no position comes back, or when either
		/// coordinate is flagged invalid.
		/// </summary>
		private bool TryWindowsMobile50Gps(out double latitude, out double longitude)
		{
			latitude = longitude = 0;
			if (OsVersion < 5) return false;

			Microsoft.WindowsMobile.Samples.Location.Gps gps = new Microsoft.WindowsMobile.Samples.Location.Gps();
			gps.Open();
			GpsPosition position = gps.GetPosition();
			gps.Close();

			if (position == null || !position.LongitudeValid || !position.LatitudeValid)
			{
				return false;
			}

			longitude = position.Longitude;
			latitude = position.Latitude;

			return true;
		}

		/// <summary>
		/// Reads the last fix held by the serial GPS cache without waiting; outputs stay zero when
		/// the cache has no data.
		/// </summary>
		public bool TrySerialGps(out double latitude, out double longitude)
		{
			latitude = longitude = 0;
			if (m_gpsCache.HasData)
			{
				latitude = m_gpsCache.Latitude;
				longitude = m_gpsCache.Longitude;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The lookup itself happens inside the map; this handler only redraws or reports failure.
		/// </summary>
		private void menuGps_Click(object sender, System.EventArgs e)
		{
			bool success = map.SetMapLocationToGPS();
			if (success)
			{
				RedrawMap();
			}
			else
			{
				MessageBox.Show("Unable to obtain a location from a GPS device.",
					FullAppName);
			}
		}

		/// <summary>
		/// The home address is used when its street is non-empty, otherwise the business address.
		/// The search text joins street, city, state and country with ", ", while the pin's Address
		/// keeps only the street.
		/// </summary>
		private void menuFindContact_Click(object sender, System.EventArgs e)
		{
			ChooseContactDialog choose = new ChooseContactDialog();
			if (choose.ShowDialog() == DialogResult.OK)
			{
				Contact contact = choose.SelectedContact;
				NumberedPushPin pushPin = new NumberedPushPin(
					0, contact.FileAs, Color.Purple, 0, 0, false);
				if (contact.HomeAddressStreet.Length > 0)
				{
					pushPin.Address = contact.HomeAddressStreet;
					SearchForAddress(
						contact.HomeAddressStreet + ", " + 
						contact.HomeAddressCity + ", " +
						contact.HomeAddressState + ", " +
						contact.HomeAddressCountry, pushPin);
				}
				else if (contact.BusinessAddressStreet.Length > 0)
				{
					pushPin.Address = contact.BusinessAddressStreet;
					SearchForAddress(
						contact.BusinessAddressStreet + ", " + 
						contact.BusinessAddressCity + ", " +
						contact.BusinessAddressState + ", " +
						contact.BusinessAddressCountry, pushPin);
				}
				else
				{
					MessageBox.Show(contact.FileAs + " does not have an address.",
						FullAppName);
				}
			}
		}

		/// <summary>
		/// Subscribing only while active means tile arrivals repaint the form only while it is in
		/// front.
		/// </summary>
		private void FormPocketEarth_Activate(object sender, System.EventArgs e)
		{
			if (map != null)
			{
				map.NewTileAvailable += new System.EventHandler(this.Handler_MapNewTileAvailable);
			}

			if (m_mapAgent != null)
				m_mapAgent.Pause();
		}

		/// <summary>
		/// Removing a new delegate still unsubscribes the earlier one, since delegates compare by
		/// target and method.
		/// </summary>
		private void FormPocketEarth_Deactivate(object sender, System.EventArgs e)
		{
			if (map != null)
			{
				map.NewTileAvailable -= new System.EventHandler(this.Handler_MapNewTileAvailable);
			}

			if (m_mapAgent != null)
				m_mapAgent.Resume();
		}

		/// <summary>
		/// The search area is the bounding box of the typed address if one was given, otherwise the
		/// current viewport.
		/// </summary>
		private void menuFindBusiness_Click(object sender, System.EventArgs e)
		{
			using (FormBusiness formBusiness = new FormBusiness())
			{
				if (formBusiness.ShowDialog() == DialogResult.OK)
				{
					double fromLatitude, fromLongitude, toLatitude, toLongitude;
					if (formBusiness.Address != null && formBusiness.Address.Length > 0)
					{
						if (!Search.SearchForAddress(formBusiness.Address,
							out fromLatitude, out fromLongitude, out toLatitude, out toLongitude))
						{
							MessageBox.Show("No matches were found for " + formBusiness.Address + ".",
								FullAppName);
							return;
						}
					}
					else
					{
						map.GetViewport(out fromLatitude, out fromLongitude, out toLatitude, out toLongitude);
					}

					NumberedPushPin[] pushPins = Search.SearchForBusiness(formBusiness.Business,
						fromLatitude, fromLongitude, toLatitude, toLongitude);

					// A null result means no matches and nothing on the map changes.
					if (pushPins == null)
					{
						MessageBox.Show("No matches were found for " + formBusiness.Business + ".",
							FullAppName);
						return;
					}

					using (FormBusinessSearchResults formSearch = new FormBusinessSearchResults(pushPins))
					{
						DialogResult result = formSearch.ShowDialog();
						// OK shows the single chosen result at zoom 13; a plain pin loses its
						// number since it stands alone.
						if (result == DialogResult.OK)
						{
							NumberedPushPin pushPin = formSearch.SearchResult;
							map.Latitude = pushPin.Latitude;
							map.Longitude = pushPin.Longitude;
							if (pushPin.IsStartingLocation)
							{
								map.StartingLocation = pushPin;
							}
							else if (pushPin.IsDestination)
							{
								map.Destination = pushPin;
							}
							else
							{
								pushPin.DrawNumber = false;
								map.Pushpins = new NumberedPushPin[] { pushPin };
							}
							map.ZoomLevel = 13;
							RedrawMap();
						}
						else if (result == DialogResult.Retry)
						{
							map.Pushpins = pushPins;
							map.PoppedUpPushPinHijacksSetAsDestination = true;
							map.Latitude = pushPins[0].Latitude;
							map.Longitude = pushPins[0].Longitude;
							RedrawMap();
						}
					}
				}
			}
		}

		private void menuMapCache_Click(object sender, System.EventArgs e)
		{
			// The form is passed in so the cache dialog can call back into it.
			using (FormMapCache cacheForm = new FormMapCache(this))
			{
				cacheForm.ShowDialog();
			}
		}

		private void FormPocketEarth_Load(object sender, System.EventArgs e)
		{
			Text = FullAppName;
		}

		private void menuStartingLocation_Click(object sender, System.EventArgs e)
		{
			map.SetStartingLocation();
			RedrawMap();
		}

		private void menuDestination_Click(object sender, System.EventArgs e)
		{
			map.SetDestination();
			RedrawMap();
		}

		private void menuGetDirectionsOnMap_Click(object sender, System.EventArgs e)
		{
			GetDirections(false, false);
		}

		private void menuGetReverseDirectionsOnMap_Click(object sender, System.EventArgs e)
		{
			GetDirections(true, false);
		}

		/// <summary>
		/// Both endpoints must be set. Reverse swaps them, so the route runs from destination back
		/// to start. Written directions are shown as text and leave the map alone; otherwise the
		/// route is stored on the map and drawn. A null result is ignored silently.
		/// </summary>
		private void GetDirections(bool reverse, bool written)
		{
			if (map.StartingLocation == null)
			{
				MessageBox.Show("You have not set a starting location.");
				return;
			}

			if (map.Destination == null)
			{
				MessageBox.Show("You have not set a destination.");
				return;
			}

			Directions directions = (reverse ? 
				Directions.GetDirections(map.Destination, map.StartingLocation) :
				Directions.GetDirections(map.StartingLocation, map.Destination));

			if (directions != null)
			{
				if (written)
				{
					directions.ShowAsText();
				}
				else
				{
					map.Directions = directions;
					RedrawMap();
				}
			}
		}

		/// <summary>
		/// The url becomes the browser's command line. The handles are closed at once because
		/// nothing here tracks the process; closing them does not end the browser.
		/// </summary>
		internal static void LaunchInternetExplorer(string url)
		{
			ProcessInfo pInfo = new ProcessInfo();
			byte[] StartupInfo = new byte[128];

			CreateProcess("iexplore.exe", url, IntPtr.Zero, IntPtr.Zero, 
				0, 0, IntPtr.Zero, IntPtr.Zero, StartupInfo, pInfo);

			// Close the handles to the process and its first thread.
			CloseHandle(pInfo.hProcess);
			CloseHandle(pInfo.hThread);
		}

		/// <summary>
		/// The agent is set to null after closing so the null checks in Activate and Deactivate
		/// skip it; the logger is closed last, after the parts that may still write to it.
		/// </summary>
		private void FormPocketEarth_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_gpsCache.Stop();
			map.Close();
			if (m_mapAgent != null)
			{
				m_mapAgent.Close();
				m_mapAgent = null;
			}
			Logger.Close();
			// Closing this main form ends the message loop; Application.Exit here would raise
			// Closing again.
		}

		/// <summary>
		/// The view items are enabled only when their pin exists, which is why the two view
		/// handlers dereference them without checks.
		/// </summary>
		private void menuDrivingDirections_Popup(object sender, System.EventArgs e)
		{
			menuViewStartingLocation.Enabled = (map.StartingLocation != null);
			menuViewDestination.Enabled = (map.Destination != null);
		}

		private void menuViewStartingLocation_Click(object sender, System.EventArgs e)
		{
			map.Latitude = map.StartingLocation.Latitude;
			map.Longitude = map.StartingLocation.Longitude;
			RedrawMap();
		}

		private void menuViewDestination_Click(object sender, System.EventArgs e)
		{
			map.Latitude = map.Destination.Latitude;
			map.Longitude = map.Destination.Longitude;
			RedrawMap();
		}

		/// <summary>
		/// On failure nothing happens and no message is shown, unlike the GPS handler.
		/// </summary>
		private void menuWiFi_Click(object sender, System.EventArgs e)
		{
			WifiLocator locator = new WifiLocator();
			if (locator.TryGetLocation())
			{
				map.Latitude = locator.Latitude;
				map.Longitude = locator.Longitude;
				map.ZoomLevel = locator.Zoom;
				RedrawMap();
			}
		}

		/// <summary>
		/// The running cache is stopped before a new one is created, so two caches never run at
		/// once.
		/// </summary>
		internal void OpenGpsComPort()
		{
			if (m_gpsCache != null)
			{
				m_gpsCache.Stop();
			}
			m_gpsCache = new SerialGps.GpsCache();
		}

		private void menuZoomOut_Click(object sender, System.EventArgs e)
		{
			ZoomOut();
		}

		private void menuZoomIn_Click(object sender, System.EventArgs e)
		{
			ZoomIn();
		}

		/// <summary>
		/// The map is told the new client size so its drawing area follows the form.
		/// </summary>
		private void FormPocketEarth_Resize(object sender, System.EventArgs e)
		{
			Control control = (Control)sender;
			map.Resize(control.ClientSize);
		}

		/// <summary>
		/// Null until first read; the property fills it once.
		/// </summary>
		static string installationPath;
		public static string InstallationPath
		{
			get
			{
				if (installationPath == null)
				{
					// CodeBase is a URI string; the folder of its local path is the installation
					// folder, computed once and cached.
					string installationUri = Assembly.GetExecutingAssembly().GetName().CodeBase;
					installationPath = Path.GetDirectoryName(new Uri(installationUri).LocalPath);
				}
				return installationPath;
			}
		}

		/// <summary>
		/// The "My Documents" folder of the device's built-in storage (CSIDL_PERSONAL).
		/// </summary>
		internal static string PersonalFolder
		{
			// Not cached: the path is requested on every read. The buffer holds 260 characters,
			// and fCreate asks for the folder to be created if missing.
			get
			{
				System.Text.StringBuilder personal = new System.Text.StringBuilder(260);
				SHGetSpecialFolderPath(IntPtr.Zero, personal, 5, true);
				return personal.ToString();
			}
		}

		/// <summary>
		/// Help, privacy and license pages are local files in the installation folder opened in the
		/// browser.
		/// </summary>
		private void menuHelp_Click(object sender, System.EventArgs e)
		{
			LaunchInternetExplorer(InstallationPath + "\\VirtualEarthMobile.htm");
		}

		private void menuPrivacy_Click(object sender, System.EventArgs e)
		{
			LaunchInternetExplorer(InstallationPath + "\\PrivacyPolicy.htm");
		}

		/// <summary>
		/// Clear Pushpins is enabled only while pins exist; clearing sets them to null, which
		/// disables it on the next popup.
		/// </summary>
		private void menuMenu_Popup(object sender, System.EventArgs e)
		{
			menuClearPushpins.Enabled = (map.Pushpins != null);
		}

		private void menuClearPushpins_Click(object sender, System.EventArgs e)
		{
			map.Pushpins = null;
			RedrawMap();
		}

		private void menuGpsOptions_Click(object sender, System.EventArgs e)
		{
			using (FormGpsOptions formGps = new FormGpsOptions(this))
			{
				formGps.ShowDialog();
			}
		}

		private void menuMilesKilometers_Click(object sender, System.EventArgs e)
		{
			using (FormMilesKilometers formMilesKilometers = new FormMilesKilometers())
			{
				formMilesKilometers.ShowDialog();
			}
		}

		/// <summary>
		/// Created on first use and reused, so each tile arrival does not allocate a delegate.
		/// </summary>
		EventHandler m_redrawMap = null;
		/// <summary>
		/// Runs on the thread that raises NewTileAvailable; Invoke runs RedrawMap on the form's
		/// thread and blocks until it finishes.
		/// </summary>
		private void Handler_MapNewTileAvailable(object sender, EventArgs e)
		{
			if (m_redrawMap == null)
			{
				m_redrawMap = new EventHandler(RedrawMap);
			}
			this.Invoke(this.m_redrawMap);
		}

		private void menuLicense_Click(object sender, System.EventArgs e)
		{
			LaunchInternetExplorer(InstallationPath + "\\License.htm");
		}

		private void menuGetWrittenDirections_Click(object sender, System.EventArgs e)
		{
			GetDirections(false, true);
		}

		private void menuGetWrittenReverseDirections_Click(object sender, System.EventArgs e)
		{
			GetDirections(true, true);
		}

		/// <summary>
		/// Stylus input is handled by the map; the form only forwards it.
		/// </summary>
		private void FormPocketEarth_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			map.OnMouseDown(e);
		}
		
		/// <summary>
		/// Every move forwards the event and then requests a repaint so dragging shows immediately.
		/// </summary>
		private void FormPocketEarth_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			map.OnMouseMove(e);
			this.RedrawMap();
		}
	}
}

using System.Collections;

namespace PocketEarth
{
	/// <summary>
	/// One generalised line of a route: indices into the directions' waypoints, for maps from
	/// ZoomLevel up, and the box of its last line region.
	/// </summary>
	public class Route
	{
		private ArrayList m_waypointIndices = new ArrayList();
		private int m_zoomLevel;
		private double m_regionLatitude1;
		private double m_regionLongitude1;
		private double m_regionLatitude2;
		private double m_regionLongitude2;

		public Route()
		{
		}

		public ArrayList WaypointIndices
		{
			get { return m_waypointIndices; }
		}

		public int ZoomLevel
		{
			get { return m_zoomLevel; }
			set { m_zoomLevel = value; }
		}

		public double RegionLatitude1
		{
			get { return m_regionLatitude1; }
			set { m_regionLatitude1 = value; }
		}

		public double RegionLongitude1
		{
			get { return m_regionLongitude1; }
			set { m_regionLongitude1 = value; }
		}

		public double RegionLatitude2
		{
			get { return m_regionLatitude2; }
			set { m_regionLatitude2 = value; }
		}

		public double RegionLongitude2
		{
			get { return m_regionLongitude2; }
			set { m_regionLongitude2 = value; }
		}
	}
}

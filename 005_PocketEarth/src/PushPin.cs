using System;
using System.Drawing;
using System.Globalization;

namespace PocketEarth
{
	/// <summary>
	/// A marked place on the map: a search result, a contact, a step of the directions, or the
	/// starting location or destination.
	/// </summary>
	public class PushPin
	{
		private double m_latitude;
		private double m_longitude;
		private string m_text;
		private string m_address;
		private string m_phone;
		private bool m_isStartingLocation;
		private bool m_isDestination;

		public PushPin(string text, double latitude, double longitude)
		{
			m_text = text;
			m_latitude = latitude;
			m_longitude = longitude;
		}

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

		/// <summary>
		/// The name shown for the pin; null for a pin that only has an address.
		/// </summary>
		public string Text
		{
			get { return m_text; }
		}

		public string Address
		{
			get { return m_address; }
			set { m_address = value; }
		}

		public string Phone
		{
			get { return m_phone; }
			set { m_phone = value; }
		}

		public bool IsStartingLocation
		{
			get { return m_isStartingLocation; }
			set { m_isStartingLocation = value; }
		}

		public bool IsDestination
		{
			get { return m_isDestination; }
			set { m_isDestination = value; }
		}

		/// <summary>
		/// The address, else the text, else "latitude, longitude".
		/// </summary>
		public override string ToString()
		{
			if (m_address != null && m_address.Length > 0)
			{
				return m_address;
			}
			if (m_text != null && m_text.Length > 0)
			{
				return m_text;
			}
			return String.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", m_latitude, m_longitude);
		}
	}

	/// <summary>
	/// A pin drawn in its colour, with its number when DrawNumber is set. Number 0 is a single
	/// pin that is not one of a list.
	/// </summary>
	public class NumberedPushPin : PushPin
	{
		private int m_number;
		private Color m_color;
		private bool m_drawNumber;

		public NumberedPushPin(int number, string text, Color color, double latitude, double longitude, bool drawNumber)
			: base(text, latitude, longitude)
		{
			m_number = number;
			m_color = color;
			m_drawNumber = drawNumber;
		}

		public int Number
		{
			get { return m_number; }
		}

		public Color Color
		{
			get { return m_color; }
		}

		public bool DrawNumber
		{
			get { return m_drawNumber; }
			set { m_drawNumber = value; }
		}
	}
}

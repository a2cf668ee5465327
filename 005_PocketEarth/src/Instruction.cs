namespace PocketEarth
{
	/// <summary>
	/// One step of the driving directions: its text, where it starts and how far it goes (0 when
	/// the server gave no distance).
	/// </summary>
	public class Instruction
	{
		private string m_text;
		private double m_latitude;
		private double m_longitude;
		private double m_distance;

		public Instruction()
		{
		}

		public string Text
		{
			get { return m_text; }
			set { m_text = value; }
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

		public double Distance
		{
			get { return m_distance; }
			set { m_distance = value; }
		}
	}
}

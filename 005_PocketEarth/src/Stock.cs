/*
 * Holds pens and brushes shared across the program. Each is created on the first use of its
 * property, and that same instance is returned on every later call.
 */
using System.Drawing;

namespace PocketEarth
{
	public class Stock
	{
		/// <summary>
		/// Every caller gets these same objects, so disposing a returned pen or brush would affect
		/// every later user.
		/// </summary>
		private static Pen m_blackPen = null;
		private static Pen m_whitePen = null;
		private static Pen m_redPen = null;
		
		public static Pen BlackPen
		{
			get
			{
				if(m_blackPen == null)
				{
					m_blackPen = new Pen(Color.Black);
				}
				
				return m_blackPen;
			}
		}

		public static Pen WhitePen
		{
			get
			{
				if(m_whitePen == null)
				{
					m_whitePen = new Pen(Color.White);
				}

				return m_whitePen;
			}
		}

		public static Pen RedPen
		{
			get
			{
				if(m_redPen == null)
				{
					m_redPen = new Pen(Color.Red);
				}

				return m_redPen;
			}
		}

		private static Brush m_whiteBrush = null;

		public static Brush WhiteBrush
		{
			get
			{
				if(m_whiteBrush == null)
				{
					m_whiteBrush = new SolidBrush(Color.White);
				}
				
				return m_whiteBrush;
			}
		}

		private static Brush m_blackBrush = null;

		public static Brush BlackBrush
		{
			get
			{
				if(m_blackBrush == null)
				{
					m_blackBrush = new SolidBrush(Color.Black);
				}
				
				return m_blackBrush;
			}
		}

	}
}

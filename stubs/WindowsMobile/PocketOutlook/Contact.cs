using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Microsoft.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// A contact of the phone's store. Its fields are kept by name; a field never set reads "".
	/// </summary>
	public class Contact
	{
		private Hashtable m_fields = new Hashtable();
		private int m_line = -1;

		public Contact()
		{
		}

		private string this[string name]
		{
			get { return m_fields.Contains(name) ? (string)m_fields[name] : ""; }
			set { m_fields[name] = value == null ? "" : value; }
		}

		public string FileAs
		{
			get
			{
				// As on the phone: the company names a contact that has no name of its own.
				string fileAs = this["FileAs"];
				return fileAs.Length > 0 ? fileAs : CompanyName;
			}
			set { this["FileAs"] = value; }
		}

		public string CompanyName { get { return this["CompanyName"]; } set { this["CompanyName"] = value; } }
		public string BusinessTelephoneNumber { get { return this["BusinessTelephoneNumber"]; } set { this["BusinessTelephoneNumber"] = value; } }
		public string HomeAddressStreet { get { return this["HomeAddressStreet"]; } set { this["HomeAddressStreet"] = value; } }
		public string HomeAddressCity { get { return this["HomeAddressCity"]; } set { this["HomeAddressCity"] = value; } }
		public string HomeAddressState { get { return this["HomeAddressState"]; } set { this["HomeAddressState"] = value; } }
		public string HomeAddressCountry { get { return this["HomeAddressCountry"]; } set { this["HomeAddressCountry"] = value; } }
		public string BusinessAddressStreet { get { return this["BusinessAddressStreet"]; } set { this["BusinessAddressStreet"] = value; } }
		public string BusinessAddressCity { get { return this["BusinessAddressCity"]; } set { this["BusinessAddressCity"] = value; } }
		public string BusinessAddressState { get { return this["BusinessAddressState"]; } set { this["BusinessAddressState"] = value; } }
		public string BusinessAddressCountry { get { return this["BusinessAddressCountry"]; } set { this["BusinessAddressCountry"] = value; } }
		public string BusinessAddressPostalCode { get { return this["BusinessAddressPostalCode"]; } set { this["BusinessAddressPostalCode"] = value; } }

		/// <summary>
		/// Writes the contact to the store: its own line of contacts.txt, added at the end the
		/// first time. Each line holds tab-separated Name=value fields.
		/// </summary>
		public void Update()
		{
			string path = Device.PathOf("contacts.txt");
			ArrayList lines = new ArrayList();
			if (File.Exists(path))
			{
				lines.AddRange(File.ReadAllLines(path));
			}
			StringBuilder line = new StringBuilder();
			foreach (DictionaryEntry field in m_fields)
			{
				if (line.Length > 0)
				{
					line.Append('\t');
				}
				line.Append(field.Key).Append('=').Append(((string)field.Value).Replace('\t', ' ').Replace('\n', ' '));
			}
			if (m_line < 0 || m_line >= lines.Count)
			{
				m_line = lines.Count;
				lines.Add(line.ToString());
			}
			else
			{
				lines[m_line] = line.ToString();
			}
			File.WriteAllLines(path, (string[])lines.ToArray(typeof(string)));
		}

		/// <summary>
		/// Every contact of the store, in the order they were added.
		/// </summary>
		internal static Contact[] ReadAll()
		{
			string path = Device.PathOf("contacts.txt");
			if (!File.Exists(path))
			{
				return new Contact[0];
			}
			string[] lines = File.ReadAllLines(path);
			Contact[] contacts = new Contact[lines.Length];
			for (int i = 0; i < lines.Length; i++)
			{
				contacts[i] = new Contact();
				contacts[i].m_line = i;
				foreach (string field in lines[i].Split('\t'))
				{
					int equals = field.IndexOf('=');
					if (equals > 0)
					{
						contacts[i].m_fields[field.Substring(0, equals)] = field.Substring(equals + 1);
					}
				}
			}
			return contacts;
		}
	}
}

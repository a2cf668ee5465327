using System;
using System.Collections;

namespace Microsoft.WindowsMobile.PocketOutlook
{
	/// <summary>
	/// The phone's Outlook store: its contacts and its one mail account.
	/// </summary>
	public class OutlookSession : IDisposable
	{
		private ContactFolder m_contacts = new ContactFolder();
		private EmailAccount[] m_emailAccounts = new EmailAccount[] { new EmailAccount("ActiveSync") };

		public OutlookSession()
		{
		}

		public ContactFolder Contacts
		{
			get { return m_contacts; }
		}

		public EmailAccount[] EmailAccounts
		{
			get { return m_emailAccounts; }
		}

		public void Dispose()
		{
			m_contacts = null;
		}
	}

	public class ContactFolder
	{
		private ContactCollection m_items = new ContactCollection();

		public ContactCollection Items
		{
			get { return m_items; }
		}
	}

	public class ContactCollection
	{
		/// <summary>
		/// Adds the contact to the store.
		/// </summary>
		public void Add(Contact contact)
		{
			contact.Update();
		}
	}

	public class EmailAccount
	{
		private string m_name;

		public EmailAccount(string name)
		{
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}
	}

	/// <summary>
	/// The phone's mail program.
	/// </summary>
	public class MessagingApplication
	{
		private MessagingApplication()
		{
		}

		/// <summary>
		/// Opens the compose form of the account's mail with the fields filled in: recorded in
		/// device.log on one line, the body's line breaks written as \n.
		/// </summary>
		public static void DisplayComposeForm(string accountName, string recipients, string subject, string body)
		{
			Device.Log("mail composed in " + accountName + " to " + (recipients == null ? "(nobody yet)" : recipients)
				+ ", subject: " + subject + ", body: " + body.TrimEnd('\n').Replace("\n", "\\n"));
		}
	}
}

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
	/// <summary>
	/// The interceptor's message store. PocketEarth only names it (an alias); it holds nothing.
	/// </summary>
	public class DataStore
	{
		private DataStore()
		{
		}
	}
}

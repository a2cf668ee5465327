namespace Microsoft.WindowsMobile.Telephony
{
	/// <summary>
	/// The phone's dialler. A call is recorded in device.log.
	/// </summary>
	public class Phone
	{
		public Phone()
		{
		}

		public void Talk(string phoneNumber)
		{
			Device.Log("number dialled: " + phoneNumber);
		}
	}
}

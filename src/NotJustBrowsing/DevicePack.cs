namespace NotJustBrowsing
{
	/// <summary>
	/// What DeviceStore serves: a browser, audio or video pack, each telling its DEVICE_TYPE.
	/// </summary>
	public abstract class DevicePack
	{
		public abstract DEVICE_TYPE GetDeviceType();
	}
}

namespace NotJustBrowsing
{
	/// <summary>
	/// The user's preferences; DeviceStore keeps them.
	/// </summary>
	public class Configurations
	{
	}
}

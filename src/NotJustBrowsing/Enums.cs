/*
 * Declares the enumerations shared across the namespace for browsing events, device kinds, last
 * actions, signals, directions and thumbnail images.
 */
namespace NotJustBrowsing
{
	public enum BROWSING_EVENT
	{
		/// <summary>
		/// Explicit values fix these codes at zero through five.
		/// </summary>
		BE_START = 0,
		BE_BUSY = 1,
		BE_COMPLETE = 2,
		BE_PROGRESS = 3,
		BE_INTERRUPT = 4,
		BE_ERROR = 5
	}

	public enum DEVICE_TYPE
	{
		DEV_NULL,
		BZR_GECKO,
		BZR_IE,
		AUD_WMP,
		VID_WMP
	}

	public enum LASTACTION
	{
		NOT_ENTERED,
		ENTERED,
		LEFT,
		CLICKED
	}

	public enum SIGNAL
	{
		SECURE,
		UNSECURE,
		NAV_ERR,
		NAV_CMP,
		GEN_ERR,
		RESET,
		BUSY,
		INTERRUPTED,
		POPUP_BLOCKED
	}
	
	public enum DIRECTION
	{
		FORWARD,
		BACKWARD
	}

	public enum TN_IMAGE{
		HEADING,
		SUBHEADING,
		CONTENTS,
		HOME,
		SELECTED
	}
}

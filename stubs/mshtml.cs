// Stand-in for MSHTML's interfaces (the mshtml interop assembly), which can't be had here: only the
// members that TPEngine2 calls. AxMOZILLACONTROLLib.AxMozillaBrowser's document answers them.
using System.Collections;

namespace mshtml
{
	public interface IHTMLDocument2
	{
		object all { get; }
		IHTMLElement body { get; }
		IHTMLElement createElement(string eTag);
	}

	public interface IHTMLElement
	{
		object getAttribute(string strAttributeName, int lFlags);
		string tagName { get; }
		string outerHTML { get; set; }
		string innerHTML { get; set; }
		object all { get; }
	}

	public interface IHTMLElementCollection : IEnumerable
	{
	}
}

// Stand-in for the Prime31 Etcetera plugin (EtceteraAndroid): plain stand-in of the device's web view.
using System;

namespace Prime31
{
	public class EtceteraAndroid
	{
		public static void showWebView(string url) {
			Console.WriteLine("[web] showing web view " + url);
		}
	}
}

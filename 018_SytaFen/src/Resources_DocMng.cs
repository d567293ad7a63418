using System.Drawing;

namespace DocMng.Properties
{
	/// <summary>
	/// Images of the document manager's menus. The check-mark art is not in the repository: a blank
	/// placeholder of the menu icon size stands in for it.
	/// </summary>
	internal static class Resources_DocMng
	{
		internal static Bitmap CheckImg
		{
			get { return new Bitmap(16, 16); }
		}
	}
}

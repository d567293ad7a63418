/*
 * COM-callable Initialize reports whether DTEManager.dte is set, calling DTEManager.FindDTEService
 * to look it up only while still null.
 */
using System;
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;



namespace SytaFen
{
	[ComVisible(true),
	Guid("FBFFF430-B567-42B3-A1F4-9987E08F2287")]
	public class DTEInit : IsaDTEInit
	{

		public bool Initialize()
		{
			if (DTEManager.dte != null)
				return true;
			
			DTEManager.FindDTEService(true);
			
			return DTEManager.dte == null ? false : true;
		}
	}
}

/*
 * Receives the COM update callback, which carries no arguments, for one subscription and calls the
 * stored delegate if one is set.
 */
namespace Microsoft.VisualStudio.CommandBars
{
	#pragma warning disable 108
	#pragma warning disable 618

	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _CommandBarsEvents_SinkHelper: _CommandBarsEvents
	{
		public _CommandBarsEvents_OnUpdateEventHandler m_OnUpdateDelegate;

		/// <summary>
		/// Set from Advise by the provider and passed to Unadvise on removal.
		/// </summary>
		public int m_dwCookie;

		public void OnUpdate()
		{
			if (m_OnUpdateDelegate != null )
				m_OnUpdateDelegate();
		}

		internal _CommandBarsEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnUpdateDelegate = null;
		}

	}

}

/*
 * Receives the COM change callback for one subscription and passes the combo box control on to the
 * stored delegate; a sink whose delegate is null ignores the call.
 */
namespace Microsoft.VisualStudio.CommandBars
{
	#pragma warning disable 108
	#pragma warning disable 618

	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _CommandBarComboBoxEvents_SinkHelper: _CommandBarComboBoxEvents
	{
		public _CommandBarComboBoxEvents_ChangeEventHandler m_ChangeDelegate;

		/// <summary>
		/// Cookie from Advise, which the provider uses to unadvise this sink.
		/// </summary>
		public int m_dwCookie;

		public void Change(CommandBarComboBox Ctrl)
		{
			if (m_ChangeDelegate != null )
				m_ChangeDelegate(Ctrl);
		}

		internal _CommandBarComboBoxEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ChangeDelegate = null;
		}

	}

}

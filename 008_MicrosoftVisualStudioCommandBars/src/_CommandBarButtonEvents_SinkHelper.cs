/*
 * Receives the COM click callback for one subscription and forwards it to the stored delegate.
 * Cancel is passed by reference, so the handler can set it and the caller sees the change.
 */
namespace Microsoft.VisualStudio.CommandBars
{
	#pragma warning disable 108
	#pragma warning disable 618

	/// <summary>
	/// With ClassInterfaceType.None, COM sees only the implemented event interface.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _CommandBarButtonEvents_SinkHelper: _CommandBarButtonEvents
	{
		public _CommandBarButtonEvents_ClickEventHandler m_ClickDelegate;

		/// <summary>
		/// Cookie returned by Advise; the event provider passes it to Unadvise when this sink is
		/// removed.
		/// </summary>
		public int m_dwCookie;

		public void Click(CommandBarButton commandbarbuttonArg, ref bool Cancel)
		{
			if (m_ClickDelegate != null )
				m_ClickDelegate(commandbarbuttonArg, ref Cancel);
		}

		internal _CommandBarButtonEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ClickDelegate = null;
		}

	}

}

/*
 * Forwards combo box change notifications from a COM object to .NET delegates, giving each added
 * handler its own sink on the object's connection point. Construction only keeps the container
 * reference. The first add runs Init to look up the connection point and create the sink list.
 * Remove unadvises the first sink whose delegate is equal to the one given, and drops the
 * connection point when no sinks remain. Both operations lock on the instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;

namespace Microsoft.VisualStudio.CommandBars
{
	#pragma warning disable 108
	#pragma warning disable 618

	//====================================================================================
	// This class implements the strongly typed event interface for the COM object.
	// It connects to the connection point and passes incoming calls to 
	// user defined delegates.
	//====================================================================================
	internal sealed partial class _CommandBarComboBoxEvents_EventProvider : _CommandBarComboBoxEvents_Event, IDisposable
	{
		// Private data members
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// One sink per added handler; null until the first add and after the last sink is removed.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;


		// Private helper methods
		private void Init()
		{
			IConnectionPoint tmp = null;

			Guid tmp_guid = new System.Guid(new byte[] 
			{
				121,
				70,
				252,
				185,
				146,
				186,
				222,
				68,
				130,
				75,
				177,
				252,
				124,
				115,
				157,
				135,
			});
			// Looks up the connection point for the event interface identified by the GUID.
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tmp);
			m_ConnectionPoint = tmp;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}


		// Constructor
		public _CommandBarComboBoxEvents_EventProvider(Object pContainer)
		{
			// Throws InvalidCastException if the object is not a connection point container;
			// subscribing waits for the first add.
			m_ConnectionPointContainer = (IConnectionPointContainer)pContainer;
		}


		#region _DispEvents Members

 		public void add_Change(_CommandBarComboBoxEvents_ChangeEventHandler value)
		{
  			lock(this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}

				_CommandBarComboBoxEvents_SinkHelper eventSink = new _CommandBarComboBoxEvents_SinkHelper();
				int tmp = 0;

				// Registers the sink and receives the cookie that later identifies it to Unadvise.
				m_ConnectionPoint.Advise(eventSink, out tmp);

				eventSink.m_dwCookie = tmp;
				eventSink.m_ChangeDelegate = value; 
				m_aEventSinkHelpers.Add(eventSink);
			}
		}

		public void remove_Change(_CommandBarComboBoxEvents_ChangeEventHandler value)
		{
  			lock(this)
			{
				// A null list means nothing is subscribed, so the remove is a no-op.
				if (m_aEventSinkHelpers != null)
				{
					int eventCount = m_aEventSinkHelpers.Count;
					for (int i = 0; i < eventCount; i++)
					{
						_CommandBarComboBoxEvents_SinkHelper eventSink = (_CommandBarComboBoxEvents_SinkHelper)(m_aEventSinkHelpers[i]);
						// Only the first matching sink is removed, so a handler added twice must
						// be removed twice.
						if ((eventSink.m_ChangeDelegate != null) && (eventSink.m_ChangeDelegate.Equals(value)))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);

							// eventCount was read before RemoveAt, so a value of 1 means the list
							// is now empty. The connection point is then released and both fields
							// are cleared, so a later add starts over through Init.
							if (eventCount <= 1)
							{
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Runs Finalize directly and then suppresses the garbage collector's own finalizer
			// call.
			this.Finalize();
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}

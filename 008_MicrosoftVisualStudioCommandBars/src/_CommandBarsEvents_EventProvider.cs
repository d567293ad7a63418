/*
 * Forwards command bar update notifications from a COM object to .NET delegates through the
 * object's connection point, with one sink per added handler. The constructor just keeps the
 * container. The first add runs Init to find the connection point and start the sink list. Remove
 * unadvises the first sink holding an equal delegate, and releases the connection point after the
 * last sink goes. Add and remove lock on the instance.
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
	internal sealed partial class _CommandBarsEvents_EventProvider : _CommandBarsEvents_Event, IDisposable
	{
		// Private data members
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Sinks in add order; null while no handler is subscribed.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;


		// Private helper methods
		private void Init()
		{
			IConnectionPoint tmp = null;

			Guid tmp_guid = new System.Guid(new byte[] 
			{
				104,
				233,
				18,
				219,
				200,
				202,
				220,
				78,
				175,
				138,
				144,
				158,
				146,
				34,
				225,
				50,
			});
			// Requests the connection point for the event interface whose GUID is built above.
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tmp);
			m_ConnectionPoint = tmp;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}


		// Constructor
		public _CommandBarsEvents_EventProvider(Object pContainer)
		{
			// An object that does not implement IConnectionPointContainer fails here with
			// InvalidCastException.
			m_ConnectionPointContainer = (IConnectionPointContainer)pContainer;
		}


		#region _dispCommandBarsEvents Members

 		public void add_OnUpdate(_CommandBarsEvents_OnUpdateEventHandler value)
		{
  			lock(this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}

				_CommandBarsEvents_SinkHelper eventSink = new _CommandBarsEvents_SinkHelper();
				int tmp = 0;

				// The cookie from Advise is kept on the sink so that remove can unadvise it.
				m_ConnectionPoint.Advise(eventSink, out tmp);

				eventSink.m_dwCookie = tmp;
				eventSink.m_OnUpdateDelegate = value; 
				m_aEventSinkHelpers.Add(eventSink);
			}
		}

		public void remove_OnUpdate(_CommandBarsEvents_OnUpdateEventHandler value)
		{
  			lock(this)
			{
				if (m_aEventSinkHelpers != null)
				{
					int eventCount = m_aEventSinkHelpers.Count;
					// The loop bound is fixed before removal, which is sound only because the loop
					// breaks right after the single RemoveAt.
					for (int i = 0; i < eventCount; i++)
					{
						_CommandBarsEvents_SinkHelper eventSink = (_CommandBarsEvents_SinkHelper)(m_aEventSinkHelpers[i]);
						if ((eventSink.m_OnUpdateDelegate != null) && (eventSink.m_OnUpdateDelegate.Equals(value)))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);

							// Since eventCount predates RemoveAt, 1 means no sinks remain. For
							// example, removing the only handler releases the connection point and
							// nulls both fields.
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
			// Invokes Finalize directly, then tells the garbage collector not to finalize this
			// object again.
			this.Finalize();
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}

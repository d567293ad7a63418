/*
 * Forwards click notifications from a COM object to .NET delegates by subscribing one sink object
 * per added handler to the object's connection point. The constructor only stores the container.
 * The first add call runs Init, which looks up the connection point and creates the sink list, so
 * both stay null until then. Each add advises a new sink and keeps its cookie. Remove finds the
 * first sink holding an equal delegate, unadvises it by that cookie, and releases the connection
 * point once the last sink is gone. Add and remove both lock on the instance.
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
	internal sealed partial class _CommandBarButtonEvents_EventProvider : _CommandBarButtonEvents_Event, IDisposable
	{
		// Private data members
		private IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Holds one sink per added handler, in add order; it is null before the first add and
		/// again after the last remove.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;


		// Private helper methods
		private void Init()
		{
			IConnectionPoint tmp = null;

			Guid tmp_guid = new System.Guid(new byte[] 
			{
				52,
				183,
				107,
				91,
				125,
				252,
				114,
				67,
				166,
				125,
				13,
				122,
				33,
				42,
				152,
				247,
			});
			// Asks the container for the connection point of the event interface named by the
			// GUID.
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out tmp);
			m_ConnectionPoint = tmp;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}


		// Constructor
		public _CommandBarButtonEvents_EventProvider(Object pContainer)
		{
			// The cast throws InvalidCastException if the object does not implement
			// IConnectionPointContainer; no connection is made until the first handler is added.
			m_ConnectionPointContainer = (IConnectionPointContainer)pContainer;
		}


		#region _DispEvents Members

 		public void add_Click(_CommandBarButtonEvents_ClickEventHandler value)
		{
  			lock(this)
			{
				if (m_ConnectionPoint == null)
				{
					Init();
				}

				_CommandBarButtonEvents_SinkHelper eventSink = new _CommandBarButtonEvents_SinkHelper();
				int tmp = 0;

				// Advise returns the cookie that Unadvise needs later, so it is stored on the
				// sink.
				m_ConnectionPoint.Advise(eventSink, out tmp);

				eventSink.m_dwCookie = tmp;
				eventSink.m_ClickDelegate = value; 
				m_aEventSinkHelpers.Add(eventSink);
			}
		}

		public void remove_Click(_CommandBarButtonEvents_ClickEventHandler value)
		{
  			lock(this)
			{
				// A remove before any add, or after the last one, finds a null list and does
				// nothing.
				if (m_aEventSinkHelpers != null)
				{
					int eventCount = m_aEventSinkHelpers.Count;
					for (int i = 0; i < eventCount; i++)
					{
						_CommandBarButtonEvents_SinkHelper eventSink = (_CommandBarButtonEvents_SinkHelper)(m_aEventSinkHelpers[i]);
						if ((eventSink.m_ClickDelegate != null) && (eventSink.m_ClickDelegate.Equals(value)))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(eventSink.m_dwCookie);

							// eventCount is the count before RemoveAt, so 1 means this was the
							// last sink. For example, with two handlers the first remove keeps the
							// connection, while the second releases it and resets both fields, so
							// the next add runs Init again.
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
			// Calls Finalize directly, then stops the garbage collector from calling the finalizer
			// again.
			this.Finalize();
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}

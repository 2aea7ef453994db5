/*
 * Connects .NET handlers for three COM events (Registration, Transference and InvalidDate) to a
 * COM object's connection point. The constructor keeps the object as a connection point container.
 * The first handler added looks up the connection point and creates the helper list. Each added
 * handler gets its own sink helper, advised on the connection point under its own cookie. Removing
 * a handler unadvises the first helper holding an equal delegate for that event, and removing the
 * last helper releases the connection point so the next add starts over. Every add and remove
 * accessor locks on the instance, so they take turns using the shared connection point and list.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Runtime.Versioning;

namespace LanvoVan
{
    internal sealed partial class __SoftLock_EventProvider : __SoftLock_Event, IDisposable
    {
        /// <summary>
        /// Set only by the constructor; Init needs it to find the connection point, so it must be
        /// non-null before any handler is added.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink helper per added handler, across all three events; null both before the first
        /// add and after the last helper is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no subscription is active; each add accessor tests it to decide whether Init
        /// must run first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Lazily resolves the event interface's connection point and starts an empty helper list;
        /// run only from an add accessor while the instance lock is held.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint TempConnectionPoint = null;
            // Identifies the event interface whose connection point is requested; the bytes follow
            // the Guid(byte[]) constructor's layout.
            System.Guid iid = new System.Guid(new byte[] { 0xcc, 0x7e, 0x70, 0xa7, 5, 0xb0, 0x2d, 0x42, 170, 0x39, 0x8a, 180, 0xe3, 0x5d, 0xf9, 0xa6 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out TempConnectionPoint);
            this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint) TempConnectionPoint;
            // Creating the list here rather than in the constructor ties its lifetime to the
            // connection point: both are null together or set together.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        public event __SoftLock_RegistrationEventHandler Registration
        {
            add
            {
                bool lockTaken = false;
                try
                {
                    // The lock also covers Init, so two threads adding the first handler at once
                    // cannot both create a connection point.
                    Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    // A fresh helper per add means adding the same delegate twice yields two
                    // helpers and two cookies, and needs two removes.
                    __SoftLock_SinkHelper item = new __SoftLock_SinkHelper();
                    int pdwCookie = 0;
                    // The cookie returned here is the only handle for later undoing this
                    // subscription, so it is stored on the helper.
                    this.m_ConnectionPoint.Advise(item, out pdwCookie);
                    item.m_dwCookie = pdwCookie;
                    // Only this event's delegate field is set; the helper's fields for the other
                    // two events stay null, which is how each remove accessor skips helpers that
                    // belong to other events.
                    item.m_RegistrationDelegate = value;
                    this.m_aEventSinkHelpers.Add(item);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
            remove
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // Removing before any add, or after the last helper went, finds a null list
                    // and does nothing.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        // Count is read before RemoveAt and not updated, so the test below checks
                        // whether the list held exactly one helper before this removal.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            while (true)
                            {
                                __SoftLock_SinkHelper helper = (__SoftLock_SinkHelper) this.m_aEventSinkHelpers[index];
                                // Delegate equality picks the first matching helper only; an
                                // unmatched delegate leaves everything unchanged. Example:
                                // Registration A then Transference B gives helpers [A, B];
                                // removing A matches index 0, count is 2, so the connection point
                                // is kept.
                                if ((helper.m_RegistrationDelegate != null) && helper.m_RegistrationDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    // Unadvise runs after the helper leaves the list, using the
                                    // cookie saved when it was added.
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // Continuing the example, removing B afterwards sees count 1,
                                    // so the connection point is released and both fields go null,
                                    // and a later add calls Init again.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    // Break right after removal, because the index and cached
                                    // count no longer match the shortened list.
                                    break;
                                }
                                index++;
                                if (index >= count)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
        }

        /// <summary>
        /// Same add and remove pattern as Registration, but stores and matches the delegate in the
        /// Transference field of the helper.
        /// </summary>
        public event __SoftLock_TransferenceEventHandler Transference
        {
            add
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    __SoftLock_SinkHelper item = new __SoftLock_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise(item, out pdwCookie);
                    item.m_dwCookie = pdwCookie;
                    item.m_TransferenceDelegate = value;
                    this.m_aEventSinkHelpers.Add(item);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
            remove
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            while (true)
                            {
                                __SoftLock_SinkHelper helper = (__SoftLock_SinkHelper) this.m_aEventSinkHelpers[index];
                                if ((helper.m_TransferenceDelegate != null) && helper.m_TransferenceDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                                if (index >= count)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
        }

        /// <summary>
        /// Same add and remove pattern as Registration, but stores and matches the delegate in the
        /// InvalidDate field of the helper.
        /// </summary>
        public event __SoftLock_InvalidDateEventHandler InvalidDate
        {
            add
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    __SoftLock_SinkHelper item = new __SoftLock_SinkHelper();
                    int pdwCookie = 0;
                    this.m_ConnectionPoint.Advise(item, out pdwCookie);
                    item.m_dwCookie = pdwCookie;
                    item.m_InvalidDateDelegate = value;
                    this.m_aEventSinkHelpers.Add(item);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
            remove
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            while (true)
                            {
                                __SoftLock_SinkHelper helper = (__SoftLock_SinkHelper) this.m_aEventSinkHelpers[index];
                                if ((helper.m_InvalidDateDelegate != null) && helper.m_InvalidDateDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                                if (index >= count)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException at construction if the object does not implement
        /// IConnectionPointContainer.
        /// </summary>
        public __SoftLock_EventProvider(object RCWITypeInfo)
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) RCWITypeInfo;
        }

        public void Dispose()
        {
            // Looking up object.Finalize by reflection and invoking it dispatches virtually, so
            // this instance's own finalizer override runs, if it has one.
            typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
            // Finalization is suppressed after the explicit call, so the garbage collector does
            // not run the finalizer a second time.
            GC.SuppressFinalize(this);
        }
    }
}

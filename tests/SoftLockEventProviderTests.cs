/*
 * Checks the licence component's event provider against a fake that stands in for both the
 * connection point container and its connection point. The fake records which interface GUID was
 * requested, gives each advised sink a cookie counting up from 100, and fires calls on every
 * stored sink. The test adds two handlers, fires events, then removes handlers. It asserts that
 * only matching handlers run and that removal unadvises only the cookie of a handler that was
 * actually added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using LanvoVan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the licence component's event provider as COM interop does, through a fake
    /// connection point container.
    /// </summary>
    public class SoftLockEventProviderTests
    {
        /// <summary>
        /// FindConnectionPoint and GetConnectionPointContainer both return this same object, so one
        /// instance serves as the container and as the point.
        /// </summary>
        private class FakeConnectionPoint : IConnectionPointContainer, IConnectionPoint
        {
            public readonly Dictionary<int, object> m_Sinks = new Dictionary<int, object>();
            public readonly List<int> m_Unadvised = new List<int>();
            public Guid m_AskedFor;
            /// <summary>
            /// The first Advise gets cookie 100 and the second gets 101, which is what the test
            /// asserts after adding two handlers.
            /// </summary>
            private int m_NextCookie = 100;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { m_AskedFor = riid; ppCP = this; }
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = m_NextCookie++; m_Sinks.Add(pdwCookie, pUnkSink); }
            public void Unadvise(int dwCookie) { m_Unadvised.Add(dwCookie); m_Sinks.Remove(dwCookie); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotImplementedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }

            public void Fire(Action<__SoftLock> call)
            {
                // Iterates over a copy of the sinks, so a call that unadvises during firing does
                // not change the dictionary being enumerated.
                foreach (object sink in new List<object>(m_Sinks.Values))
                {
                    // The cast throws if an advised sink does not implement __SoftLock.
                    call((__SoftLock)sink);
                }
            }
        }

        [Fact]
        public void HandlersAreAdvisedFiredAndUnadvisedByTheirOwnCookie()
        {
            FakeConnectionPoint component = new FakeConnectionPoint();
            __SoftLock_Event events = new __SoftLock_EventProvider(component);
            int registrations = 0, transferences = 0;
            __SoftLock_RegistrationEventHandler onRegistration = () => registrations++;
            __SoftLock_TransferenceEventHandler onTransference = () => transferences++;
            events.Registration += onRegistration;
            events.Transference += onTransference;

            Assert.Equal(typeof(__SoftLock).GUID, component.m_AskedFor);
            Assert.Equal(new[] { 100, 101 }, component.m_Sinks.Keys);
            component.Fire(sink => sink.Registration());
            component.Fire(sink => sink.Transference());
            component.Fire(sink => sink.Transference());
            // No InvalidDate handler was added, so the counts below stay at 1 and 2.
            component.Fire(sink => sink.InvalidDate());
            Assert.Equal(1, registrations);
            Assert.Equal(2, transferences);

            // These are new delegate instances that were never added, so removing them must not
            // unadvise any cookie.
            events.InvalidDate -= () => { };
            events.Registration -= () => registrations++;
            Assert.Empty(component.m_Unadvised);

            // Removing the added Registration handler unadvises only cookie 100. Afterwards,
            // firing Registration leaves the count at 1, while the Transference sink at cookie 101
            // still raises that count from 2 to 3.
            events.Registration -= onRegistration;
            Assert.Equal(new[] { 100 }, component.m_Unadvised);
            component.Fire(sink => sink.Registration());
            component.Fire(sink => sink.Transference());
            Assert.Equal(1, registrations);
            Assert.Equal(3, transferences);
        }
    }
}

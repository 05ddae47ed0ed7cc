/*
 * Checks the number matching of Contact and the meaning MAPIErrorCode gives to COM error codes. It
 * also checks the sequence of CallInfo objects that TapiMonitor reports for one simulated call.
 * The TapiMonitor test uses the AddIn collection for the lines the fixture registers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JulMar.Atapi;
using Xunit;

namespace DALTEDOR.Plugin.Tests
{
    public class ContactRuleTests
    {
        [Fact]
        public void ContainsPhoneNumberIgnoresSpacesOnlyAndRejectsEmptyNumbers()
        {
            Contact contact = new Contact("E1", "S1");
            contact.HomeFaxNumber = "+49 30 123";

            // Spaces are ignored on both sides, so "+4930 123" matches "+49 30 123"; a dash or a
            // missing "+" is not treated as equal.
            Assert.True(contact.ContainsPhoneNumber("+4930 123"));
            Assert.False(contact.ContainsPhoneNumber("030-123"));
            Assert.False(contact.ContainsPhoneNumber(""));
            Assert.False(contact.ContainsPhoneNumber(null));
        }
    }

    public class MAPIErrorCodeTests
    {
        [Fact]
        public void KnownCodesKeepTheirMeaningAfterTheMaskAndOthersAreUnknown()
        {
            // The raw HRESULT is expected to map to MAPI_E_NOT_FOUND once MAPIErrorCode masks it.
            MAPIErrorCode notFound = new MAPIErrorCode(new COMException("", unchecked((int)0x8FF4010F)));
            Assert.Equal(MAPIErrorCode.MAPI_E_NOT_FOUND, notFound.Code);
            Assert.True(notFound.ObjectNotFound);
            Assert.Equal("Mapi object not found", notFound.Message);

            MAPIErrorCode deleted = new MAPIErrorCode(new COMException("", unchecked((int)MAPIErrorCode.MAPI_E_OBJECT_DELETED)));
            Assert.True(deleted.ObjectWasDeleted);
            Assert.False(deleted.ObjectNotFound);

            // A code outside the known set is reported as unknown, with its value printed in
            // hexadecimal.
            MAPIErrorCode unknown = new MAPIErrorCode(new COMException("", unchecked((int)0x80040001)));
            Assert.Equal("Code = 0x80040001, Message = Unknown error", unknown.ToString());
        }
    }

    [Collection("AddIn")]
    public class TapiMonitorTests
    {
        [Fact]
        public void OfferingSetsIncomingConnectedSetsWasConnectedAndIdleDropsTheCall()
        {
            List<CallInfo> seen = new List<CallInfo>();
            TapiMonitor monitor = new TapiMonitor();
            // Initialize is called before StartMonitoring, and the handler is attached before
            // monitoring starts so the first event is not missed.
            monitor.Initialize();
            monitor.CallChangedState += callInfo => seen.Add(callInfo);
            monitor.StartMonitoring();
            try
            {
                TapiCall call = TapiManager.Ring(AddInFixture.OmegaLine, "602333444");
                call.ChangeState(CallState.Connected);
                call.ChangeState(CallState.Idle);
                // A call that is Connected after it went Idle is expected to be reported as a new
                // call.
                call.ChangeState(CallState.Connected);
            }
            finally
            {
                monitor.StopMonitoring();
                monitor.Finalize();
            }

            Assert.Equal(4, seen.Count);
            Assert.True(seen[0].Incoming);
            // Ringing, connecting and going idle reuse one CallInfo, which is marked WasConnected;
            // the fourth event carries a new CallInfo that is not incoming.
            Assert.Same(seen[0], seen[2]);
            Assert.True(seen[2].WasConnected);
            Assert.NotSame(seen[2], seen[3]);
            Assert.False(seen[3].Incoming);
        }
    }
}

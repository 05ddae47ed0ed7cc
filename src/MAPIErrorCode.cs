/*
 * Turns a COMException's error code into a masked numeric code and a short text message, with
 * checks for the "object deleted" and "not found" cases. It uses the fixed codes declared below,
 * and any code not listed gets a generic message.
 */
using System;
using System.Runtime.InteropServices;

namespace DALTEDOR.Plugin
{
    public class MAPIErrorCode
    {
        public const UInt32 MAPI_E_OBJECT_DELETED = 0x8004010A;
        public const UInt32 MAPI_E_NOT_FOUND = 0x8004010F;
        public const UInt32 DISP_E_EXCEPTION = 0x80020009;
        public const UInt32 MAPI_E_FAILNOPROVIDER = 0x8004011D;
        public const UInt32 MAPI_E_NETWORK_ERROR = 0x80040115;
        public const UInt32 MAPI_E_NO_ACCESS = 0x80070005;
        public const UInt32 RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        public const UInt32 MAPI_E_CALL_FAILED = 0x80004005;

        private UInt32 m_code;
        private String m_message = String.Empty;

        public MAPIErrorCode(COMException ex)
        {
            // The mask keeps bit 31 and bits 0–19 and clears bits 20–30. For example, 0x8014010F
            // becomes 0x8004010F, so codes that differ only in bits 20–30 map to the same
            // constant.
            UInt32 lowerMask = 0x800FFFFF;
            // ErrorCode is a signed int, and casting it to UInt32 in the default unchecked context
            // keeps the bit pattern. A negative HRESULT therefore becomes a value of 0x80000000 or
            // above instead of throwing.
            m_code = (lowerMask) & (UInt32)ex.ErrorCode;

            switch (m_code)
            {
                case MAPI_E_NETWORK_ERROR:
                    m_message = "Network error";
                    break;
                case MAPI_E_NO_ACCESS:
                    m_message = "Access denied";
                    break;
                case MAPI_E_FAILNOPROVIDER:
                    m_message = "No provider";
                    break;
                case MAPI_E_NOT_FOUND:
                    m_message = "Mapi object not found";
                    break;
                case MAPI_E_OBJECT_DELETED:
                    m_message = "Mapi object was deleted";
                    break;
                case DISP_E_EXCEPTION:
                    m_message = "Disp. exception";
                    break;
                case RPC_E_SERVERCALL_RETRYLATER:
                    m_message = "Server is not responding. Retry later.";
                    break;
                case MAPI_E_CALL_FAILED:
                    m_message = "Mapi call failed.";
                    break;
                // For an unlisted code the message is generic, but Code still keeps the masked
                // value for logging or further checks.
                default:
                    m_message = "Unknown error";
                    break;
            }
        }

        public UInt32 Code
        {
            get { return m_code; }
        }

        public String Message
        {
            get { return m_message; }
        }

        /// <summary>
        /// This compares the masked code, so any error code that differs from the constant only in
        /// bits 20–30 also counts as deleted. The same holds for ObjectNotFound.
        /// </summary>
        public bool ObjectWasDeleted
        {
            get
            {
                return m_code == MAPI_E_OBJECT_DELETED;
            }
        }

        public bool ObjectNotFound
        {
            get
            {
                return m_code == MAPI_E_NOT_FOUND;
            }
        }

        public override String ToString()
        {
            // The code is printed in uppercase hexadecimal, for example "Code = 0x8004010F,
            // Message = Mapi object not found".
            return String.Format("Code = 0x{0:X}, Message = {1}", m_code, m_message);
        }
    }
}

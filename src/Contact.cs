/*
 * Keeps a contact's names and its eighteen phone and fax numbers, copied from an Outlook
 * ContactItem by UpdateContact, and answers whether a given number belongs to the contact. The
 * entry and store IDs are fixed at construction, and the entry ID decides whether an Outlook item
 * may update the contact. Every text field starts empty and its setter ignores null, so none of
 * them is ever null. Because of that, the number comparison can call string methods on the fields
 * directly. Matching removes spaces and then needs an exact, case-sensitive match.
 */
using System;

using log4net;
using System.Reflection;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace DALTEDOR.Plugin
{
    public class Contact
    {
        /// <summary>
        /// Static and assigned again in every constructor; it is set from the start, because the
        /// static UpdateContact logs through it even before the first Contact is built.
        /// </summary>
        private static ILog s_logger = log4net.LogManager.GetLogger(typeof(Contact));
        /// <summary>
        /// UpdateContact compares this with the Outlook item's EntryID and refuses items that don't
        /// match, so this value is what ties the cache to one Outlook contact.
        /// </summary>
        private readonly string m_entryId;
        /// <summary>
        /// This is stored next to the entry ID but plays no part in matching in the code here.
        /// </summary>
        private readonly string m_storeId;

        public Contact(string entryId, string storeId)
        {
            s_logger = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
            if (s_logger.IsDebugEnabled)
                s_logger.Debug("Constructor");
            m_entryId = entryId;
            m_storeId = storeId;
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("EntryId: {0}", m_entryId);
        }

        public string EntryId
        {
            get { return m_entryId; }
        }

        public string StoreId
        {
            get { return m_storeId; }
        }

        /// <summary>
        /// Every name and number field follows this pattern: it starts as String.Empty and its
        /// setter drops null. A field therefore never becomes null, which CompareNumbers relies on
        /// when it calls Replace on the stored number.
        /// </summary>
        private volatile string m_firstName = String.Empty;
        public string FirstName
        {
            get
            {
                return m_firstName;
            }
            set
            {
                // A null value leaves the previous value in place rather than clearing it, so a
                // field that Outlook returns as null keeps whatever the contact held before.
                if (value != null)
                    m_firstName = value;
            }
        }

        private volatile string m_middleName = String.Empty;
        public string MiddleName
        {
            get
            {
                return m_middleName;
            }
            set
            {
                if (value != null)
                    m_middleName = value;
            }
        }

        private volatile string m_lastName = String.Empty;
        public string LastName
        {
            get
            {
                return m_lastName;
            }
            set
            {
                if (value != null)
                    m_lastName = value;
            }
        }

        private volatile string m_fullName = String.Empty;
        public string FullName
        {
            get
            {
                return m_fullName;
            }
            set
            {
                if (value != null)
                    m_fullName = value;
            }
        }

        private volatile string m_title = String.Empty;
        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                if (value != null)
                    m_title = value;
            }
        }

        /// <summary>
        /// This is the first of the eighteen number fields. ContainsPhoneNumber checks all
        /// eighteen, including the fax, telex and TTY/TDD ones.
        /// </summary>
        private volatile string m_assistantTelephoneNumber = String.Empty;
        public string AssistantTelephoneNumber
        {
            get
            {
                return m_assistantTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_assistantTelephoneNumber = value;
            }
        }

        private volatile string m_business2TelephoneNumber = String.Empty;
        public string Business2TelephoneNumber
        {
            get
            {
                return m_business2TelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_business2TelephoneNumber = value;
            }
        }

        private volatile string m_businessFaxNumber = String.Empty;
        public string BusinessFaxNumber
        {
            get
            {
                return m_businessFaxNumber;
            }
            set
            {
                if (value != null)
                    m_businessFaxNumber = value;
            }
        }

        private volatile string m_businessTelephoneNumber = String.Empty;
        public string BusinessTelephoneNumber
        {
            get
            {
                return m_businessTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_businessTelephoneNumber = value;
            }
        }

        private volatile string m_callbackTelephoneNumber = String.Empty;
        public string CallbackTelephoneNumber
        {
            get
            {
                return m_callbackTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_callbackTelephoneNumber = value;
            }
        }

        private volatile string m_carTelephoneNumber = String.Empty;
        public string CarTelephoneNumber
        {
            get
            {
                return m_carTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_carTelephoneNumber = value;
            }
        }

        private volatile string m_companyMainTelephoneNumber = String.Empty;
        public string CompanyMainTelephoneNumber
        {
            get
            {
                return m_companyMainTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_companyMainTelephoneNumber = value;
            }
        }

        private volatile string m_home2TelephoneNumber = String.Empty;
        public string Home2TelephoneNumber
        {
            get
            {
                return m_home2TelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_home2TelephoneNumber = value;
            }
        }

        private volatile string m_homeFaxNumber = String.Empty;
        public string HomeFaxNumber
        {
            get
            {
                return m_homeFaxNumber;
            }
            set
            {
                if (value != null)
                    m_homeFaxNumber = value;
            }
        }

        private volatile string m_homeTelephoneNumber = String.Empty;
        public string HomeTelephoneNumber
        {
            get
            {
                return m_homeTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_homeTelephoneNumber = value;
            }
        }

        private volatile string m_iSDNNumber = String.Empty;
        public string ISDNNumber
        {
            get
            {
                return m_iSDNNumber;
            }
            set
            {
                if (value != null)
                    m_iSDNNumber = value;
            }
        }

        private volatile string m_mobileTelephoneNumber = String.Empty;
        public string MobileTelephoneNumber
        {
            get
            {
                return m_mobileTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_mobileTelephoneNumber = value;
            }
        }

        private volatile string m_otherFaxNumber = String.Empty;
        public string OtherFaxNumber
        {
            get
            {
                return m_otherFaxNumber;
            }
            set
            {
                if (value != null)
                    m_otherFaxNumber = value;
            }
        }

        private volatile string m_otherTelephoneNumber = String.Empty;
        public string OtherTelephoneNumber
        {
            get
            {
                return m_otherTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_otherTelephoneNumber = value;
            }
        }

        private volatile string m_primaryTelephoneNumber = String.Empty;
        public string PrimaryTelephoneNumber
        {
            get
            {
                return m_primaryTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_primaryTelephoneNumber = value;
            }
        }

        private volatile string m_radioTelephoneNumber = String.Empty;
        public string RadioTelephoneNumber
        {
            get
            {
                return m_radioTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_radioTelephoneNumber = value;
            }
        }

        private volatile string m_telexNumber = String.Empty;
        public string TelexNumber
        {
            get
            {
                return m_telexNumber;
            }
            set
            {
                if (value != null)
                    m_telexNumber = value;
            }
        }

        private volatile string m_tTYTDDTelephoneNumber = String.Empty;
        public string TTYTDDTelephoneNumber
        {
            get
            {
                return m_tTYTDDTelephoneNumber;
            }
            set
            {
                if (value != null)
                    m_tTYTDDTelephoneNumber = value;
            }
        }

        /// <summary>
        /// Returns true when any stored number equals phoneNumber once spaces are removed from
        /// both. For example, a stored "030 1234 567" matches "0301234567", but "+49301234567" does
        /// not, because only spaces are removed and no other prefix or separator is handled.
        /// </summary>
        public bool ContainsPhoneNumber(string phoneNumber)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("ContainsPhoneNumber: phoneNumber = {0}", phoneNumber);
            bool result = false;
            try
            {
                // This guard matters because fields default to empty. Without it, an empty caller
                // number would match any contact that has at least one blank number field.
                if (String.IsNullOrEmpty(phoneNumber))
                {
                    if (s_logger.IsDebugEnabled)
                        s_logger.Debug("ContainsPhoneNumber: phoneNumber is null or empty.");
                    result = false;
                }
                else
                {
                    // The mobile number is tested first, and || stops at the first match. The
                    // order changes only which comparisons run and get logged, never the result.
                    result = ((CompareNumbers(m_mobileTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_assistantTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_business2TelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_businessFaxNumber, phoneNumber) ||
                        CompareNumbers(m_businessTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_callbackTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_carTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_companyMainTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_home2TelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_homeFaxNumber, phoneNumber) ||
                        CompareNumbers(m_homeTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_iSDNNumber, phoneNumber) ||
                        CompareNumbers(m_otherFaxNumber, phoneNumber) ||
                        CompareNumbers(m_otherTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_primaryTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_radioTelephoneNumber, phoneNumber) ||
                        CompareNumbers(m_telexNumber, phoneNumber) ||
                        CompareNumbers(m_tTYTDDTelephoneNumber, phoneNumber)));

                    if (s_logger.IsDebugEnabled)
                        s_logger.DebugFormat("ContainsPhoneNumber: phoneNumber = {0}, result = {1}", phoneNumber, result);
                }
            }
            catch (Exception ex)
            {
                // Any unexpected failure is logged and reported as no match, so a caller cannot
                // tell an error apart from a contact that doesn't have the number.
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Removes only space characters (not dashes, dots, tabs or parentheses) and then compares
        /// with String.Equals, which is ordinal. For example, "(030) 123" and "030 123" become
        /// "(030)123" and "030123", which are not equal.
        /// </summary>
        private bool CompareNumbers(string number1, string number2)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("CompareNumbers: number1 = {0}, number2 = {1}", number1, number2);
            bool result = false;
            try
            {
                // A null number1 or number2 would throw here. The exception is caught below and
                // leaves result false, but the non-null setters and the caller's empty check keep
                // both values non-null.
                number1 = number1.Replace(" ", "");
                number2 = number2.Replace(" ", "");
                result = number1.Equals(number2);
            }
            catch (Exception ex)
            {
                if (s_logger.IsErrorEnabled)
                    s_logger.Error(ex);
            }
            // After a caught exception, this log line shows whatever values the arguments held at
            // the point of failure.
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("CompareNumbers: number1 = {0}, number2 = {1}, equal = {2}", number1, number2, result);
            return result;
        }

        /// <summary>
        /// Copies the names and all eighteen numbers from the Outlook item into the contact. This
        /// happens only when both are non-null and their entry IDs are equal; otherwise the call
        /// silently changes nothing. The store ID is not compared.
        /// </summary>
        public static void UpdateContact(Contact contact, Outlook.ContactItem item)
        {
            if (s_logger.IsDebugEnabled)
                s_logger.DebugFormat("Updatecontact: contact.EntryId = {0}", contact != null ? contact.EntryId : null);

            if (contact == null)
                return;

            if (item == null)
                return;

            // On strings, != compares values, so an item with a different entry ID is treated as
            // another contact and nothing is copied.
            if (contact.EntryId != item.EntryID)
                return;

            // Each item property is read through COM interop. No try block surrounds these reads,
            // so an exception from one propagates to the caller and leaves the contact partly
            // updated.
            contact.FirstName = item.FirstName;
            contact.MiddleName = item.MiddleName;
            contact.LastName = item.LastName;
            contact.FullName = item.FullName;
            contact.Title = item.Title;

            // A number that Outlook returns as null leaves the old cached number in place, because
            // of the setters' null check, so numbers are never cleared by an update.
            contact.AssistantTelephoneNumber = item.AssistantTelephoneNumber;
            contact.Business2TelephoneNumber = item.Business2TelephoneNumber;
            contact.BusinessFaxNumber = item.BusinessFaxNumber;
            contact.BusinessTelephoneNumber = item.BusinessTelephoneNumber;
            contact.CallbackTelephoneNumber = item.CallbackTelephoneNumber;
            contact.CarTelephoneNumber = item.CarTelephoneNumber;
            contact.CompanyMainTelephoneNumber = item.CompanyMainTelephoneNumber;
            contact.Home2TelephoneNumber = item.Home2TelephoneNumber;
            contact.HomeFaxNumber = item.HomeFaxNumber;
            contact.HomeTelephoneNumber = item.HomeTelephoneNumber;
            contact.ISDNNumber = item.ISDNNumber;
            contact.MobileTelephoneNumber = item.MobileTelephoneNumber;
            contact.OtherFaxNumber = item.OtherFaxNumber;
            contact.OtherTelephoneNumber = item.OtherTelephoneNumber;
            contact.PrimaryTelephoneNumber = item.PrimaryTelephoneNumber;
            contact.RadioTelephoneNumber = item.RadioTelephoneNumber;
            contact.TelexNumber = item.TelexNumber;
            contact.TTYTDDTelephoneNumber = item.TTYTDDTelephoneNumber;
        }
    }
}

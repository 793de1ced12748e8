/*
 * Holds the responsible person's name, designation, postal address and contact details as plain
 * settable properties, with no validation.
 */
namespace Jalsano.TDS.BusinessObjects
{
    /// <summary>
    /// The person responsible for the deduction, as the batch header names him.
    /// </summary>
    public class ResponsiblePerson
    {
        public string PersonName { get; set; }
        public string Designation { get; set; }
        /// <summary>
        /// Five free-text address lines, with the state given by the StateID number and the PIN
        /// code kept as text.
        /// </summary>
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Address5 { get; set; }
        public int StateID { get; set; }
        public string PinCode { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        /// <summary>
        /// Phone parts are strings, which keeps any leading zeros of STD codes and numbers.
        /// </summary>
        public string STDCode { get; set; }
        public string PhoneNumber { get; set; }
        public bool AddressChange { get; set; }
        public string AlternateSTDCode { get; set; }
        public string AlternatePhoneNumber { get; set; }
        public string AlternateEmailAddress { get; set; }
    }
}

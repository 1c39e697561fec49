/*
 * Holds one card payment as plain strings: the cardholder's name, the card details, a billing
 * address, the amount, currency and payment type, and two e-mail addresses. Each field is read and
 * written through a matching property that does no checking or conversion. The class only stores
 * values, so any validation or formatting is left to the code that fills or reads it.
 */
namespace ObteZo
{
    public class creditcard
    {
        #region variables

        /// <summary>
        /// Every field starts as "", so a property read before it is set returns an empty string
        /// rather than null. A setter can still store null, because none of them checks its value.
        /// </summary>
        private string m_firstName = "";
        private string m_lastName = "";
        private string m_creditCardType = "";
        private string m_creditCardNumber = "";
        /// <summary>
        /// Expiry and start dates are each kept as a separate month and year, as text with no range
        /// or format check. A value such as "13", or a two-digit year instead of a four-digit one,
        /// is stored as given.
        /// </summary>
        private string m_expDateMonth = "";
        private string m_expDateYear = "";
        private string m_startDateMonth = "";
        private string m_startDateYear = "";
        /// <summary>
        /// The issue number and start date sit alongside the expiry date, and the class never
        /// checks which of them a card type needs. Any of them left unset reads as "".
        /// </summary>
        private string m_issueNumber = "";
        private string m_cvv2Number = "";
        private string m_address1 = "";
        private string m_address2 = "";
        private string m_city = "";
        private string m_state = "";
        private string m_zip = "";
        private string m_countryCode = "";
        /// <summary>
        /// The amount is text, not a number, and nothing parses it, so the decimal separator and
        /// the rounding are up to whoever reads it. Both "12.50" and "12,5" are kept exactly as
        /// passed.
        /// </summary>
        private string m_amount = "";
        private string m_currencyCode = "";
        private string m_paymentType = "";
        /// <summary>
        /// The benefactor and beneficiary addresses are two independent fields, and neither is
        /// checked for form.
        /// </summary>
        private string m_benefactorEmail = "";
        private string m_beneficiaryEmail = "";

        #endregion variables

        #region constructors

        /// <summary>
        /// Does nothing itself; the field initializers above already set every value to "".
        /// </summary>
        public creditcard(){}

        #endregion constructors

        #region properties

        /// <summary>
        /// Like every property below, this only passes the value straight through to its backing
        /// field.
        /// </summary>
        public string firstName
        {
            get { return this.m_firstName; }
            set { this.m_firstName = value; }
        }
        public string lastName
        {
            get { return this.m_lastName; }
            set { this.m_lastName = value; }
        }
        public string benefactorEmail
        {
            get { return this.m_benefactorEmail;}
            set {this.m_benefactorEmail = value;}
        }
        public string beneficiaryEmail
        {
            get { return this.m_beneficiaryEmail; }
            set { this.m_beneficiaryEmail = value; }
        }
        public string creditCardType
        {
            get { return this.m_creditCardType; }
            set { this.m_creditCardType = value; }
        }
        public string creditCardNumber
        {
            get { return this.m_creditCardNumber; }
            set { this.m_creditCardNumber = value; }
        }
        public string expDateMonth
        {
            get { return this.m_expDateMonth; }
            set { this.m_expDateMonth = value; }
        }
        public string expDateYear
        {
            get { return this.m_expDateYear; }
            set { this.m_expDateYear = value; }
        }
        public string startDateMonth
        {
            get { return this.m_startDateMonth; }
            set { this.m_startDateMonth = value; }
        }
        public string startDateYear
        {
            get { return this.m_startDateYear; }
            set { this.m_startDateYear = value; }
        }
        public string issueNumber
        {
            get { return this.m_issueNumber; }
            set { this.m_issueNumber = value; }
        }
        public string cvv2Number
        {
            get { return this.m_cvv2Number; }
            set { this.m_cvv2Number = value; }
        }
        public string address1
        {
            get { return this.m_address1; }
            set { this.m_address1 = value; }
        }
        public string address2
        {
            get { return this.m_address2; }
            set { this.m_address2 = value; }
        }
        public string city
        {
            get { return this.m_city; }
            set { this.m_city = value; }
        }
        public string state
        {
            get { return this.m_state; }
            set { this.m_state = value; }
        }
        public string zip
        {
            get { return this.m_zip; }
            set { this.m_zip = value; }
        }
        public string countryCode
        {
            get { return this.m_countryCode; }
            set { this.m_countryCode = value; }
        }
        public string amount
        {
            get { return this.m_amount; }
            set { this.m_amount = value; }
        }
        public string currencyCode
        {
            get { return this.m_currencyCode; }
            set { this.m_currencyCode = value; }
        }
        public string paymentType
        {
            get { return this.m_paymentType; }
            set { this.m_paymentType = value; }
        }

        #endregion properties

    }
}

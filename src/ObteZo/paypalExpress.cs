/*
 * Carries the amount, currency, payment type and return and cancel addresses for an express
 * checkout as plain strings behind get/set properties, with no checking.
 */
namespace ObteZo
{
    public class paypalExpress
    {
        #region variables

        /// <summary>
        /// Unlike the fields in creditcard, these have no initializers, so each property reads null
        /// until it is set.
        /// </summary>
        private string m_paymentAmount;
        private string m_currencyCode;
        private string m_paymentType;
        /// <summary>
        /// The return and cancel URLs are stored as given, with no format check.
        /// </summary>
        private string m_returnURL;
        private string m_cancelURL;

        #endregion variables

        #region constructors

        public paypalExpress(){}

        #endregion constructors

        #region properties

        public string cancelURL
        {
            get { return this.m_cancelURL; }
            set { this.m_cancelURL = value; }
        }
        public string returnURL
        {
            get { return this.m_returnURL; }
            set { this.m_returnURL = value; }
        }
        public string paymentType
        {
            get { return this.m_paymentType; }
            set { this.m_paymentType = value; }
        }
        public string currencyCode
        {
            get { return this.m_currencyCode; }
            set { this.m_currencyCode = value; }
        }
        public string paymentAmount
        {
            get { return this.m_paymentAmount; }
            set { this.m_paymentAmount = value; }
        }

        #endregion properties

    }
}

/*
 * Names the three kinds of terms: privacy, usage and payment.
 */
namespace mibeno
{
    public enum TermType { PRIVACY, USAGETERMS, PAYMENTTERMS }
}

/*
 * Two enums: the payment method, and a personal versus a gift purchase.
 */
namespace mibeno
{
    public enum PaymentType { PAYPAL, ITELEBILL }
    public enum PurchaseType { PERSONALCOPY, GIFTCOPY }
}

/*
 * Payment kinds used by IDiamondPersistence.ApplyCash, numbered CreditCard 1, ECheck 2,
 * AgencyTransfer 3.
 */
namespace CysaRio.Ralrolor.Enums
{
    public enum PaymentMethods
    {
        CreditCard=1,
        ECheck,
        AgencyTransfer
    }
}

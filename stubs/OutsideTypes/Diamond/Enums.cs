// Stand-in for the policy administration system's SDK enums (Diamond.Common.Enums): only the
// members the back end and the stand-in server use.
namespace Diamond.Common.Enums
{
    /// <summary>US states in name order, then the catch-all for foreign and other licences.</summary>
    public enum State
    {
        None = 0, AL, AK, AZ, AR, CA, CO, CT, DE, DC, FL, GA, HI, ID, IL, IN, IA, KS, KY, LA, ME, MD, MA, MI, MN, MS,
        MO, MT, NE, NV, NH, NJ, NM, NY, NC, ND, OH, OK, OR, PA, RI, SC, SD, TN, TX, UT, VT, VA, WA, WV, WI, WY,
        CW_OT = 60
    }

    public enum PhoneType { None = 0, Home = 1, Business = 2, Mobile = 3, Fax = 4 }

    public enum NameAddressSource { None = 0, FromInsured = 1, FromMVR = 2, FromProgramSystem = 3 }

    public enum EditTypeAction { None = 0, Add = 1, Delete = 2 }

    public enum TransType { None = 0, NewBusiness = 2, Endorsement = 3, Cancellation = 4, Issue = 5 }

    public enum TransSource { None = 0, Agency = 1, Policy = 2 }

    public enum Policy_Statuses { None = 0, InForce = 1, Cancelled = 2, Expired = 3, Pending = 4 }
}

namespace Diamond.Common.Enums.Billing
{
    public enum BillingCashInSource { None = 0, Web = 1, ECheck = 2, ExternalAch = 3 }
}

/*
 * Holds lookup data read from the Diamond system. IDiamondPersistence.GetSystemData returns
 * DiamondSystemData, GetVersionData returns DiamondVersionData for one version id, and
 * IDiamondAdapterFactory.GetQuoteToDiamondAdapter takes both of them. The row classes hold only
 * integer ids, names and dates, with no behavior. Rows relate to one another only through id
 * fields they share, such as CompanyStateLobId and PolicyTermId. Every collection starts as an
 * empty list, so a freshly built instance enumerates as empty.
 */
namespace CysaRio.Ralrolor.Entities
{
    public class DiamondSystemData
    {
        public List<DiamondVersion> Versions { get; set; } = new List<DiamondVersion>();
        public List<DiamondCompanyStateLob> CompanyStateLobs { get; set; } = new List<DiamondCompanyStateLob>();
        public List<DiamondBillingPayPlan> BillingPayPlans { get; set; }  = new List<DiamondBillingPayPlan>();
    }

    /// <summary>
    /// One version row. Its CompanyId, LobId and date range carry the same three inputs that
    /// IDiamondPersistence.GetVersionId takes.
    /// </summary>
    public class DiamondVersion
    {
        public int VersionId { get; set; }
        public int CompanyId { get; set; }
        public int LobId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// One company, state and line row. The same three ids are the parameters of
    /// IDiamondPersistence.GetCompanyStateLobId, which returns an int.
    /// </summary>
    public class DiamondCompanyStateLob
    {
        public int CompanyStateLobId { get; set; }
        public int CompanyId { get; set; }
        public int StateId { get; set; }
        public int LobId { get; set; }
    }

    /// <summary>
    /// A pay plan row that holds id fields for a policy term, a company-state-line row and a bill
    /// method.
    /// </summary>
    public class DiamondBillingPayPlan
    {
        public int BillingPayPlanId { get; set; }
        public string Name { get; set; }
        public int PolicyTermId { get; set; }
        public int CompanyStateLobId { get; set; }
        public int BillMethodId { get; set; }
        public DateTime NewBusinessStartDate { get; set; }
        public DateTime NewBusinessEndDate { get; set; }
        public string Description { get; set; }
    }
    public class DiamondVersionData
    {
        public List<DiamondBillMethod> BillMethods { get; set; } = new List<DiamondBillMethod>();
        public List<DiamondDriverExcludeType> DriverExcludeTypes { get; set; } = new List<DiamondDriverExcludeType>();
        public List<DiamondPolicyTerm> PolicyTerms {  get; set; } = new  List<DiamondPolicyTerm>();
        public List<DiamondRestraintType> RestraintTypes { get; set; } = new List<DiamondRestraintType>();
        public List<DiamondScheduledItemType> ScheduledItemsTypes { get; set; } = new List<DiamondScheduledItemType>();
    }
    public class DiamondBillMethod
    {
        public int BillMethodId {  get; set; }
        public string Name { get; set; }
        public int PolicyTermId { get; set; }
    }
    public class DiamondDriverExcludeType
    {
        public int DriverExcludeTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsRated { get; set; }
    }
    public class DiamondPolicyTerm
    {
        public int PolicyTermId { get; set; }
        public string Name { get; set; }
        public int Months { get; set; }
    }
    public class DiamondRestraintType
    {
        public int RestraintTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
    public class DiamondScheduledItemType
    {
        public int ScheduledItemTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ScheduledItemsTypeId { get; set; }
    }
}

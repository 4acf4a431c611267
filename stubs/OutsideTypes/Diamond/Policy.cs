// Stand-in for the policy administration system's SDK policy objects
// (Diamond.Common.Objects.Policy): a policy image and what hangs off it, only the members the
// back end and the stand-in server use.
using Newtonsoft.Json;

namespace Diamond.Common.Objects.Policy
{
    public class Image : ObjectBase
    {
        public int PolicyId { get; set; }
        public int PolicyImageNum { get; set; }
        public string PolicyNumber { get; set; } = string.Empty;
        public int VersionId { get; set; }
        public int AgencyId { get; set; }
        public global::Diamond.Common.Objects.Policy.Agency.Agency Agency { get; set; }
        public PolicyInfo Policy { get; set; } = new();
        public LOB LOB { get; set; } = new();
        public PolicyHolder PolicyHolder { get; set; } = new();
        public BillingAddressee BillingAddressee { get; set; } = new();
        public InsDateTime EffectiveDate { get; set; }
        public InsDateTime ExpirationDate { get; set; }
        public InsDateTime EffTimeDateTimeAdjusted { get; set; }
        public InsDateTime TransactionEffectiveDate { get; set; }
        public InsDateTime TransactionEffectiveTime { get; set; }
        public InsDateTime TransactionExpirationDate { get; set; }
        public InsDateTime ReceivedDate { get; set; }
        public int PolicyTermId { get; set; }
        public int RenewalVersion { get; set; }
        public int CurrentPayplanId { get; set; }
        public int BillToId { get; set; }
        public decimal FullTermPremium { get; set; }
        public int TransactionTypeId { get; set; }
        public int TransactionReasonId { get; set; }
        public int ReappliedFromImageNum { get; set; }
        public int PolicyStatusCodeId { get; set; }
        public bool DoNotReinstate { get; set; }
        public int WorkflowQueueId { get; set; }
    }

    public class PolicyInfo : ObjectBase
    {
        public Client Client { get; set; }
        public IdValue ClientId { get; set; } = new();
        public Account Account { get; set; }
        public EftInfo EFT { get; set; } = new();
        public CreditCardData CreditCardData { get; set; } = new();
        public int QuoteSourceId { get; set; }
        public decimal PremiumTarget { get; set; }
        public InsDateTime FirstWrittenDate { get; set; }
        public int PolicyCurrentStatusId { get; set; }
        public InsDateTime CancelDate { get; set; }
    }

    public class EftInfo : ObjectBase
    {
        public int DeductionDay { get; set; }
    }

    public class CreditCardData : ObjectBase
    {
        public string AccountNumber { get; set; }
        public string ExpirationDate { get; set; }
        public int DeductionDay { get; set; }
        [JsonIgnore] public override bool IsEmpty => string.IsNullOrEmpty(AccountNumber) && string.IsNullOrEmpty(ExpirationDate);
    }

    public class PolicyHolder : ObjectBase
    {
        public Name Name { get; set; } = new();
        public Address Address { get; set; }
        public InsCollection<Phone> Phones { get; set; } = new();
        public InsCollection<Email> Emails { get; set; } = new();
        [JsonIgnore] public override bool IsEmpty => (Name?.IsEmpty ?? true) && (Address?.IsEmpty ?? true);
    }

    public class BillingAddressee : ObjectBase
    {
        public Address Address { get; set; }
    }

    public class LOB : ObjectBase
    {
        public PolicyLevel PolicyLevel { get; set; } = new();
        public RiskLevel RiskLevel { get; set; } = new();
    }

    public class PolicyLevel : ObjectBase
    {
        public PersonalAuto PersonalAuto { get; set; }
        public InsCollection<Coverage> Coverages { get; set; } = new();
        public InsCollection<Modifier> Modifiers { get; set; } = new();
        public InsCollection<LossHistory> LossHistories { get; set; } = new();
    }

    public class PersonalAuto : ObjectBase { }

    public class RiskLevel : ObjectBase
    {
        public InsCollection<Driver> Drivers { get; set; } = new();
        public InsCollection<Vehicle> Vehicles { get; set; } = new();
    }

    public class Modifier : ObjectBase
    {
        public int ModifierTypeId { get; set; }
        public int ParentModifierTypeId { get; set; }
        public int ModifierGroupId { get; set; }
        public int ModifierLevelId { get; set; }
        public bool CheckboxSelected { get; set; }
    }

    public class LossHistory : ObjectBase
    {
        public IdValue LossHistoryNum { get; set; } = new();
        public InsDateTime LossDate { get; set; }
        public string TypeOfLoss { get; set; }
        public string LossDescription { get; set; }
        public decimal Amount { get; set; }
        public int LossHistorySourceId { get; set; }
        public int LossHistoryFaultId { get; set; }
    }

    public class Driver : ObjectBase
    {
        public IdValue DriverNum { get; set; } = new();
        public int DriverDisplayNum { get; set; }
        public Name Name { get; set; }
        public int DriverExcludeTypeId { get; set; }
        public int RelationshipTypeId { get; set; }
        public int LicenseStatusId { get; set; }
        public int YearsLicensedInUS { get; set; }
        public int MonthsLicensedInState { get; set; }
        public int YearsLicensedInternational { get; set; }
        public int MonthsLicensedInternational { get; set; }
        public bool DefDriver { get; set; }
        public InsDateTime DefDriverDate { get; set; }
        public bool GoodDriver { get; set; }
        public bool GoodStudent { get; set; }
        public bool AlcoholDrugsDisc { get; set; }
        public bool EmploymentInfo { get; set; }
        public Employment Employment { get; set; }
        public bool Sr22FilingInfo { get; set; }
        public FilingInfo FilingInformation { get; set; }
        public InsCollection<AccidentViolation> AccidentViolations { get; set; } = new();
    }

    public class Employment : ObjectBase
    {
        public Name Name { get; set; } = new();
    }

    public class FilingInfo : ObjectBase
    {
        public string FilingState { get; set; }
        public int SR22TypeId { get; set; }
        public decimal SR22FilingFee { get; set; }
        public bool SR22 { get; set; }
        public bool SR22FilingInfo { get; set; }
        public InsDateTime FRExpDate { get; set; }
        public int FilingRequiredTypeId { get; set; }
    }

    public class AccidentViolation : ObjectBase
    {
        public IdValue ViolationNum { get; set; } = new();
        public IdValue UnitNum { get; set; } = new();
        public int AccidentsViolationsTypeId { get; set; }
        public string Description { get; set; }
        public string ExternalCode { get; set; }
        public InsDateTime AvDate { get; set; }
        public InsDateTime ConvictionDate { get; set; }
        public decimal DMVPoints { get; set; }
        public int Points { get; set; }
        public bool Surcharge { get; set; }
        public bool BiDeath { get; set; }
    }

    public class Vehicle : ObjectBase
    {
        public IdValue VehicleNum { get; set; } = new();
        public int VehicleDisplayNum { get; set; }
        public IdValue AssignedDriverNum { get; set; } = new();
        public string Make { get; set; }
        public string Model { get; set; }
        public int Year { get; set; }
        public string Vin { get; set; }
        public decimal CostNew { get; set; }
        public decimal ActualCashValue { get; set; }
        public int AnnualMiles { get; set; }
        public int Miles { get; set; }
        public int OdometerReading { get; set; }
        public bool AntitheftDisc { get; set; }
        public int AntiTheftTypeId { get; set; }
        public bool HasAntiLockBrakes { get; set; }
        public bool Leased { get; set; }
        public string LicensePlateNumber { get; set; }
        public int DayRunLightId { get; set; }
        public int DriveTypeId { get; set; }
        public bool HasSalvagedTitle { get; set; }
        public bool IsFromGrayMarket { get; set; }
        public bool IsCustomizedVehicle { get; set; }
        public bool IsConvertibleVehicle { get; set; }
        public InsDateTime PurchasedDate { get; set; }
        public int BodyTypeId { get; set; }
        public int PerformanceTypeId { get; set; }
        public int VehicleUseTypeId { get; set; }
        public int RestraintTypeId { get; set; }
        public string Cylinders { get; set; }
        public int TerritoryNum { get; set; }
        public bool MultiCar { get; set; }
        public decimal CustomEquipmentAmount { get; set; }
        public bool Damage { get; set; }
        public int DamageYesNoId { get; set; }
        public bool PhysicalDamage { get; set; }
        public decimal PhysicalDamageAmount { get; set; }
        public string DamageRemarks { get; set; }
        public GaragedAddress GaragingAddress { get; set; }
        public InsCollection<VehicleSymbol> VehicleSymbols { get; set; } = new();
        public InsCollection<Coverage> Coverages { get; set; } = new();
        public InsCollection<ScheduledItem> ScheduledItems { get; set; } = new();
        public InsCollection<AdditionalInterest> AdditionalInterests { get; set; }
    }

    public class VehicleSymbol : ObjectBase
    {
        public int VehicleSymbolCoverageTypeId { get; set; }
        public string UserOverrideSymbol { get; set; }
    }

    public class GaragedAddress : ObjectBase
    {
        public Address Address { get; set; }
        [JsonIgnore] public override bool IsEmpty => Address?.IsEmpty ?? true;
    }

    public class ScheduledItem : ObjectBase
    {
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public int ScheduledItemsTypeId { get; set; }
    }

    public class AdditionalInterest : ObjectBase
    {
        public int AdditionalInterestListId { get; set; }
        public AdditionalInterestList AdditionalInterestList { get; set; }
        public int AdditionalInterestTypeId { get; set; }
        public string Description { get; set; }
        public bool ISAOA { get; set; }
        public string LoanNumber { get; set; }
    }

    public class AdditionalInterestList : ObjectBase
    {
        public IdValue AdditionalInterestListId { get; set; } = new();
        public Name Name { get; set; } = new();
        public Address Address { get; set; } = new();
    }

    /// <summary>One image in a policy's history; Status "QT" marks an open quote.</summary>
    public class History
    {
        public int PolicyId { get; set; }
        public int PolicyImageNum { get; set; }
        public string Status { get; set; }
    }

    public class QuickLookup
    {
        public int PolicyId { get; set; }
        public int PolicyImageNum { get; set; }
        public string PolicyNumber { get; set; }
    }

    public class PolicySearchItem
    {
        public int PolicyId { get; set; }
        public string PolicyNumber { get; set; }
        public string AgencyCode { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string PolicyCurrentStatus { get; set; }
        public string PolicyHolderName { get; set; }
        public string PolicyHolderAddress { get; set; }
        public InsDateTime PolicyHolderBirthDate { get; set; }
        public string PolicyHolderPhoneNumber { get; set; }
    }
}

namespace Diamond.Common.Objects.Policy.Agency
{
    public class Agency : ObjectBase
    {
        public int AgencyId { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public Address Address { get; set; } = new();
        public InsCollection<Phone> Phones { get; set; } = new();
        public InsCollection<Email> Emails { get; set; } = new();
    }
}

// Stand-in for the portal's CysaRio.Quoting.Framework entities: plain data classes with only the
// members the back end reads and writes.
using CysaRio.Quoting.Framework.Enums;
using Newtonsoft.Json.Linq;

namespace CysaRio.Quoting.Framework.Entities
{
    /// <summary>Free-form values kept on an entity, read back as the type asked for.</summary>
    public class Metadata : Dictionary<string, object>
    {
        public T Get<T>(string key) =>
            TryGetValue(key, out var value) && value != null ? (value is T typed ? typed : JToken.FromObject(value).ToObject<T>()) : default;

        public void Set<T>(string key, T value) => this[key] = value;
    }

    public class Quote
    {
        public int QuoteId { get; set; }
        public int ProgramId { get; set; }
        public int ProgramVersionId { get; set; }
        public QuoteType QuoteTypeId { get; set; }
        public QuoteStatusType QuoteStatusId { get; set; }
        public string PolicyNumber { get; set; } = string.Empty;
        public int DiamondId { get; set; }
        public int DiamondPolicyImageNumber { get; set; }
        public int PolicyStatusId { get; set; }
        public string ProducerCode { get; set; }
        /// <summary>Length of the term in months.</summary>
        public int Term { get; set; }
        public int RenewalNumber { get; set; }
        public DateTimeOffset EffectiveDate { get; set; }
        public DateTimeOffset TransactionEffectiveDate { get; set; }
        public DateTimeOffset? CancelDate { get; set; }
        public string TransactionReason { get; set; }
        public bool IsMotorClub { get; set; }
        public bool NamedOperatorPolicy { get; set; }
        /// <summary>Location numbers of the mailing and garaging addresses.</summary>
        public int MailingAddress { get; set; }
        public int GaragingAddress { get; set; }
        public PaymentPlan PaymentPlan { get; set; }
        public Metadata Metadata { get; set; } = new();
        public List<Insured> Insureds { get; set; } = [];
        public List<Location> Locations { get; set; } = [];
        public List<Driver> Drivers { get; set; } = [];
        public List<Vehicle> Vehicles { get; set; } = [];
        public List<Coverage> Coverages { get; set; } = [];
        public List<AdditionalInterest> AdditionalInterests { get; set; } = [];
        public List<Loss> Losses { get; set; } = [];
        public List<UnderwritingFlag> UnderwritingFlags { get; set; } = [];

        /// <summary>The effective date plus the term.</summary>
        public DateTimeOffset ExpirationDate() => EffectiveDate.AddMonths(Term);
    }

    public class PaymentPlan
    {
        public int QuoteId { get; set; }
        public int PaymentPlanListId { get; set; }
        public string PlanDescription { get; set; }
        public bool AgencyBill { get; set; }
        public bool IsEft { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime DateAdded { get; set; }
        public decimal TotalPremium { get; set; }
    }

    public class Insured
    {
        public string Uuid { get; set; }
        public int InsuredTypeId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string HomePhone { get; set; }
        public string CellPhone { get; set; }
        public string WorkPhone { get; set; }
        public string Email { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Location
    {
        public string Uuid { get; set; }
        public int LocationNumber { get; set; }
        public int LocationType { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string ZipFour { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Driver
    {
        public string Uuid { get; set; }
        public int DriverNumber { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public GenderType GenderId { get; set; }
        public int MaritalStatusId { get; set; }
        public int RelationshipId { get; set; }
        public int EmploymentStatusId { get; set; }
        public DateTime CertificateDate { get; set; }
        public bool SR22Requested { get; set; }
        public bool IsExcluded { get; set; }
        public bool IsGoodDriver { get; set; }
        public bool IsGoodStudent { get; set; }
        public bool IsSmoker { get; set; }
        public bool IsDeleted { get; set; }
        public LicenseInfo LicenseInfo { get; set; }
        public List<Employer> Employers { get; set; } = [];
        public List<Violation> Violations { get; set; } = [];
        public Metadata Metadata { get; set; } = new();
    }

    public class LicenseInfo
    {
        public string LicenseNumber { get; set; }
        public string LicenseState { get; set; }
        public int LicenseStatusId { get; set; }
        public int MonthsLicensed { get; set; }
        public int MonthsLicensedInternationally { get; set; }
        public DateTime DateLicensed { get; set; }
        public DateTime IntDateLicensed { get; set; }
    }

    public class Employer
    {
        public string EmployerName { get; set; }
    }

    public class Violation
    {
        public int ViolationListId { get; set; }
        public int ViolationNumber { get; set; }
        public DateTime IncidentDate { get; set; }
        public DateTime ConvictionDate { get; set; }
        public int Points { get; set; }
        public int DMVPoints { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Vehicle
    {
        public string Uuid { get; set; }
        public int VehicleId { get; set; }
        public int VehicleNumber { get; set; }
        public int AssignedDriver { get; set; }
        public int Year { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string VIN { get; set; }
        public string VINPattern { get; set; }
        public string LicensePlate { get; set; }
        public int CostNewAmount { get; set; }
        public decimal ActualCashValue { get; set; }
        public int AnnualMileage { get; set; }
        public int OneWayMiles { get; set; }
        public int OdometerReading { get; set; }
        public int Cylinders { get; set; }
        public DateTime PurchaseDate { get; set; }
        public int OwnershipTypeId { get; set; }
        public int BodyTypeId { get; set; }
        public int PerformanceTypeId { get; set; }
        public int PrimaryUseTypeId { get; set; }
        public int RestraintTypeId { get; set; }
        public int AntiTheftTypeId { get; set; }
        public bool HasRecoveryDevice { get; set; }
        public bool HasDaytimeRunningLights { get; set; }
        public bool HasAntiLockBrakes { get; set; }
        public bool IsFourWheelDrive { get; set; }
        public bool IsSalvaged { get; set; }
        public bool IsGrayMarket { get; set; }
        public bool IsConvertible { get; set; }
        public bool IsDeleted { get; set; }
        public List<VehicleSymbol> Symbols { get; set; } = [];
        public List<Coverage> Coverages { get; set; } = [];
        public List<CustomEquipment> CustomEquipment { get; set; } = [];
        public List<ExistingDamage> ExistingDamages { get; set; } = [];
        public Metadata Metadata { get; set; } = new();
    }

    public class VehicleSymbol
    {
        public VehicleSymbolTypes SymbolTypeId { get; set; }
        public string Value { get; set; }
    }

    public class CustomEquipment
    {
        public string ItemDescription { get; set; }
        public decimal ItemValue { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class ExistingDamage
    {
        public int VehicleId { get; set; }
        public string DamageDescription { get; set; }
        public int DamageEstimate { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class Coverage
    {
        public int CoverageCodeId { get; set; }
        public int CoverageLimitId { get; set; }
        public decimal InitialPremium { get; set; }
        public decimal Premium { get; set; }
        public string Calculation { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class AdditionalInterest
    {
        public int DiamondId { get; set; }
        public int InterestTypeId { get; set; }
        public int VehicleNumber { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public bool IsDeleted { get; set; }
        public Metadata Metadata { get; set; } = new();
    }

    public class UnderwritingFlag
    {
        public string FlagDescription { get; set; }
        public QuoteScope FlagScopeId { get; set; }
        public bool IsPrivate { get; set; }
    }

    public class Loss
    {
        public string Uuid { get; set; }
        public int QuoteId { get; set; }
        public string CarrierId { get; set; }
        public string ClaimNumber { get; set; }
        public DateTime LossDate { get; set; }
        public List<LossPayment> Payments { get; set; } = [];
    }

    public class LossPayment
    {
        public decimal AmountPaid { get; set; }
    }

    public class InsuranceOffice
    {
        public string OfficeCode { get; set; }
        public string OfficeName { get; set; }
        public Location MailingAddress { get; set; }
        public Location PhysicalAddress { get; set; }
        public string ContactPhone { get; set; }
        public string ContactEmail { get; set; }
        public Metadata Metadata { get; set; } = new();
    }

    public class Attachment
    {
        public int DiamondId { get; set; }
        public string FileName { get; set; }
        public string FileDescription { get; set; }
        public DateTime DateAdded { get; set; }
        public bool IsDeleted { get; set; }
    }

    public class PolicyDocument
    {
        public string Uuid { get; set; }
        public string Name { get; set; }
        public int DiamondPolicyId { get; set; }
        public int DiamondPolicyImageNumber { get; set; }
        public string DiamondFormNumber { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime DateAdded { get; set; }
    }

    public class Installment
    {
        public DateTime DueDate { get; set; }
        public decimal ChargedPremium { get; set; }
        public List<Fee> Fees { get; set; } = [];
    }

    public class Fee
    {
        public string Description { get; set; }
        public decimal Amount { get; set; }
    }

    public class BankAccount
    {
        public string RoutingNumber { get; set; }
        public string AccountNumber { get; set; }
    }
}

namespace CysaRio.Quoting.Framework.Enums
{
    public enum QuoteType { None = 0, Quote = 1, Policy = 2, Endorsement = 3, SaveAndRate = 4 }

    public enum QuoteStatusType { None = 0, Inquiry = 1, Quoted = 2, Issued = 3 }

    public enum GenderType { NotSpecified = 0, Male = 1, Female = 2 }

    public enum VehicleSymbolTypes { None = 0, Liability = 1, Collision = 2, Comprehensive = 3, MedicalAndPersonalInjuryProtection = 4 }

    public enum QuoteScope { None = 0, Quote = 1, Driver = 2, Vehicle = 3 }
}

// Stand-in for the portal's CysaRio.Quoting.Framework catalog: programs, their versions and the
// per-version lists that map portal ids to the policy system's ids, read from a JSON file
// (stubs/catalog.json).
using CysaRio.Quoting.Framework.Catalogs;
using Newtonsoft.Json;

namespace CysaRio.Quoting.Framework.Catalogs
{
    public class Program
    {
        public int ProgramId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>State abbreviation, e.g. "CA".</summary>
        public string State { get; set; }
        public int LineOfBusiness { get; set; }
        public int CarrierId { get; set; }
        /// <summary>Time zone id the program's dates are kept in.</summary>
        public string TimeZone { get; set; }
    }

    public class ProgramVersion
    {
        public int ProgramVersionId { get; set; }
        public int ProgramId { get; set; }
        public DateTimeOffset EffectiveDate { get; set; }
    }

    /// <summary>Fields shared by the list items: the policy system's id, a code and a text.</summary>
    public abstract class CatalogItem
    {
        public int DiamondId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class PaymentPlanListItem : CatalogItem { public int PaymentPlanListId { get; set; } }
    public class LocationTypeListItem : CatalogItem { public int LocationTypeId { get; set; } }
    public class AdditionalInterestTypeListItem : CatalogItem { public int AdditionalInterestTypeId { get; set; } }
    public class BodyTypeListItem : CatalogItem { public int BodyTypeId { get; set; } }
    public class CoverageCodeListItem : CatalogItem { public int CoverageCodeId { get; set; } }
    public class CoverageLimitListItem : CatalogItem { public int CoverageLimitId { get; set; } public int CoverageCodeId { get; set; } }
    public class LicenseStatusListItem : CatalogItem { public int LicenseStatusId { get; set; } }
    public class MaritalStatusListItem : CatalogItem { public int MaritalStatusId { get; set; } }
    public class OwnershipTypeListItem : CatalogItem { public int OwnershipTypeId { get; set; } }
    public class PerformanceTypeListItem : CatalogItem { public int PerformanceTypeId { get; set; } }
    public class RestraintTypeListItem : CatalogItem { public int RestraintTypeId { get; set; } }
    public class PolicyStatusListItem : CatalogItem { public int PolicyStatusTypeId { get; set; } }
    public class PolicyImageStatusTypeListItem : CatalogItem { public int PolicyImageStatusTypeId { get; set; } }
    public class PrimaryUseTypeListItem : CatalogItem { public int PrimaryUseTypeId { get; set; } }
    public class RelationshipTypeListItem : CatalogItem { public int RelationshipTypeId { get; set; } }
    public class ViolationListItem : CatalogItem { public int ViolationListId { get; set; } public string StateCode { get; set; } }
    public class AntiTheftTypeListItem : CatalogItem { public int AntiTheftTypeId { get; set; } }

    /// <summary>The lists of one program version.</summary>
    public class CatalogLists
    {
        public List<PaymentPlanListItem> PaymentPlans { get; set; } = [];
        public List<LocationTypeListItem> LocationTypes { get; set; } = [];
        public List<AdditionalInterestTypeListItem> AdditionalInterestTypes { get; set; } = [];
        public List<BodyTypeListItem> BodyTypes { get; set; } = [];
        public List<CoverageCodeListItem> CoverageCodes { get; set; } = [];
        public List<CoverageLimitListItem> CoverageLimits { get; set; } = [];
        public List<LicenseStatusListItem> LicenseStatuses { get; set; } = [];
        public List<MaritalStatusListItem> MaritalStatuses { get; set; } = [];
        public List<OwnershipTypeListItem> OwnershipTypes { get; set; } = [];
        public List<PerformanceTypeListItem> PerformanceTypes { get; set; } = [];
        public List<RestraintTypeListItem> RestraintTypes { get; set; } = [];
        public List<PolicyStatusListItem> PolicyStatuses { get; set; } = [];
        public List<PolicyImageStatusTypeListItem> PolicyImageStatusTypes { get; set; } = [];
        public List<PrimaryUseTypeListItem> PrimaryUseTypes { get; set; } = [];
        public List<RelationshipTypeListItem> RelationshipTypes { get; set; } = [];
        public List<ViolationListItem> Violations { get; set; } = [];
        public List<AntiTheftTypeListItem> AntiTheftTypes { get; set; } = [];
    }

    public class Catalog
    {
        public List<Program> Programs { get; set; } = [];
        public List<ProgramVersion> ProgramVersions { get; set; } = [];
        /// <summary>Lists keyed by program version id.</summary>
        public Dictionary<int, CatalogLists> Lists { get; set; } = [];
    }
}

namespace CysaRio.Quoting.Framework.Services
{
    /// <summary>
    /// Reads the catalog file once. The list getters answer for one program version, and only
    /// when that version belongs to the program named; otherwise the list is empty.
    /// </summary>
    public class CatalogService
    {
        private readonly Catalog catalog;

        public CatalogService(string catalogPath)
        {
            catalog = JsonConvert.DeserializeObject<Catalog>(File.ReadAllText(catalogPath)) ?? new Catalog();
            ProgramTime.Register(catalog.Programs);
        }

        public List<Program> GetPrograms() => catalog.Programs.ToList();

        public List<ProgramVersion> GetProgramVersions(int programId) => catalog.ProgramVersions.Where(X => X.ProgramId == programId).ToList();

        private CatalogLists Lists(int programId, int programVersionId) =>
            catalog.ProgramVersions.Any(X => X.ProgramId == programId && X.ProgramVersionId == programVersionId)
            && catalog.Lists.TryGetValue(programVersionId, out var lists) ? lists : new CatalogLists();

        public List<PaymentPlanListItem> GetPaymentPlans(int programId, int programVersionId) => Lists(programId, programVersionId).PaymentPlans;
        public List<LocationTypeListItem> GetLocationTypes(int programId, int programVersionId) => Lists(programId, programVersionId).LocationTypes;
        public List<AdditionalInterestTypeListItem> GetAdditionalInterestTypes(int programId, int programVersionId) => Lists(programId, programVersionId).AdditionalInterestTypes;
        public List<BodyTypeListItem> GetBodyTypes(int programId, int programVersionId) => Lists(programId, programVersionId).BodyTypes;
        public List<CoverageCodeListItem> GetCoverageCodes(int programId, int programVersionId) => Lists(programId, programVersionId).CoverageCodes;
        public List<CoverageLimitListItem> GetCoverageLimits(int programId, int programVersionId) => Lists(programId, programVersionId).CoverageLimits;
        public List<LicenseStatusListItem> GetLicenseStatuses(int programId, int programVersionId) => Lists(programId, programVersionId).LicenseStatuses;
        public List<MaritalStatusListItem> GetMaritalStatuses(int programId, int programVersionId) => Lists(programId, programVersionId).MaritalStatuses;
        public List<OwnershipTypeListItem> GetOwnershipTypes(int programId, int programVersionId) => Lists(programId, programVersionId).OwnershipTypes;
        public List<PerformanceTypeListItem> GetPerformanceTypes(int programId, int programVersionId) => Lists(programId, programVersionId).PerformanceTypes;
        public List<RestraintTypeListItem> GetRestraintTypes(int programId, int programVersionId) => Lists(programId, programVersionId).RestraintTypes;
        public List<PolicyStatusListItem> GetPolicyStatus(int programId, int programVersionId) => Lists(programId, programVersionId).PolicyStatuses;
        /// <summary>Takes the version first, then the program.</summary>
        public List<PolicyImageStatusTypeListItem> GetPolicyImageStatusTypes(int programVersionId, int programId) => Lists(programId, programVersionId).PolicyImageStatusTypes;
        public List<PrimaryUseTypeListItem> GetPrimaryUseTypes(int programId, int programVersionId) => Lists(programId, programVersionId).PrimaryUseTypes;
        public List<RelationshipTypeListItem> GetRelationshipTypes(int programId, int programVersionId) => Lists(programId, programVersionId).RelationshipTypes;
        public List<ViolationListItem> GetViolationList(int programId, int programVersionId) => Lists(programId, programVersionId).Violations;
        public List<AntiTheftTypeListItem> GetAntiTheftTypes(int programId, int programVersionId) => Lists(programId, programVersionId).AntiTheftTypes;
    }
}

namespace CysaRio.Quoting.Framework
{
    /// <summary>Converts instants to the local time of a program's time zone.</summary>
    public static class ProgramTime
    {
        private static readonly Dictionary<int, string> zones = [];

        internal static void Register(IEnumerable<Program> programs)
        {
            lock (zones)
                foreach (var program in programs)
                    zones[program.ProgramId] = program.TimeZone;
        }

        /// <summary>An unknown program leaves the value as it is.</summary>
        public static DateTimeOffset ToProgramTime(this DateTimeOffset value, int programId)
        {
            string zone;
            lock (zones)
                zones.TryGetValue(programId, out zone);
            return ToZone(value, zone);
        }

        internal static DateTimeOffset ToZone(DateTimeOffset value, string zone) =>
            string.IsNullOrEmpty(zone) ? value : TimeZoneInfo.ConvertTime(value, TimeZoneInfo.FindSystemTimeZoneById(zone));
    }

    /// <summary>Fixed ids of the policy system that the portal sends.</summary>
    public static class Fields
    {
        public static class NameAddressSource
        {
            public const Diamond.Common.Enums.NameAddressSource FROM_INSURED = Diamond.Common.Enums.NameAddressSource.FromInsured;
            public const Diamond.Common.Enums.NameAddressSource FROM_PROGRAM_SYSTEM = Diamond.Common.Enums.NameAddressSource.FromProgramSystem;
        }

        public static class DiamondPhoneTypes
        {
            public const Diamond.Common.Enums.PhoneType HOME = Diamond.Common.Enums.PhoneType.Home;
            public const Diamond.Common.Enums.PhoneType WORK = Diamond.Common.Enums.PhoneType.Business;
            public const Diamond.Common.Enums.PhoneType CELLULAR = Diamond.Common.Enums.PhoneType.Mobile;
        }

        public static class DiamondEmailTypes
        {
            public const int Personal = 1;
        }
    }
}

namespace CysaRio.Quoting.Framework.Helpers
{
    public static class ProgramTimeHelpers
    {
        public static DateTimeOffset ToProgramTime(this DateTimeOffset value, Program program) => ProgramTime.ToZone(value, program?.TimeZone);
    }
}

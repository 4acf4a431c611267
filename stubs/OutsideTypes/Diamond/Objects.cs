// Stand-in for the policy administration system's SDK objects (Diamond.Common.Objects): plain data
// classes with only the members the back end and the stand-in server use.
using Diamond.Common.Enums;
using Newtonsoft.Json;

namespace Diamond.Common.Objects
{
    /// <summary>Base of the SDK objects: the edit status sent back and the new-record flag.</summary>
    public abstract class ObjectBase
    {
        public int DetailStatusCode { get; set; }
        public bool IsNew { get; set; }
        public void SetIsNewValue(bool isNew) => IsNew = isNew;
        [JsonIgnore] public virtual bool IsEmpty => false;
    }

    /// <summary>A date as the SDK sends it: an object holding the DateTime.</summary>
    public struct InsDateTime
    {
        public InsDateTime(DateTime dateTime) { DateTime = dateTime; }
        public DateTime DateTime { get; set; }
        [JsonIgnore] public int Day => DateTime.Day;
        [JsonIgnore] public int Month => DateTime.Month;
        [JsonIgnore] public int Year => DateTime.Year;
    }

    /// <summary>A numbered key, sent as an object holding the number.</summary>
    public class IdValue
    {
        public IdValue() { }
        public IdValue(int id) { Id = id; }
        public int Id { get; set; }
        public static implicit operator int(IdValue value) => value?.Id ?? 0;
    }

    public class InsCollection<T> : List<T> { }

    public class Address : ObjectBase
    {
        public string POBox { get; set; }
        public string HouseNumber { get; set; }
        public string StreetName { get; set; }
        public string ApartmentNumber { get; set; }
        public string City { get; set; }
        public int StateId { get; set; }
        public string StateAbbreviation { get; set; }
        public string Zip { get; set; }
        public string County { get; set; }
        public int NameAddressSourceId { get; set; }
        [JsonIgnore] public string DefaultAddressDisplayName => $"{POBox} {HouseNumber} {StreetName} {ApartmentNumber} {City} {Zip}".Trim();
        [JsonIgnore] public override bool IsEmpty => string.IsNullOrWhiteSpace($"{POBox}{HouseNumber}{StreetName}{City}{Zip}");
    }

    public class Name : ObjectBase
    {
        public int TypeId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string CommercialName1 { get; set; }
        public InsDateTime BirthDate { get; set; }
        public int SexId { get; set; }
        public int MaritalStatusId { get; set; }
        public string DLN { get; set; }
        public State DLStateId { get; set; }
        public InsDateTime DLDate { get; set; }
        public NameAddressSource NameAddressSourceId { get; set; }
        [JsonIgnore] public string DisplayName => string.IsNullOrWhiteSpace(CommercialName1) ? $"{FirstName} {LastName}".Trim() : CommercialName1;
        [JsonIgnore] public override bool IsEmpty => string.IsNullOrWhiteSpace($"{FirstName}{LastName}{CommercialName1}");
    }

    public class Phone : ObjectBase
    {
        public PhoneType TypeId { get; set; }
        public string Number { get; set; }
        public NameAddressSource NameAddressSourceId { get; set; }
        public void Clear() => Number = string.Empty;
    }

    public class Email : ObjectBase
    {
        public int TypeId { get; set; }
        public string Address { get; set; }
        public NameAddressSource NameAddressSourceId { get; set; }
    }

    public class Client : ObjectBase
    {
        public Name Name { get; set; }
        public Address Address { get; set; }
        public InsCollection<Phone> Phones { get; set; } = new();
        public InsCollection<Email> Emails { get; set; } = new();
    }

    public class Account : ObjectBase
    {
        public int BillMethodId { get; set; }
        public int BillingPayPlanId { get; set; }
    }

    public class Coverage : ObjectBase
    {
        public IdValue CoverageNum { get; set; } = new();
        public int CoverageCodeId { get; set; }
        public int CoverageLimitId { get; set; }
        public bool Checkbox { get; set; }
        public decimal FullTermPremium { get; set; }
        public string Calc { get; set; }
    }
}

using Diamond.Common.Enums;
using Diamond.Common.Objects;
using CysaRio.Helpers.Extensions;
using CysaRio.Ralrolor.Entities;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using Image = Diamond.Common.Objects.Policy.Image;

namespace CysaRio.Ralrolor.Processors;

public abstract class DiamondToQuoteAdapter(CatalogService catalogService, DiamondVersionData versionData) : IDiamondToQuoteAdapter
{
  protected readonly CatalogService Lookup = catalogService;

  /// <summary>
  /// Diamond source model being converted. This is set when <see cref="ConvertImageToQuote"/> is
  /// successfully called.
  /// </summary>
  public Image DiamondImage { get; set; }
  public DiamondVersionData VersionData { get; } = versionData;

  /// <summary>
  /// Represents the Quote Information sent through the pipeline for a given dataset
  /// </summary>
  /// <returns>Valid Quoting Framework Quote object to be used with the framework to DLL function</returns>
  /// <remarks>
  /// No Redis calls are executed within here to keep pipeline independent.  Caller is expected to populate
  /// an existing quote and then store the return value into redis.
  /// Any data required from Redis for mapping should be passed as a string field within the
  /// Diamond.Common.Objects.Policy.Image class.
  /// </remarks>
  public Quote Quote { get; set; }

  /// <summary>
  /// Container object that represents all of the Quote Information for a given Diamond dataset
  /// </summary>
  /// <returns>Valid Quoting Framework Quote object to be used with the framework to DLL function</returns>
  /// <remarks>
  /// No Redis calls are executed within here to keep pipeline independent.  Caller is expected to populate
  /// an existing quote and then store the return value into redis.
  /// Any data required from Redis for mapping should be passed as a string field within the
  /// Diamond.Common.Objects.Policy.Image class.
  /// </remarks>
  public Quote ConvertImageToQuote(Image image)
  {
    // Throws before DiamondImage is assigned, so a failed call leaves the previous image and quote
    // untouched.
    ArgumentNullException.ThrowIfNull(image, nameof(image));

    this.DiamondImage = image;
    // An existing Quote is reused rather than replaced, so every collection the steps below add to
    // keeps its prior entries; converting twice on the same adapter appends duplicate drivers,
    // vehicles and locations.
    this.Quote ??= new();

    // Steps run in this order because later ones read earlier results: ConvertPolicyInfo sets
    // ProgramId and ProgramVersionId, which every catalog lookup after it uses, and
    // ConvertInsureds must add the first insured before ConvertDrivers copies its Uuid onto the
    // applicant driver.
    ConvertPolicyInfo();
    ConvertPaymentPlan();
    ConvertProducerInfo();
    ConvertInsureds();
    ConvertDrivers();
    ConvertVehicles();
    ConvertPolicyCoverages();
    ConvertCreditCardMetaData();
    // Runs last so a derived adapter sees the fully mapped quote and can override any standard
    // value.
    ConvertAdditionalData();

    return Quote;
  }

  /// <summary>
  /// Allows derived adapters to map client-specific Diamond image data
  /// after all standard quote conversion steps have completed.
  /// Default implementation does nothing to preserve base behavior and backwards compatibility.
  /// </summary>
  protected virtual void ConvertAdditionalData() { }

  /// <summary>
  /// Creates a list of meta data entries for Credit Card information
  /// </summary>
  public virtual void ConvertCreditCardMetaData()
  {
    // Nothing is written when card data is absent or empty, so metadata from a reused quote stays
    // as it was.
    if (DiamondImage.Policy.CreditCardData == null || DiamondImage.Policy.CreditCardData.IsEmpty)
      return;

    Quote.Metadata ??= new();

    if (!string.IsNullOrEmpty(DiamondImage.Policy.CreditCardData.AccountNumber))
      Quote.Metadata.Set(
        "CCAcountNumber",
        DiamondImage.Policy.CreditCardData.AccountNumber
      );
    if (!string.IsNullOrEmpty(DiamondImage.Policy.CreditCardData.ExpirationDate))
      Quote.Metadata.Set(
        "CCExpiredDate",
        DiamondImage.Policy.CreditCardData.ExpirationDate
      );
  }

  /// <summary>
  /// Basic payment plan conversion which should be overridden by deriving classes based upon what local
  /// payment plans are available to a given program.
  /// </summary>
  public virtual void ConvertPaymentPlan()
  {
    this.Quote.PaymentPlan ??= new();

    this.Quote.PaymentPlan.QuoteId = this.Quote.QuoteId;
    // Bill method 1 is treated as agency bill; every other value is direct bill.
    this.Quote.PaymentPlan.AgencyBill = this.DiamondImage.Policy.Account.BillMethodId == 1;

    int policyId = this.DiamondImage.PolicyId;

    int diamondPlanId = this.DiamondImage.Policy.Account.BillingPayPlanId;
    // An account without a billing pay plan falls back to the image's current pay plan.
    if (diamondPlanId == 0)
      diamondPlanId = this.DiamondImage.CurrentPayplanId;

    PaymentPlanListItem? foundPlan = Lookup
      .GetPaymentPlans(Quote.ProgramId, Quote.ProgramVersionId)
      .Where(X => X.DiamondId == diamondPlanId)
      ?.FirstOrDefault();
    // When no program pay plan matches, the quote's payment plan keeps only QuoteId and AgencyBill
    // and any values from a reused quote.
    if (foundPlan is not null)
    {
      this.Quote.PaymentPlan.PaymentPlanListId = foundPlan.PaymentPlanListId;
      this.Quote.PaymentPlan.PlanDescription = foundPlan.Description;
      this.Quote.PaymentPlan.IsDeleted = false;
      this.Quote.PaymentPlan.DateAdded = DateTime.UtcNow;
      this.Quote.PaymentPlan.TotalPremium = DiamondImage.FullTermPremium;
      // A plan counts as EFT when its description contains "EFT" or "CC", so card plans are
      // flagged EFT too; the match is case sensitive.
      if ((foundPlan.Description?.Contains("EFT") ?? false) || (foundPlan.Description?.Contains("CC") ?? false))
      {
        this.Quote.PaymentPlan.IsEft = true;
      }
      else
      {
        this.Quote.PaymentPlan.IsEft = false;
      }
    }
  }

  public virtual Driver ConvertDriver(Diamond.Common.Objects.Policy.Driver driver)
  {
    // The driver is added to the quote before any field is mapped, so an exception part way
    // through leaves a partly filled driver in the list.
    Driver quoteDriver = Quote.Drivers.FluentAdd(new Driver());
    quoteDriver.Violations = [];
    quoteDriver.FirstName = driver.Name.FirstName;
    quoteDriver.MiddleName = driver.Name.MiddleName;
    quoteDriver.LastName = driver.Name.LastName;
    quoteDriver.DateOfBirth = driver.Name.BirthDate.DateTime;
    quoteDriver.RelationshipId = MapRelationship(driver.RelationshipTypeId, out var isApplicant);
    // The applicant driver shares the first insured's Uuid, linking the two; First throws if
    // ConvertInsureds added no insured.
    quoteDriver.Uuid = isApplicant ? Quote.Insureds.First().Uuid! : Guid.NewGuid().ToString();
    quoteDriver.DriverNumber = driver.DriverNum.Id;
    quoteDriver.Metadata.Set("DiamondId", driver.DriverNum.Id);

    // A nonzero exclude type marks the driver excluded unless that type is rated; an unknown type
    // counts as not rated and so excludes the driver.
    if (driver.DriverExcludeTypeId != 0)
      quoteDriver.IsExcluded = !MapExcludedDriverType(driver.DriverExcludeTypeId);

    // Excluded drivers return here without license, employer, gender or violation data.
    if (quoteDriver.IsExcluded)
      return quoteDriver;

    quoteDriver.Employers ??= [];
    quoteDriver.LicenseInfo ??= new();

    if (driver.DefDriver)
      quoteDriver.CertificateDate = driver.DefDriverDate.DateTime;

    if (driver.Employment is not null)
      quoteDriver.Employers.FluentAdd(
        new()
        {
          EmployerName = driver.Employment.Name.CommercialName1
        }
      );

    if (driver.Sr22FilingInfo)
      quoteDriver.SR22Requested = driver.Sr22FilingInfo;

    quoteDriver.GenderId = MapGender(driver.Name.SexId);
    quoteDriver.LicenseInfo.LicenseNumber = driver.Name.DLN;
    quoteDriver.LicenseInfo.LicenseState = MapStates((int)driver.Name.DLStateId);
    // Years and months combine into total months; 3 years and 4 months give 40.
    quoteDriver.LicenseInfo.MonthsLicensedInternationally =
      driver.YearsLicensedInternational * 12 + driver.MonthsLicensedInternational;
    quoteDriver.LicenseInfo.MonthsLicensed = driver.YearsLicensedInUS * 12 + driver.MonthsLicensedInState;

    // Licenses mapped to the IT prefix by MapStates store the license date as an international
    // date instead of a domestic one.
    if (quoteDriver.LicenseInfo.LicenseState.StartsWith("IT"))
      quoteDriver.LicenseInfo.IntDateLicensed = driver.Name.DLDate.DateTime;
    else
      quoteDriver.LicenseInfo.DateLicensed = driver.Name.DLDate.DateTime;

    quoteDriver.LicenseInfo.LicenseStatusId = MapLicenseStatus(driver.LicenseStatusId);
    quoteDriver.MaritalStatusId = MapMaritalStatus(driver.Name.MaritalStatusId);
    quoteDriver.IsGoodDriver = driver.GoodDriver;

    // copy driver violations (in this instance accidentViolation is a comp term and so vioaltions are stored in that table)
    foreach (var accidentViolation in driver.AccidentViolations.ToList())
    {
      Violation violation = quoteDriver.Violations.FluentAdd(new Violation());
      violation.ViolationListId = MapViolation(accidentViolation.AccidentsViolationsTypeId);
      // The date 1800-01-01 stands for no conviction date, so ConvictionDate is left unset.
      if (accidentViolation.ConvictionDate.DateTime != new DateTime(1800, 1, 1))
        violation.ConvictionDate = accidentViolation.ConvictionDate.DateTime;
      violation.IncidentDate = accidentViolation.AvDate.DateTime;
      violation.DMVPoints = (int)accidentViolation.DMVPoints;
      violation.Points = accidentViolation.Points;
      violation.ViolationNumber = accidentViolation.ViolationNum.Id;
    }
    return quoteDriver;
  }

  public virtual void ConvertDrivers()
  {
    // Each driver is appended in Diamond's order; ConvertDriver adds them to Quote.Drivers itself,
    // so the return value is not needed here.
    foreach (var driver in DiamondImage.LOB.RiskLevel.Drivers.ToList<Diamond.Common.Objects.Policy.Driver>())
    {
      ConvertDriver(driver);
    }
  }

  public virtual void ConvertInsureds()
  {
    var holder = DiamondImage.PolicyHolder;

    // Always adds a new first named insured; the applicant driver later reuses this Uuid.
    var insured = Quote.Insureds.FluentAdd(
      new Insured
      {
        Uuid = Guid.NewGuid().ToString(),
        DateOfBirth = holder.Name.BirthDate.DateTime,
        FirstName = holder.Name.FirstName,
        MiddleName = holder.Name.MiddleName,
        LastName = holder.Name.LastName,
        InsuredTypeId = 1 // Assume first named insured
      }
    );

    //Only the first vehicle is going to be consulted since include garaging address is checked any where +1 are both assigned to the same
    //addresss, meaning that a multi-vehicle scenario will only use one garaging address
    var firstVehicle = DiamondImage.LOB.RiskLevel.Vehicles.ToList().First();

    //If there is a different garaging address track it here otherwise use policyholder
    if (firstVehicle.GaragingAddress is not null && !firstVehicle.GaragingAddress.IsEmpty)
    {
      var garageLocation = ConvertLocation(firstVehicle.GaragingAddress.Address);
      garageLocation.LocationType =
        Lookup
          .GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)
          ?.FirstOrDefault(X => X.Code.Equals("ga", StringComparison.CurrentCultureIgnoreCase))
          ?.LocationTypeId ?? 0;
      // GaragingAddress holds a location number, not the location itself.
      Quote.GaragingAddress = garageLocation.LocationNumber;
    }

    // Mailing address falls back from billing addressee to policy holder to client, using the
    // first that is present and not empty.
    var bestAddress = DiamondImage.BillingAddressee.Address;
    if (bestAddress is null || bestAddress.IsEmpty)
      bestAddress = DiamondImage.PolicyHolder.Address;
    if (bestAddress is null || bestAddress.IsEmpty)
      bestAddress = DiamondImage.Policy.Client.Address;
    if (bestAddress is not null && !bestAddress.IsEmpty)
    {
      //Matching the latest converted address to avoid an extra address entry
      if (
        firstVehicle.GaragingAddress?.Address is not null
        && bestAddress.DefaultAddressDisplayName == firstVehicle.GaragingAddress.Address.DefaultAddressDisplayName
      )
      {
        Quote.MailingAddress = Quote.GaragingAddress;
      }
      else
      {
        var mailingLocation = ConvertLocation(bestAddress);
        mailingLocation.LocationType =
          Lookup
            .GetLocationTypes(Quote.ProgramId, Quote.ProgramVersionId)
            ?.FirstOrDefault(X => X.Code.Equals("ma", StringComparison.CurrentCultureIgnoreCase))
            ?.LocationTypeId ?? 0;
        Quote.MailingAddress = mailingLocation.LocationNumber;
      }
    }

    //This might not be the ideal scenario, but quoting requires at least one address be entered, so both
    //garaging and mailing are the same if only one was passed
    if (Quote.MailingAddress > 0 && Quote.GaragingAddress == 0)
      Quote.GaragingAddress = Quote.MailingAddress;

    var telephones = holder.Phones;
    var homeNumber = telephones.FirstOrDefault(X => X.TypeId == PhoneType.Home);

    if (homeNumber != null)
    {
      // Keeps digits only; "(555) 123-4567" becomes "5551234567".
      insured.HomePhone = homeNumber.Number.RegexReplace("[^0-9]", "");
    }

    var cellNumber = telephones.FirstOrDefault(X => X.TypeId == PhoneType.Mobile);

    if (cellNumber != null)
    {
      insured.CellPhone = cellNumber.Number.RegexReplace("[^0-9]", "");
    }

    if (holder.Emails.Count > 0)
    {
      // Only the first email is kept.
      insured.Email = holder.Emails[0].Address;
    }
  }

  public virtual Location ConvertLocation(Diamond.Common.Objects.Address address)
  {
    // Location numbers continue from the highest existing one, starting at 1 for an empty list;
    // existing numbers 1 and 3 give 4.
    int newLocationNumber =
      Quote.Locations.Select(X => X.LocationNumber).DefaultIfEmpty(0).Max() + 1;

    var location = Quote.Locations.FluentAdd(
      new Location { LocationNumber = newLocationNumber, Uuid = Guid.NewGuid().ToString() }
    );

    if (!string.IsNullOrEmpty(address.POBox))
    {
      location.Address1 = "POBox " + address.POBox;
    }
    else
    {
      location.Address1 = address.HouseNumber + " " + address.StreetName;
      if (!string.IsNullOrEmpty(address.ApartmentNumber))
      {
        // A single-token apartment gets a "#" prefix, as in "12 Main St # 4B"; apartment text with
        // a space, such as "Unit 4B", is appended as is.
        if (!address.ApartmentNumber.Trim().Contains(" "))
          location.Address1 += " #";
        location.Address1 += " " + address.ApartmentNumber;
      }
    }

    location.City = address.City;
    location.State = MapStates(address.StateId);
    location.PostalCode = address.Zip;

    return location;
  }

  public virtual void ConvertPolicyInfo()
  {
    var image = DiamondImage;
    if (image.PolicyNumber.Length > 0)
    {
      // ProgramId comes from the first three characters of the policy number; an empty number
      // leaves ProgramId at whatever the reused quote already held.
      Quote.ProgramId = ResolveProgram(image.PolicyNumber);
    }

    Quote.PolicyNumber = image.PolicyNumber;
    Quote.DiamondId = image.PolicyId;
    Quote.DiamondPolicyImageNumber = image.PolicyImageNum;
    Quote.Metadata.Set("DiamondVersionId", image.VersionId);
    Quote.Term = MapPolicyTerm(image.PolicyTermId);

    Quote.EffectiveDate = CreateDateFromInsDates(
      Quote.ProgramId,
      image.EffectiveDate.DateTime,
      image.EffTimeDateTimeAdjusted
    );
    Quote.RenewalNumber = image.RenewalVersion;
    Quote.Metadata.Set("ClientId", image.Policy.ClientId?.Id ?? 0);

    // map quote specific fields
    Quote.DiamondPolicyImageNumber = image.PolicyImageNum;

    // note program version must match the effective date of the policy
    // We can't use the method ToProgramTime because it forces a UTC conversion that can break an offset created by a server located in a different timezone than the
    // actual program (like a colorado program will be -7 but our server will be -4)
    // This method assumes that the time HAS already been converted to program time and that subsequent operations will be done logically with that program time
    Quote.ProgramVersionId =
      Lookup
        .GetProgramVersions(Quote.ProgramId)!
        .Where(item => item.ProgramId == Quote.ProgramId)
        .Where(item => item.EffectiveDate <= Quote.EffectiveDate)
        .OrderByDescending(item => item.EffectiveDate)
        .FirstOrDefault()
        ?.ProgramVersionId ?? 0;

    // ProgramVersionId must already be set here, since the status catalog is looked up by program
    // and version.
    Quote.PolicyStatusId = MapPolicyStatus(image.Policy.PolicyCurrentStatusId, out var isCancelled);
    Quote.Metadata.Set("DiamondImageStatus", MapPolicyImageStatus(image.PolicyStatusCodeId));

    // Cancel status
    if (isCancelled)
    {
      // note the framework specifies a cancel date, so on the remote chance we need to derive
      // their model object to DB model as a new program with no cancel date, the cancel date
      // will be set to now.
      DateTimeOffset cancelDate = DateTime.SpecifyKind(image.Policy.CancelDate.DateTime, DateTimeKind.Local);
      // Only a cancelled status reaches here, and the cancel date, read in the server's zone like
      // the effective date, is shifted into the program's time zone.
      Quote.CancelDate = cancelDate.ToProgramTime(Quote.ProgramId);
    }
    // expiring policy has to be triggered manually, since the expiration job queries in batches and processes them nightly
    // due to this we will manually check and set policies as expired as needed
    else if (
      Quote.ExpirationDate() < DateTimeOffset.Now
      && image.Policy.PolicyCurrentStatusId == (int)Policy_Statuses.InForce //Manually expire active policies that have expired
    )
      Quote.PolicyStatusId = MapPolicyStatus((int)Policy_Statuses.Expired, out _);
    // underwriting information

    Quote.Metadata.Set("DiamondTransactionReasonId", image.TransactionReasonId);
    Quote.Metadata.Set("ReappliedFromImageNum", image.ReappliedFromImageNum);
    Quote.TransactionReason = MapTransactionReason(image.TransactionReasonId);

    // Flags are appended, not replaced, so a reused quote that already carries a Do Not Reinstate
    // flag gets a second one.
    Quote.UnderwritingFlags ??= [];

    if (image.DoNotReinstate)
      Quote.UnderwritingFlags.Add(CreateDoNotReinstateFlag());

    SetMotorClub(image);
    SetPermissiveUseBuyBack(image);
    SetNamedOwnerOnly(image);
  }

  protected virtual int ResolveProgram(string policyNumber)
  {
    // Throws if the policy number is shorter than three characters; the caller only checks that it
    // is non-empty.
    var programCode = policyNumber[..3];
    var program = Lookup
      .GetPrograms()
      .FirstOrDefault(X => X.Code.Equals(programCode, StringComparison.CurrentCultureIgnoreCase));
    // An unknown program code yields 0, which then makes every later catalog lookup search program
    // 0.
    return program?.ProgramId ?? 0;
  }

  protected virtual DateTimeOffset CreateDateFromInsDates(
    int programId,
    DateTime dateTime,
    InsDateTime effTimeDateTimeAdjusted
  )
  {
    // build a new datetimeoffset from the provided information. You cannot call .ToUniversalTime() on this type because ofy the missing timezone information provided by the Diamond objects
    // We can't use the method ToProgramTime because it forces a UTC conversion that can break an offset created by a server located in a different timezone than the program (like a colorado program will be -7 but our server will be -4)
    // This method assumes that the time HAS already been converted to program time and that subsequent operations will be done logically with that program time
    DateTimeOffset adjustDate = DateTime.SpecifyKind(dateTime.Date + effTimeDateTimeAdjusted.DateTime.TimeOfDay, DateTimeKind.Local);
    // Seconds are dropped and the server's UTC offset on that date and time is stamped on before
    // conversion; for date 2024-03-15 and time 12:30 with a -4 offset, the value is 2024-03-15
    // 12:30 -04:00 before ToProgramTime.
    DateTimeOffset serverDate = new(
      dateTime.Year,
      dateTime.Month,
      dateTime.Day,
      effTimeDateTimeAdjusted.DateTime.Hour,
      effTimeDateTimeAdjusted.DateTime.Minute,
      0,
      adjustDate.Offset
    );

    // takes the converted UTC time and adjusts it back to the program's time.
    return serverDate.ToProgramTime(programId);
  }

  /// <summary>
  /// map named owner only information
  /// </summary>
  /// <remarks>
  /// Should be overridden by adapters handling dirrerent clients but also should remain as virtual to preserve generic
  /// client backwards compatibility
  /// </remarks>
  protected virtual void SetNamedOwnerOnly(Image image) { }

  protected abstract string MapTransactionReason(int transactionReasonId);

  protected virtual int MapPolicyTerm(dynamic policyTermId)
  {
    // Returns the term length in months, or 0 when the term id is not in the version data.
    return VersionData
        .PolicyTerms.Where(X => X.PolicyTermId == policyTermId)
        .FirstOrDefault()
        ?.Months ?? 0;
  }

  public virtual void ConvertProducerInfo()
  {
    var agency = DiamondImage.Agency;
    Quote.ProducerCode = agency?.Code ?? string.Empty;
  }

  public virtual void ConvertPolicyCoverages()
  {
    // policy level coverages
    var umAndUim = DiamondImage.LOB.PolicyLevel.Coverages.ToList<Diamond.Common.Objects.Coverage>().Where(X => X.CoverageCodeId == 17).FirstOrDefault(); // UNDERINSURED
    // Only a checked underinsured coverage (Diamond code 17) is added at policy level, and it
    // always uses Diamond limit 1.
    if (umAndUim?.Checkbox == true)
    {
      this.Quote.Coverages.FluentAdd(
        new Quoting.Framework.Entities.Coverage
        {
          CoverageCodeId = MapCoverageCode((int)umAndUim.CoverageCodeId),
          InitialPremium = Convert.ToDecimal(umAndUim.FullTermPremium),
          Premium = Convert.ToDecimal(umAndUim.FullTermPremium),
          CoverageLimitId = MapCoverageLimit(1, MapCoverageCode((int)umAndUim.CoverageCodeId)),
          Calculation = umAndUim.Calc
        }
      );
    }
  }

  public virtual Vehicle ConvertVehicle(Diamond.Common.Objects.Policy.Vehicle vehicle)
  {
    var quotevehicle = Quote.Vehicles.FluentAdd(new Vehicle());
    quotevehicle.Uuid = Guid.NewGuid().ToString();
    quotevehicle.Symbols = [];
    quotevehicle.Coverages = [];
    quotevehicle.CustomEquipment = [];
    // AssignedDriver holds the Diamond driver number, which matches DriverNumber set on converted
    // drivers.
    quotevehicle.AssignedDriver = vehicle.AssignedDriverNum.Id;
    quotevehicle.Metadata.Set("DiamondId", vehicle.VehicleNum.Id);
    quotevehicle.Make = vehicle.Make;
    quotevehicle.Model = vehicle.Model;
    quotevehicle.Year = vehicle.Year;
    if (vehicle.CostNew > 0)
      quotevehicle.CostNewAmount = (int)Math.Round(vehicle.CostNew, 0);
    quotevehicle.AnnualMileage = vehicle.AnnualMiles;
    quotevehicle.HasRecoveryDevice = vehicle.AntitheftDisc;
    quotevehicle.OwnershipTypeId = MapOwnershipType(vehicle.Leased);

    quotevehicle.LicensePlate = vehicle.LicensePlateNumber;
    quotevehicle.HasDaytimeRunningLights = vehicle.DayRunLightId == 1;
    quotevehicle.OdometerReading = vehicle.OdometerReading;

    if (vehicle.CustomEquipmentAmount > 0)
    {
      // Diamond gives only one equipment total, so it becomes a single generically described item.
      CustomEquipment customEquipment = quotevehicle.CustomEquipment.FluentAdd(new CustomEquipment());
      customEquipment.ItemDescription = "Special Equipment Item";
      customEquipment.ItemValue = vehicle.CustomEquipmentAmount;
    }
    quotevehicle.OneWayMiles = vehicle.Miles;
    quotevehicle.IsFourWheelDrive = vehicle.DriveTypeId == 3;
    quotevehicle.IsSalvaged = vehicle.HasSalvagedTitle;
    quotevehicle.IsGrayMarket = vehicle.IsFromGrayMarket;
    quotevehicle.PurchaseDate = vehicle.PurchasedDate.DateTime;
    quotevehicle.VehicleNumber = vehicle.VehicleDisplayNum;
    quotevehicle.VIN = vehicle.Vin;
    quotevehicle.VINPattern = vehicle.Vin;
    quotevehicle.BodyTypeId = MapBodyTypes(vehicle.BodyTypeId);
    quotevehicle.PerformanceTypeId = MapPerformanceType(vehicle.PerformanceTypeId);
    quotevehicle.PrimaryUseTypeId = MapPrimaryUse(vehicle.VehicleUseTypeId);

    // A cylinder count that does not parse as an integer leaves Cylinders unset.
    if (int.TryParse(vehicle.Cylinders, out var numberOfCylinders))
      quotevehicle.Cylinders = numberOfCylinders;

    quotevehicle.IsConvertible = vehicle.IsConvertibleVehicle;
    quotevehicle.RestraintTypeId = MapRestraintTypes(vehicle.RestraintTypeId);

    if (vehicle.Damage)
    {
      quotevehicle.ExistingDamages = [];
      ExistingDamage existingDamage = quotevehicle.ExistingDamages.FluentAdd(new ExistingDamage());
      existingDamage.DamageDescription = vehicle.DamageRemarks;
      existingDamage.DamageEstimate = (int)vehicle.PhysicalDamageAmount;
    }

    //Vehicle Symbols
    var vehicleSymbols = vehicle.VehicleSymbols;
    if (vehicleSymbols is not null)
    {
      // Diamond symbol types 3, 1 and 2 map to medical/PIP, collision and comprehensive; only the
      // user override value is copied.
      var medicalSymbol = vehicleSymbols.FirstOrDefault(X => X.VehicleSymbolCoverageTypeId == 3);
      var collisionSymbol = vehicleSymbols.FirstOrDefault(X => X.VehicleSymbolCoverageTypeId == 1);
      var comprehensiveSymbol = vehicleSymbols.FirstOrDefault(X => X.VehicleSymbolCoverageTypeId == 2);

      if (medicalSymbol != null)
      {
        var item = quotevehicle.Symbols.FluentAdd(new VehicleSymbol());
        item.SymbolTypeId = VehicleSymbolTypes.MedicalAndPersonalInjuryProtection;
        item.Value = medicalSymbol.UserOverrideSymbol;
      }

      if (collisionSymbol != null)
      {
        var item = quotevehicle.Symbols.FluentAdd(new VehicleSymbol());
        item.SymbolTypeId = VehicleSymbolTypes.Collision;
        item.Value = collisionSymbol.UserOverrideSymbol;
      }

      if (comprehensiveSymbol != null)
      {
        var item = quotevehicle.Symbols.FluentAdd(new VehicleSymbol());
        item.SymbolTypeId = VehicleSymbolTypes.Comprehensive;
        item.Value = comprehensiveSymbol.UserOverrideSymbol;
      }
    }

    //Coverages
    foreach (var coverage in vehicle.Coverages.ToList<Diamond.Common.Objects.Coverage>())
    {
      var coverageItem = quotevehicle.Coverages.FluentAdd(new Quoting.Framework.Entities.Coverage());
      coverageItem.CoverageCodeId = MapCoverageCode((int)coverage.CoverageCodeId);
      coverageItem.InitialPremium = Convert.ToDecimal(coverage.FullTermPremium);
      coverageItem.Premium = Convert.ToDecimal(coverage.FullTermPremium);
      // Diamond code 13 takes its limit from the checkbox, not from CoverageLimitId.
      if (coverage.CoverageCodeId == 13)
      {
        if (coverage.Checkbox)
        {
          // Catalog limit 31, $1000 deductible.
          coverageItem.CoverageLimitId = 31; //$1000 deductible
        }
        else
        {
          // Catalog limit 32, no deductible.
          coverageItem.CoverageLimitId = 32; //No deductible
        }
      }
      else
      {
        coverageItem.CoverageLimitId = MapCoverageLimit((int)coverage.CoverageLimitId, coverageItem.CoverageCodeId);
      }
      coverageItem.Calculation = coverage.Calc;
    }
    if (vehicle.AdditionalInterests is not null)
    {
      foreach (Diamond.Common.Objects.Policy.AdditionalInterest additionalInterest in vehicle.AdditionalInterests)
      {
        // Additional interests go on the quote, not the vehicle, and are tied back by vehicle
        // number.
        var item = Quote.AdditionalInterests.FluentAdd(new Quoting.Framework.Entities.AdditionalInterest());
        if (!string.IsNullOrEmpty(additionalInterest.AdditionalInterestList?.Address?.POBox))
        {
          item.Address1 = "POBox " + additionalInterest.AdditionalInterestList?.Address?.POBox;
        }
        else
        {
          item.Address1 =
            $"{additionalInterest.AdditionalInterestList?.Address?.HouseNumber} {additionalInterest.AdditionalInterestList?.Address?.StreetName}";
          if (!string.IsNullOrEmpty(additionalInterest.AdditionalInterestList?.Address?.ApartmentNumber))
          {
            // Unlike ConvertLocation, the "#" is always added here, even when the apartment text
            // contains a space.
            item.Address1 =
              item.Address1 + " #" + additionalInterest.AdditionalInterestList.Address.ApartmentNumber;
          }
        }
        item.Name = additionalInterest.AdditionalInterestList?.Name.CommercialName1;
        item.City = additionalInterest.AdditionalInterestList?.Address?.City;
        item.State = additionalInterest.AdditionalInterestList?.Address?.StateAbbreviation;
        item.PostalCode = additionalInterest.AdditionalInterestList?.Address?.Zip;
        item.InterestTypeId = MapAdditionalInterestType(additionalInterest.AdditionalInterestTypeId);
        item.VehicleNumber = quotevehicle.VehicleNumber;
        item.DiamondId = additionalInterest.AdditionalInterestListId;
        item.Metadata.Set("DiamondId", additionalInterest.AdditionalInterestListId);
      }
    }

    return quotevehicle;
  }

  public virtual void ConvertVehicles()
  {
    foreach (var vehicle in DiamondImage.LOB.RiskLevel.Vehicles.ToList())
    {
      ConvertVehicle(vehicle);
    }
  }

  /// <summary>
  /// map motor club membership to mi additional interest
  /// </summary>
  /// <remarks>
  /// Should be overridden by adapters handling different clients but also should remain as virtual to preserve generic
  /// client backwards compatibility
  /// </remarks>
  protected virtual void SetMotorClub(Image image) { }

  /// <summary>
  /// map permissive use buy back information
  /// </summary>
  /// <remarks>
  /// Should be overridden by adapters handling different clients but also should remain as virtual to preserve generic
  /// client backwards compatibility
  /// </remarks>
  protected virtual void SetPermissiveUseBuyBack(Image image) { }

  protected virtual UnderwritingFlag CreateDoNotReinstateFlag()
  {
    return new()
    {
      FlagDescription = "Do Not Reinstate",
      FlagScopeId = QuoteScope.Quote,
      IsPrivate = true
    };
  }

  protected virtual int MapAdditionalInterestType(int diamondId) =>
    Lookup
      .GetAdditionalInterestTypes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.AdditionalInterestTypeId ?? 0;

  protected virtual int MapBodyTypes(int diamondId) =>
    Lookup
      .GetBodyTypes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.BodyTypeId ?? 0;

  protected virtual int MapCoverageCode(int diamondId) =>
    Lookup
      .GetCoverageCodes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.CoverageCodeId ?? 0;

  protected virtual int MapCoverageLimit(int diamondId, int coverageCodeId) =>
    Lookup
      .GetCoverageLimits(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId && X.CoverageCodeId == coverageCodeId)
      ?.CoverageLimitId ?? 0;

  /// <summary>
  /// Returns true only when the exclude type exists and is rated; ConvertDriver excludes the driver
  /// on false.
  /// </summary>
  protected virtual bool MapExcludedDriverType(int diamondId) =>
    VersionData.DriverExcludeTypes.FirstOrDefault(X => X.DriverExcludeTypeId == diamondId)?.IsRated ?? false;

  protected virtual GenderType MapGender(int diamondSexId) =>
    diamondSexId switch
    {
      1 => GenderType.Male,
      2 => GenderType.Female,
      _ => GenderType.NotSpecified
    };

  protected virtual int MapLicenseStatus(int diamondId) =>
    Lookup
      .GetLicenseStatuses(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.LicenseStatusId ?? 0;

  protected virtual int MapMaritalStatus(int diamondId) =>
    Lookup
      .GetMaritalStatuses(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.MaritalStatusId ?? 0;

  protected virtual int MapOwnershipType(bool isLeased)
  {
    var codes = Lookup.GetOwnershipTypes(Quote.ProgramId, Quote.ProgramVersionId);
    string code = isLeased ? "leased" : "owned";
    return codes
        .FirstOrDefault(X => X.Code.Equals(code, StringComparison.CurrentCultureIgnoreCase))
        ?.OwnershipTypeId ?? 0;
  }

  protected virtual int MapPerformanceType(int diamondId) =>
    Lookup
      .GetPerformanceTypes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.PerformanceTypeId ?? 0;

  protected virtual int MapRestraintTypes(int diamondId) =>
    Lookup
      .GetRestraintTypes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.RestraintTypeId ?? 0;

  public virtual int MapPolicyStatus(int diamondId, out bool isCancelled)
  {
    var statuses = Lookup.GetPolicyStatus(Quote.ProgramId, Quote.ProgramVersionId);

    isCancelled = false;

    // Diamond status 0 maps to the program's pending status.
    if (diamondId == 0)
      return statuses
          .FirstOrDefault(X => X.Code.Equals("pending", StringComparison.CurrentCultureIgnoreCase))
          ?.PolicyStatusTypeId ?? 0;
    var status = statuses.FirstOrDefault(X => X.DiamondId == diamondId);
    // Cancellation is recognised only by the exact lowercase code "cancelled"; an unknown status
    // id returns 0 and is not cancelled.
    isCancelled = (status?.Code ?? string.Empty) == "cancelled"; // diamond code
    return status?.PolicyStatusTypeId ?? 0;
  }

  public virtual int MapPolicyStatus(int diamondId) => MapPolicyStatus(diamondId, out var _);

  public virtual int MapPolicyImageStatus(int policyStatusCodeId)
  {
    // Arguments are passed version first, then program, unlike the other catalog calls.
    var statuses = Lookup.GetPolicyImageStatusTypes(Quote.ProgramVersionId, Quote.ProgramId);

    if (policyStatusCodeId == 0)
      return statuses
          .FirstOrDefault(X => X.Code.Equals("pending", StringComparison.CurrentCultureIgnoreCase))
          ?.PolicyImageStatusTypeId ?? 0;
    var status = statuses.FirstOrDefault(X => X.DiamondId == policyStatusCodeId);
    return status?.PolicyImageStatusTypeId ?? 0;
  }

  protected virtual int MapPrimaryUse(int diamondId) =>
    Lookup
      .GetPrimaryUseTypes(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.PrimaryUseTypeId ?? 0;

  protected virtual int MapRelationship(int diamondId, out bool isApplicant)
  {
    var relationships = Lookup.GetRelationshipTypes(Quote.ProgramId, Quote.ProgramVersionId);
    var relationship = relationships.FirstOrDefault(X => X.DiamondId == diamondId);

    if (relationship is null)
    {
      // Unknown relationship ids fall back to the "other" type; when that is missing too, 0 is
      // returned and the driver is not an applicant.
      relationship = relationships.FirstOrDefault(X => X.Code == "other");
    }

    isApplicant = relationship?.Code == "applicant";

    return relationship?.RelationshipTypeId ?? 0;
  }

  protected virtual int MapRelationship(int diamondId) => MapRelationship(diamondId, out var _);

  protected virtual string MapStates(int stateId)
  {
    try
    {
      // Numbers that are not State members give a null name and so return an empty string.
      string? stateName = System.Enum.GetName(typeof(State), stateId);

      // invalid state?
      if (string.IsNullOrWhiteSpace(stateName))
        return string.Empty;

      // NOTE: Diamond codes these states with a CW prefix, the quoting framework expects IT
      if (stateName?.StartsWith("CW") == true)
        stateName = "IT";

      return stateName;
    }
    catch
    {
      return string.Empty;
    }
  }

  protected virtual int MapViolation(int diamondId) =>
    Lookup
      .GetViolationList(Quote.ProgramId, Quote.ProgramVersionId)
      .FirstOrDefault(X => X.DiamondId == diamondId)
      ?.ViolationListId ?? 0;
}

/*
 * Builds a Diamond policy Image from a portal Quote, either filling a new Image or updating one
 * passed in through LoadExistingImage. ConvertQuoteToImage stores the quote and then runs a fixed
 * sequence: policy, client and phone data, pay plan, agency, included drivers, excluded drivers,
 * vehicles, discounts, losses and a final numbering pass. The steps share state only through the
 * Quote and Image properties. Portal ids become Diamond ids through the catalog service, keyed by
 * the quote's program and program version, and through the injected version and system data. On
 * endorsements, deleted portal records mark the matching Diamond records Delete and only new
 * coverages are numbered; on other quote types deleted records are skipped and drivers,
 * violations, vehicles and coverages are renumbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CysaRio.Helpers;
using CysaRio.Helpers.Extensions;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Quoting.Framework;

namespace CysaRio.Ralrolor.Processors
{
    /// <summary>
    /// Abstract base for the conversion. Nearly every step is virtual, so a derived adapter can
    /// replace one step while ConvertQuoteToImage still calls the steps in the same order.
    /// </summary>
    public abstract class QuoteToDiamondAdapter : IQuoteToDiamondAdapter
    {
        /// <summary>
        /// Flat copy of one billing pay plan row from SystemData.BillingPayPlans, built by
        /// GetPaymentPlansFromDiamond and MapPaymentPlanList so that both can filter and match on
        /// the same fields.
        /// </summary>
        public class DiamondPayPlan
        {
            /// <summary>
            /// MapPaymentPlanList compares this text with a catalog code after collapsing double
            /// spaces, ignoring case.
            /// </summary>
            public string Description = string.Empty;
            public int BillMethodId;
            public int PolicyTermId;
            public int CSLOBId;
            /// <summary>
            /// Bounds of the window in which the plan applies to new business. MapPaymentPlanList
            /// checks the quote's effective date against both ends inclusively.
            /// </summary>
            public DateTime NewBusinessStartDate, NewBusinessEndDate;
            /// <summary>
            /// Holds the row's BillingPayPlanId. AddPayPlanInformation ends up writing this value
            /// to Image.CurrentPayplanId and to the account.
            /// </summary>
            public int PaymentPlanId;
        }

        /// <summary>
        /// Used only when building additional interests. It stores portal interests that have no
        /// Diamond id yet and loads interest lists as Diamond objects.
        /// </summary>
        protected readonly IDiamondInterestListPersistence additionalInterestPersistence;
        /// <summary>
        /// Resolves the quote's producer code to an agency record whose metadata holds the Diamond
        /// agency id.
        /// </summary>
        protected readonly IDiamondAgencyPersistence agencyPersistence;
        /// <summary>
        /// Catalog of portal lookup lists. Every query passes Quote.ProgramId and
        /// Quote.ProgramVersionId, and the matched item's DiamondId is the value written into the
        /// Image.
        /// </summary>
        protected readonly CatalogService Lookup;

        /// <summary>
        /// Stores the dependencies only. Quote and Image stay unset until ConvertQuoteToImage or
        /// LoadExistingImage runs. The dynamic version and system data are converted to the typed
        /// properties when assigned, so an object of the wrong type fails here at runtime and not
        /// later during conversion.
        /// </summary>
        public QuoteToDiamondAdapter(CatalogService catalogService, IDiamondInterestListPersistence additionalInterestPersistence, IDiamondAgencyPersistence agencyPersistence, int cSLOB, dynamic versionData, dynamic systemData)
        {
            Lookup = catalogService;
            this.additionalInterestPersistence = additionalInterestPersistence;
            this.agencyPersistence = agencyPersistence;
            CSLOB = cSLOB;
            VersionData = versionData;
            SystemData = systemData;
        }

        /// <summary>
        /// Compared with each pay plan's CompanyStateLobId, so only plans for this value are ever
        /// considered.
        /// </summary>
        protected int CSLOB { get; set; }
        /// <summary>
        /// Supplies BillingPayPlans, the only system list read here, filtered by both pay plan
        /// methods.
        /// </summary>
        protected CysaRio.Ralrolor.Entities.DiamondSystemData SystemData { get; set; }
        /// <summary>
        /// Supplies bill methods, policy terms, driver exclusion types, restraint types and
        /// scheduled item types for the Map helpers.
        /// </summary>
        protected CysaRio.Ralrolor.Entities.DiamondVersionData VersionData { get; set; }
        /// <summary>
        /// Set by ConvertQuoteToImage before any step runs. IsEndorsement and nearly every step
        /// read it, so calling a step directly first requires setting this property.
        /// </summary>
        public Quote Quote { get; set; }
        /// <summary>
        /// The object being built. When it is null at conversion time, a new Image flagged as new
        /// is created; otherwise the steps update the records already in it.
        /// </summary>
        public Diamond.Common.Objects.Policy.Image Image { get; set; }
        /// <summary>
        /// Copied to Image.VersionId only for non-endorsement quotes. Endorsements keep the version
        /// already on the loaded image.
        /// </summary>
        public int VersionId { get; set; }
        /// <summary>
        /// Read by most steps to choose between update-and-delete handling and rebuild handling. It
        /// dereferences Quote, so it throws while Quote is null.
        /// </summary>
        public bool IsEndorsement { get => Quote.QuoteTypeId == QuoteType.Endorsement; }
        public int LastViolationNumber { get; set; }

        /// <summary>
        /// Keeps only the digits and requires exactly ten. For example, "555.123.4567" becomes
        /// "(555)123-4567", while "1-555-123-4567" has eleven digits and gives an empty string.
        /// Formatting an already formatted number returns it unchanged, because the same ten digits
        /// are extracted again. Regex.Replace throws on a null number.
        /// </summary>
        protected virtual string ToDiamondPhone(string number)
        {
            string digits = Regex.Replace(number, "[^0-9]", "");
            
            if(digits.Length != 10)
            {
                return string.Empty;
            }
            return string.Format("({0}){1}-{2}", digits.Substring(0, 3), digits.Substring(3, 3), digits.Substring(6, 4));
        }
        /// <summary>
        /// Creates a new phone marked Add. The number always passes through ToDiamondPhone, so
        /// callers that format first get the same text back.
        /// </summary>
        public virtual Diamond.Common.Objects.Phone ConvertPhone(Diamond.Common.Enums.PhoneType typeId, string number, Diamond.Common.Enums.NameAddressSource source)
        {
            Diamond.Common.Objects.Phone newPhone = new Diamond.Common.Objects.Phone { TypeId = typeId };
            newPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            newPhone.Number = ToDiamondPhone(number);
            newPhone.NameAddressSourceId = source;
            return newPhone;
        }
        /// <summary>
        /// Narrows the billing pay plans to this policy term, the adapter's CSLOB and the bill
        /// method, then returns the plan whose BillingPayPlanId equals DiamondId, or null when none
        /// does. Unlike MapPaymentPlanList, it checks no date window and no description.
        /// </summary>
        public virtual DiamondPayPlan GetPaymentPlansFromDiamond(int versionId, int policyTermId, int billMethodId,int DiamondId,DateTimeOffset effectiveDate,int renewalVersion, int programId,dynamic NQuote)
        {
            var diamondPaymentPlans = SystemData.BillingPayPlans
                            .Where(X => X.PolicyTermId == policyTermId 
                            && X.CompanyStateLobId == this.CSLOB
                            && X.BillMethodId == billMethodId)
                            .Select(X => new DiamondPayPlan
                            {
                                BillMethodId = X.BillMethodId,
                                PolicyTermId = X.PolicyTermId,
                                NewBusinessStartDate = X.NewBusinessStartDate,
                                NewBusinessEndDate = X.NewBusinessEndDate,
                                Description = X.Description,
                                CSLOBId = X.CompanyStateLobId,
                                PaymentPlanId = X.BillingPayPlanId
                            }).ToList();

            if(diamondPaymentPlans == null)
            {
                return null;
            }
            return diamondPaymentPlans.FirstOrDefault(X => X.PaymentPlanId == DiamondId);
        }
        /// <summary>
        /// Returns -1 when VersionData has no bill methods at all. It returns 0 when bill methods
        /// exist but none belongs to the policy term, and otherwise the first matching
        /// BillMethodId. AddPayPlanInformation passes the result straight to the account and to
        /// MapPaymentPlanList.
        /// </summary>
        public virtual int MapBillMethod(int diamondVersionId, int diamondPolicyTermId)
        {
            if (VersionData.BillMethods.IsNullOrEmpty())
            {
                return -1;
            }

            return VersionData.BillMethods.Where(X => X.PolicyTermId == diamondPolicyTermId)?.FirstOrDefault()?.BillMethodId ?? 0;
        }
        /// <summary>
        /// Finds the exclusion type whose description is exactly "Excluded" or "Rated"; the ==
        /// comparison is case-sensitive. It returns -1 when the list is null or has no match, where
        /// the other Map helpers return 0.
        /// </summary>
        public virtual int MapExcludedDriverType(bool isExcluded)
        {
            return VersionData.DriverExcludeTypes?.Where(X => X.Description == (isExcluded ? "Excluded" : "Rated"))?.FirstOrDefault()?.DriverExcludeTypeId ?? -1;
        }
        /// <summary>
        /// Resolves a pay plan id when the catalog gives no Diamond id. It keeps plans for the
        /// term, CSLOB and bill method, then needs the effective date inside the new-business
        /// window and the description to equal the code, ignoring case. It returns 0 when nothing
        /// matches.
        /// </summary>
        public virtual int MapPaymentPlanList(int versionId, int policyTermId, int billMethodId, string code, DateTimeOffset effectiveDate,int renewalVersion)
        {
            var diamondPaymentPlans = SystemData.BillingPayPlans
                            .Where(X => X.PolicyTermId == policyTermId 
                            && X.CompanyStateLobId == this.CSLOB && X.BillMethodId == billMethodId)
                            .Select(X => new DiamondPayPlan
                            {
                                BillMethodId = X.BillMethodId,
                                PolicyTermId = X.PolicyTermId,
                                NewBusinessStartDate = X.NewBusinessStartDate,
                                NewBusinessEndDate = X.NewBusinessEndDate,
                                Description = X.Description,
                                CSLOBId = X.CompanyStateLobId,
                                PaymentPlanId = X.BillingPayPlanId
                            }).ToList();

            // Replace removes one pass of double spaces: "Pay  In  Full" becomes "Pay In Full" and
            // matches the code "pay in full", but a run of three spaces still leaves two. The plan
            // dates are DateTime values converted to DateTimeOffset for the comparison.
            return diamondPaymentPlans?.FirstOrDefault(X => X.NewBusinessStartDate <= effectiveDate && X.NewBusinessEndDate >= effectiveDate && X.Description.Replace("  ", " ").Equals(code, StringComparison.CurrentCultureIgnoreCase))?.PaymentPlanId ?? 0;
        }
        /// <summary>
        /// Finds the first policy term with exactly this month count, so a quote Term of 6 needs a
        /// term whose Months is 6. It returns 0 when none exists.
        /// </summary>
        public virtual int MapPolicyTerm(int months)
        {
            return VersionData.PolicyTerms.FirstOrDefault(X => X.Months == months)?.PolicyTermId ?? 0;
        }
        /// <summary>
        /// Turns a short restraint code into the description text, then matches
        /// VersionData.RestraintTypes on that text, ignoring case. The switch is case-sensitive, so
        /// "NA" does not match the "na" case. An unmatched code or description yields 0.
        /// </summary>
        public virtual int MapRestraintType(string typeString)
        {
            string searchTerm = string.Empty;

            switch (typeString)
            {
                case "na":
                    searchTerm = "N/A";
                    break;
                case "dab":
                    searchTerm = "Driver Side Air Bag";
                    break;
                case "dpab":
                    searchTerm = "Driver and Passenger Air Bag";
                    break;
                case "dpsb":
                    searchTerm = "Driver and Passenger Automatic Seat Belts";
                    break;
                case "pdabsb":
                    searchTerm = "Driver and Passenger Automatic Seat Belts and Air Bags";
                    break;
                default:
                    break;
            }

            return VersionData.RestraintTypes.FirstOrDefault(X => X.Description.Equals(searchTerm, StringComparison.CurrentCultureIgnoreCase))?.RestraintTypeId ?? 0;
        }
        /// <summary>
        /// Matches the scheduled item type by description, ignoring case. AddVehicle passes
        /// "PERSONAL PROPERTY" for custom equipment; the result is 0 when no type has that
        /// description.
        /// </summary>
        public virtual int MapScheduleItemType(string typeString)
        {
            return VersionData.ScheduledItemsTypes.FirstOrDefault(X => X.Description.Equals(typeString, StringComparison.CurrentCultureIgnoreCase))?.ScheduledItemsTypeId ?? 0;
        }
        /// <summary>
        /// Adds a coverage only when the vehicle has none with this Diamond code.
        /// SetVehicleCoverage calls this for each code before reading the coverage back, so
        /// afterwards exactly one such coverage is found. A code id of 0, which comes from a
        /// missing catalog entry, adds a coverage with code 0.
        /// </summary>
        public virtual void AddCoverageIfNotExisting(Diamond.Common.Objects.Policy.Vehicle vehicle, int diamondCoverageCodeId)
        {
            if (!vehicle.Coverages.ToList().Any(X => X.CoverageCodeId == diamondCoverageCodeId))
            {
                Diamond.Common.Objects.Coverage newCoverage = new Diamond.Common.Objects.Coverage();
                // Flagged as new so that PostConvert gives it a coverage number on endorsements.
                newCoverage.SetIsNewValue(true);
                newCoverage.CoverageCodeId = diamondCoverageCodeId;
                newCoverage.CoverageLimitId = 0; //Default to No Coverage

                vehicle.Coverages.Add(newCoverage);
            }
        }
        public virtual void PreConvert() { }
        /// <summary>
        /// Builds a detached Diamond address from a portal location. Missing city and county are
        /// filled with fixed "Unknown" text. Postal code 43215 with ZipFour 1234 gives
        /// "43215-1234", while ZipFour "0000" or empty gives "43215". No zip is set without a
        /// postal code.
        /// </summary>
        public virtual Diamond.Common.Objects.Address ConvertLocation(Location location)
        {
            var return_value = new Diamond.Common.Objects.Address();

            if (!string.IsNullOrWhiteSpace(location.State))
            {
                // Enum.Parse with ignoreCase accepts the state name in any case but throws for a
                // name that is not in the State enum. ResolveClientAddress and AddVehicle call
                // this method, so such a state stops the whole conversion.
                return_value.StateId = (int)Enum.Parse(typeof(Diamond.Common.Enums.State), location.State, true);
            }

            return_value.City = string.IsNullOrEmpty(location.City) ? "Unknown City" : location.City;
            return_value.County = string.IsNullOrEmpty(location.County) ? "Unknown County" : location.County;
            if (!string.IsNullOrEmpty(location.PostalCode))
            {
                if (string.IsNullOrEmpty(location.ZipFour) || location.ZipFour == "0000")
                {
                    return_value.Zip = location.PostalCode;
                }
                else
                {
                    return_value.Zip = location.PostalCode + "-" + location.ZipFour;
                }
            }

            // An empty street line or the word "none" in any case produces house number "0" and
            // "Unknown Street" in place of a parsed street.
            if (string.IsNullOrEmpty(location.Address1) || location.Address1.Equals("none", StringComparison.CurrentCultureIgnoreCase))
            {
                return_value.HouseNumber = "0";
                return_value.StreetName = "Unknown Street";
            }
            else
            {
                // Both address lines are joined with a space so the parser can find an apartment
                // or PO box written on the second line.
                AddressParser diamond_address = new AddressParser(location.Address1 + " " + location.Address2);
                return_value.POBox = diamond_address.POBox;
                return_value.HouseNumber = diamond_address.HouseNumber;
                return_value.StreetName = diamond_address.StreetName;

                // The apartment number is an empty string, not null, when the parser finds none.
                // Callers copy it onto client, holder and garaging addresses.
                if (!string.IsNullOrWhiteSpace(diamond_address.ApartmentNumber))
                {
                    return_value.ApartmentNumber = diamond_address.ApartmentNumber;
                }
                else
                {
                    return_value.ApartmentNumber = string.Empty;
                }
            }

            return return_value;
        }
        /// <summary>
        /// Sets Image.AgencyId from the "DiamondId" metadata of the agency found by producer code.
        /// A blank producer code or an unknown agency leaves AgencyId as it was on the image.
        /// </summary>
        public virtual void AddAgencyInformation()
        {
            if(!string.IsNullOrWhiteSpace(this.Quote.ProducerCode))
            {
                var insuranceOffice = this.agencyPersistence.GetAgency(this.Quote.ProducerCode);

                if(insuranceOffice == null)
                {
                    return;
                }

                var diamondId = insuranceOffice.Metadata.Get<int>("DiamondId");
                this.Image.AgencyId = diamondId;
            }
        }
        /// <summary>
        /// On endorsements, deleted drivers are passed through so AddDriver can mark their existing
        /// Diamond records Delete. Other quotes drop them, because there is nothing to delete.
        /// Excluded drivers always go to AddAllExcludedDrivers.
        /// </summary>
        public virtual void AddAllDrivers()
        {
            if (this.IsEndorsement)
            {
                this.Quote.Drivers.Where(X => !X.IsExcluded).ToList().ForEach(X => AddDriver(X));
            }
            else
            {
                this.Quote.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded).ToList().ForEach(X => AddDriver(X));
            }
        }
        /// <summary>
        /// Mirrors AddAllDrivers for excluded drivers: endorsements keep deleted ones so they can
        /// be marked Delete, and other quotes skip them.
        /// </summary>
        public virtual void AddAllExcludedDrivers()
        {
            if (this.IsEndorsement)
            {
                this.Quote.Drivers.Where(X => X.IsExcluded).ToList().ForEach(X => AddExcludedDriver(X));
            }
            else {
                this.Quote.Drivers.Where(X => !X.IsDeleted && X.IsExcluded).ToList().ForEach(X => AddExcludedDriver(X));
            }
        }
        /// <summary>
        /// Endorsements send every vehicle, including deleted ones, so AddVehicle can mark the
        /// matching Diamond vehicles Delete. Other quotes pass only live vehicles.
        /// </summary>
        public virtual void AddAllVehicles()
        {
            if (this.IsEndorsement)
            {
                this.Quote.Vehicles.ToList().ForEach(X => AddVehicle(X));
            }
            else
            {
                this.Quote.Vehicles.Where(X => !X.IsDeleted).ToList().ForEach(X => AddVehicle(X));
            }
        }
        /// <summary>
        /// Finds the Diamond driver whose DriverNum id equals the portal driver's "DiamondId"
        /// metadata. A deleted driver with no match returns null. On an endorsement a deleted
        /// matched driver is only marked Delete and returned. Any other driver is created when
        /// missing and then overwritten from the portal record, including license, employment,
        /// SR22, marital status and violations.
        /// </summary>
        public virtual Diamond.Common.Objects.Policy.Driver AddDriver(CysaRio.Quoting.Framework.Entities.Driver portal_driver)
        {
            Diamond.Common.Objects.Policy.Driver diamond_driver = this.Image.LOB.RiskLevel.Drivers.FirstOrDefault(driver => driver.DriverNum.Id == portal_driver.Metadata.Get<int>("DiamondId"));

            if (diamond_driver == null && portal_driver.IsDeleted)
            {
                return null;
            }

            if (this.IsEndorsement && diamond_driver != null && portal_driver.IsDeleted)
            {
                diamond_driver.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
                diamond_driver.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;

                return diamond_driver;
            }

            // A new driver is appended to the risk level, so on non-endorsements its position in
            // the collection decides the number PostConvert gives it.
            if (diamond_driver == null)
            {
                diamond_driver = new Diamond.Common.Objects.Policy.Driver();
                diamond_driver.SetIsNewValue(true);
                this.Image.LOB.RiskLevel.Drivers.Add(diamond_driver);
            }
            if (diamond_driver.Name == null)
            {
                diamond_driver.Name = new Diamond.Common.Objects.Name()
                {
                    TypeId = 1,
                    DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add
                };
                diamond_driver.Name.SetIsNewValue(true);
            }
            // Existing drivers are stamped Add too; throughout this adapter, Add is the status
            // written for every record that is updated or created.
            diamond_driver.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            diamond_driver.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            diamond_driver.DriverDisplayNum = portal_driver.DriverNumber;
            // The number comes from the portal. For non-endorsements PostConvert later overwrites
            // it with a sequential counter, and AddViolation reads it meanwhile as the violation's
            // unit number.
            diamond_driver.DriverNum = new Diamond.Common.Objects.IdValue(portal_driver.DriverNumber);
            diamond_driver.DriverExcludeTypeId = MapExcludedDriverType(portal_driver.IsExcluded);
            diamond_driver.Name.NameAddressSourceId = Diamond.Common.Enums.NameAddressSource.FromMVR;
            diamond_driver.Name.FirstName = portal_driver.FirstName;
            diamond_driver.Name.MiddleName = portal_driver.MiddleName;
            diamond_driver.Name.LastName = portal_driver.LastName;

            diamond_driver.Name.BirthDate = new Diamond.Common.Objects.InsDateTime(portal_driver.DateOfBirth);

            diamond_driver.Name.TypeId = 1;

            // The discount flag is the inverse of IsSmoker, so a smoker gets false and everyone
            // else true.
            diamond_driver.AlcoholDrugsDisc = !portal_driver.IsSmoker;
            // The relationship is mapped through the catalog's DiamondId and becomes 0 when the
            // relationship id is not in the catalog.
            diamond_driver.RelationshipTypeId = Lookup.GetRelationshipTypes(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.RelationshipTypeId == portal_driver.RelationshipId)?.DiamondId ?? 0;

            if (portal_driver.LicenseInfo != null)
            {
                // Splits total months into years and remaining months. For example, 30 months
                // gives 2 years (floor of 2.5) and 6 months.
                diamond_driver.MonthsLicensedInState = portal_driver.LicenseInfo.MonthsLicensed % 12;
                diamond_driver.YearsLicensedInUS = (int)Math.Floor(portal_driver.LicenseInfo.MonthsLicensed / 12.00m);
                // Example: 13 months abroad gives 1 year and 1 month.
                diamond_driver.MonthsLicensedInternational = portal_driver.LicenseInfo.MonthsLicensedInternationally % 12;
                diamond_driver.YearsLicensedInternational = (int)Math.Floor(portal_driver.LicenseInfo.MonthsLicensedInternationally / 12.00m);
                // For license state "IT" the licensed date comes from the international date.
                if (portal_driver.LicenseInfo.LicenseState == "IT")
                {
                    // DateTime.MinValue means no date was entered. The licensed date is then
                    // derived by going back the international month count from now in program
                    // time, so 24 months gives a date two years before today.
                    if (!(portal_driver.LicenseInfo.IntDateLicensed == DateTime.MinValue))
                    {
                        diamond_driver.Name.DLDate = new Diamond.Common.Objects.InsDateTime(portal_driver.LicenseInfo.IntDateLicensed);
                    }
                    else
                    {
                        diamond_driver.Name.DLDate = new Diamond.Common.Objects.InsDateTime(DateTimeOffset.Now.ToProgramTime(Quote.ProgramId)
                        .AddMonths(-1 * portal_driver.LicenseInfo.MonthsLicensedInternationally).DateTime);
                    }
                }
                else
                {
                    // Same rule for a domestic license: a missing date is derived by going back
                    // MonthsLicensed months from now in program time.
                    if (portal_driver.LicenseInfo.DateLicensed != DateTime.MinValue)
                    {
                        diamond_driver.Name.DLDate = (new Diamond.Common.Objects.InsDateTime(portal_driver.LicenseInfo.DateLicensed));
                    }
                    else
                    {
                        diamond_driver.Name.DLDate = new Diamond.Common.Objects.InsDateTime(DateTimeOffset.Now.ToProgramTime(Quote.ProgramId).AddMonths(-1 * portal_driver.LicenseInfo.MonthsLicensed).DateTime);
                    }
                }

                // A null license number takes the same default as an empty one.
                if (!string.IsNullOrEmpty(portal_driver.LicenseInfo.LicenseNumber)) {
                    diamond_driver.Name.DLN = portal_driver.LicenseInfo.LicenseNumber;
                } //Prevent issue where License number is empty string.
                else
                {
                diamond_driver.Name.DLN = "00000000"; //Default
                }
                if (!string.IsNullOrEmpty(portal_driver.LicenseInfo.LicenseState))
                {
                    string translatedState = portal_driver.LicenseInfo.LicenseState;
                    // These license states are folded into the single enum name "CW_OT" before
                    // parsing, so all five end up with the same DLStateId.
                    if (translatedState.In("OT", "IT", "FX", "CW", "MX"))
                    {
                        translatedState = "CW_OT";
                    }
                    // TryParse is case-sensitive here, so a lower-case state such as "oh" fails
                    // and DLStateId keeps its previous value. ApplySR22Filing then uses that
                    // previous value for the filing state.
                    if (Enum.TryParse(translatedState, out Diamond.Common.Enums.State newDLStateId))
                    {
                        diamond_driver.Name.DLStateId = newDLStateId;
                    }
                }
                // The license status is mapped through the catalog and becomes 0 when the portal
                // status is not listed.
                diamond_driver.LicenseStatusId = Lookup.GetLicenseStatuses(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.LicenseStatusId == portal_driver.LicenseInfo.LicenseStatusId)?.DiamondId ?? 0;
            }

            ApplyEmploymentInfo(diamond_driver, portal_driver);
            // MinValue means no certificate. A driver that already has DefDriver set keeps it,
            // because the flag is only ever set here, never cleared.
            if (portal_driver.CertificateDate != DateTime.MinValue)
            {
                diamond_driver.DefDriverDate = new Diamond.Common.Objects.InsDateTime(portal_driver.CertificateDate);
                diamond_driver.DefDriver = true;
            }
            // Must stay after the license block, because the filing state is read from
            // Name.DLStateId set above.
            ApplySR22Filing(diamond_driver, portal_driver);

            // The catalog supplies the marital status code, and MapMaritalStatus turns it into a
            // Diamond id. A status missing from the catalog gives an empty code and therefore 0.
            String maritalStatusCode = Lookup.GetMaritalStatuses(this.Quote.ProgramId, this.Quote.ProgramVersionId)?.FirstOrDefault(X => X.MaritalStatusId == portal_driver.MaritalStatusId)?.Code ?? string.Empty;

            diamond_driver.Name.MaritalStatusId = MapMaritalStatus(maritalStatusCode);

            // Guarantees a list, so the deduplication and the loop below can enumerate it.
            if (portal_driver.Violations == null) { portal_driver.Violations = new System.Collections.Generic.List<Violation>(); }
            // Deduplication marks repeats IsDeleted on the portal violations themselves, so the
            // filter on the next line skips them. The flags stay on the Quote after conversion.
            DeduplicateViolations(portal_driver);
            // Each remaining violation is matched to or added on the Diamond driver. Violations
            // already on the Diamond driver that match no portal violation are left as they are.
            portal_driver.Violations.Where(X => !X.IsDeleted).ToList().ForEach(X => AddViolation(diamond_driver, X));

            //Good Driver & Student Info
            if (portal_driver.IsGoodDriver)
            {
                // The good driver and good student flags are only ever set to true here, so a flag
                // already true on an existing driver stays true when the portal flag is false.
                diamond_driver.GoodDriver = true;
            }
            if (portal_driver.IsGoodStudent)
            {
                diamond_driver.GoodStudent = true;
            }


            return diamond_driver;
        }
        /// <summary>
        /// The match ignores case, so "Married" and "MARRIED" both give 2. A blank or unrecognised
        /// code gives 0.
        /// </summary>
        public virtual int MapMaritalStatus(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return 0;
            }

            switch (code.ToLower())
            {
                case "single":
                    return 1;
                case "married":
                    return 2;
                case "divorced":
                    return 3;
                case "widowed":
                    return 4;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Does nothing when EmploymentStatusId is zero or negative, which leaves EmploymentInfo as
        /// it was. Otherwise it sets the flag. When employers exist, only the first one is written,
        /// reusing an existing Employment record flagged not new or creating a new one.
        /// </summary>
        public virtual void ApplyEmploymentInfo(Diamond.Common.Objects.Policy.Driver diamond_driver, CysaRio.Quoting.Framework.Entities.Driver portal_driver)
        {
            if (portal_driver.EmploymentStatusId <= 0)
            {
                return;
            }
            diamond_driver.EmploymentInfo = true;
            if (portal_driver.Employers.Any())
            {
                var currentJob = portal_driver.Employers[0];
                if (diamond_driver.Employment != null)
                {
                    diamond_driver.Employment.SetIsNewValue(false);
                }
                else
                {
                    diamond_driver.Employment = new Diamond.Common.Objects.Policy.Employment();
                    diamond_driver.Employment.SetIsNewValue(true);
                }
                diamond_driver.Employment.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                //Set Employer Name
                if (!string.IsNullOrEmpty(currentJob.EmployerName))
                {
                    // An existing non-empty employer name is reused and flagged not new; otherwise
                    // a new Name replaces it. The employer's name is written to both
                    // CommercialName1 and FirstName.
                    if (!diamond_driver.Employment.Name.IsEmpty)
                    {
                        diamond_driver.Employment.Name.SetIsNewValue(false);
                    }
                    else
                    {
                        diamond_driver.Employment.Name = new Diamond.Common.Objects.Name();
                        diamond_driver.Employment.Name.SetIsNewValue(true);
                    }

                    diamond_driver.Employment.Name.CommercialName1 = currentJob.EmployerName;
                    diamond_driver.Employment.Name.FirstName = currentJob.EmployerName;
                }
            }
        }
        /// <summary>
        /// Runs only for drivers with an SR22 request; otherwise any existing filing is left
        /// untouched. The filing object is replaced on every call. It is flagged new only when the
        /// driver is new or the previous filing had no state, so a stored filing is sent as an
        /// update. The expiry date is one year from today on the local clock.
        /// </summary>
        public virtual void ApplySR22Filing(Diamond.Common.Objects.Policy.Driver diamond_driver, CysaRio.Quoting.Framework.Entities.Driver portal_driver)
        {
            if (!portal_driver.SR22Requested)
            {
                return;
            }

            // The previous filing state must be read before the next line discards the old filing
            // object.
            string lastFilingState = diamond_driver.IsNew ? null : diamond_driver.FilingInformation?.FilingState;

            diamond_driver.FilingInformation = new Diamond.Common.Objects.Policy.FilingInfo();
            bool isNew = diamond_driver.IsNew || string.IsNullOrEmpty(lastFilingState);

            diamond_driver.FilingInformation.SetIsNewValue(isNew);
            diamond_driver.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            // The state name comes from DLStateId as set in AddDriver. For example, a license
            // state of "MX" is folded to "CW_OT", so the filing state becomes "CW_OT" whenever
            // that parse succeeded.
            diamond_driver.FilingInformation.FilingState = Enum.GetName(typeof(Diamond.Common.Enums.State), diamond_driver.Name.DLStateId);
            diamond_driver.FilingInformation.SR22TypeId = 1;
            diamond_driver.FilingInformation.SR22FilingFee = 20m;
            diamond_driver.FilingInformation.SR22 = true;
            diamond_driver.FilingInformation.SR22FilingInfo = true;
            diamond_driver.FilingInformation.FRExpDate = new Diamond.Common.Objects.InsDateTime(DateTime.Today.AddYears(1));
            diamond_driver.FilingInformation.FilingRequiredTypeId = 1;
            diamond_driver.FilingInformation.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
        }
        /// <summary>
        /// Keeps the first live violation of each group with the same ViolationListId, IncidentDate
        /// and ConvictionDate, and marks the later ones IsDeleted. For example, two speeding
        /// entries with equal list id and dates leave one live and one deleted. Violations already
        /// deleted are skipped and never serve as the kept copy. A null or empty list is replaced
        /// with an empty list, and lists under two items are not changed.
        /// </summary>
        public virtual void DeduplicateViolations(CysaRio.Quoting.Framework.Entities.Driver driver)
        {
            if (driver.Violations.IsNullOrEmpty())
            {
                driver.Violations = new System.Collections.Generic.List<Violation>();
            }

            if (driver.Violations.Count < 2)
            {
                return;
            }
            List<Violation> newViolations = new List<Violation>();
            foreach (Violation violation in driver.Violations)
            {
                if (violation.IsDeleted)
                {
                    continue;
                }

                if (newViolations.Any(v => v.ViolationListId == violation.ViolationListId && v.IncidentDate == violation.IncidentDate && v.ConvictionDate == violation.ConvictionDate))
                {
                    violation.IsDeleted = true;
                }
                else
                {
                    newViolations.Add(violation);
                }
            }
        }
        /// <summary>
        /// Counterpart of AddDriver for excluded drivers. It matches on the "DiamondId" metadata,
        /// reuses a found driver flagged not new or appends a new one, then writes the name,
        /// exclusion type, sex, birth date and relationship. Unlike AddDriver, it sets the driver's
        /// own DetailStatusCode only when deleting.
        /// </summary>
        public virtual Diamond.Common.Objects.Policy.Driver AddExcludedDriver(CysaRio.Quoting.Framework.Entities.Driver portal_driver)
        {
            Diamond.Common.Objects.Policy.Driver diamond_driver;

            var diamond_driver_exists = this.Image.LOB.RiskLevel.Drivers.FirstOrDefault(ed => ed.DriverNum.Id == portal_driver.Metadata.Get<int>("DiamondId"));

            // Only an endorsement reaches this method with a deleted driver. With no Diamond match
            // there is nothing to delete, so null is returned and no record is created.
            if (this.IsEndorsement && diamond_driver_exists == null && portal_driver.IsDeleted)
            {
                return null;
            }

            if (diamond_driver_exists != null)
            {
                diamond_driver = diamond_driver_exists;

                diamond_driver.SetIsNewValue(false);
            }
            else
            {
                diamond_driver = new Diamond.Common.Objects.Policy.Driver();

                this.Image.LOB.RiskLevel.Drivers.Add(diamond_driver);
                diamond_driver.SetIsNewValue(true);
                // New excluded drivers on endorsements are numbered here. The same values are set
                // again for every driver below.
                if (IsEndorsement)
                {
                    diamond_driver.DriverDisplayNum = portal_driver.DriverNumber;
                    diamond_driver.DriverNum = new Diamond.Common.Objects.IdValue(portal_driver.DriverNumber);
                }
            }

            if (diamond_driver.Name == null)
            {
                diamond_driver.Name = new Diamond.Common.Objects.Name()
                {
                    TypeId = 1,
                    DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add
                };
                diamond_driver.Name.SetIsNewValue(true);
            }

            // A deleted excluded driver on an endorsement is marked Delete on both driver and
            // name, but its fields are still refreshed below.
            if (portal_driver.IsDeleted && IsEndorsement)
            {
                diamond_driver.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
                diamond_driver.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
            }
            else
            {
                diamond_driver.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            }

            diamond_driver.DriverDisplayNum = portal_driver.DriverNumber;
            diamond_driver.DriverNum = new Diamond.Common.Objects.IdValue(portal_driver.DriverNumber);
            // Always the "Excluded" type, whatever the portal flag says. The id is -1 when the
            // version data has no such type.
            diamond_driver.DriverExcludeTypeId = MapExcludedDriverType(true);
            diamond_driver.Name.NameAddressSourceId = Diamond.Common.Enums.NameAddressSource.FromMVR;
            diamond_driver.Name.FirstName = portal_driver.FirstName;
            diamond_driver.Name.MiddleName = portal_driver.MiddleName;
            diamond_driver.Name.LastName = portal_driver.LastName;
            // Any gender other than Male, including an unset one, maps to 2.
            diamond_driver.Name.SexId = portal_driver.GenderId == GenderType.Male ? 1 : 2;

            // A MinValue birth date is treated as missing and leaves the existing birth date in
            // place.
            if (portal_driver.DateOfBirth != DateTime.MinValue)
            {
                diamond_driver.Name.BirthDate = new Diamond.Common.Objects.InsDateTime(portal_driver.DateOfBirth);
            }

            // The relationship is only mapped when set. The catalog call is null-tolerant here,
            // and a missing entry gives 0.
            if (portal_driver.RelationshipId > 0)
            {
                diamond_driver.RelationshipTypeId = Lookup.GetRelationshipTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.RelationshipTypeId == portal_driver.RelationshipId)?.DiamondId ?? 0;
            }

            return diamond_driver;
        }
        /// <summary>
        /// Sets the pay plan and bill method on the policy account. It reads Image.PolicyTermId and
        /// RenewalVersion, so it must run after AddPolicyInformation. The plan id comes from the
        /// catalog's DiamondId, with MapPaymentPlanList as the fallback. Endorsements on EFT or
        /// card plans also get a deduction day when none is set.
        /// </summary>
        public virtual void AddPayPlanInformation()
        {
            if(this.Image.Policy.Account == null)
            {
                this.Image.Policy.Account = new Diamond.Common.Objects.Account();
            }
            // A quote without a payment plan looks for a catalog entry with list id 0. With no
            // such entry, both the code and the Diamond id fall back to empty and 0.
            int paymentPlanListId = Quote.PaymentPlan?.PaymentPlanListId ?? 0;
            CysaRio.Quoting.Framework.Catalogs.PaymentPlanListItem selectedPaymentPlan = Lookup.GetPaymentPlans(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.PaymentPlanListId == paymentPlanListId);
            
            string descriptionCode = selectedPaymentPlan?.Code ?? string.Empty;
            int diamondId = selectedPaymentPlan?.DiamondId ?? 0;
            if(diamondId == 0)
            {
                // This fallback maps the bill method itself, since the account's is only assigned
                // below.
                diamondId = MapPaymentPlanList(this.Image.VersionId, this.Image.PolicyTermId, MapBillMethod(this.Image.VersionId, this.Image.PolicyTermId), descriptionCode, Quote.EffectiveDate,this.Image.RenewalVersion);
            }

            // The bill method can be -1 or 0 when MapBillMethod finds nothing, and that value is
            // written to the account unchanged.
            this.Image.Policy.Account.BillMethodId = MapBillMethod(this.Image.VersionId, this.Image.PolicyTermId);

            // Stays 0 when neither the catalog nor MapPaymentPlanList yields an id; the account
            // receives the same value.
            this.Image.CurrentPayplanId = diamondId;
            this.Image.Policy.Account.BillingPayPlanId = this.Image.CurrentPayplanId;

            // EFT logic only for endorsements
            if (this.IsEndorsement && this.Quote.PaymentPlan != null && this.Quote.PaymentPlan.PlanDescription != null)
            {    
                // Contains is case-sensitive, and "EFT" is tested first, so a description
                // containing both "EFT" and "CC" takes the EFT branch. An unset day of 0 takes the
                // effective date's day of month, so an effective date on the 15th gives 15.
                if (this.Quote.PaymentPlan.PlanDescription.Contains("EFT"))
                {
                    if (this.Image.Policy.EFT.DeductionDay == 0)
                    {
                        this.Image.Policy.EFT.DeductionDay = this.Quote.EffectiveDate.Day;
                    }
                }
                else if (this.Quote.PaymentPlan.PlanDescription.Contains("CC"))
                {
                    if (this.Image.Policy.CreditCardData.DeductionDay == 0)
                    {
                        this.Image.Policy.CreditCardData.DeductionDay = this.Quote.EffectiveDate.Day;
                    }
                }
            }
        }
        /// <summary>
        /// Creates any missing client, name and personal auto containers, then sets policy-level
        /// data. The client, holder, phone and date steps run in that order, followed by the motor
        /// club and buyback modifiers, bill-to, term and premium target. AddPayPlanInformation and
        /// AddVehicle depend on the term, dates and client zip set here.
        /// </summary>
        public virtual void AddPolicyInformation()
        {
            if (this.Image.Policy.Client == null)
            {
                this.Image.Policy.Client = new Diamond.Common.Objects.Client();
            }
            if (this.Image.Policy.Client.Name == null)
            {
                this.Image.Policy.Client.Name = new Diamond.Common.Objects.Name();
            }
            if (this.Image.LOB.PolicyLevel.PersonalAuto == null)
            {
                this.Image.LOB.PolicyLevel.PersonalAuto = new Diamond.Common.Objects.Policy.PersonalAuto();
            }

            this.Image.PolicyNumber = Quote.PolicyNumber;
            // Renewal numbers below 1 become 1, so 0 gives 1 and 3 stays 3.
            this.Image.RenewalVersion = Quote.RenewalNumber < 1 ? 1 : Quote.RenewalNumber;
            this.Image.Policy.QuoteSourceId = 2;

            // Add Client to Policy
            this.AddClient();

            // Add Policy Holder to Policy
            this.AddPolicyHolder();

            // Must follow AddClient and AddPolicyHolder, because it writes into the phone and
            // email collections of the client and of the policy holder, which AddPolicyHolder may
            // have just replaced.
            this.AddPhones();

            // Add Effective and Term Dates to policy
            this.SetEffectiveDates();

            // The modifier is identified by type 89, group 4 and level 1. It is added already
            // checked when absent, and checked again when present.
            if (Quote.IsMotorClub)
            {
                var MotorclubModifier = Image.LOB.PolicyLevel.Modifiers.Find(M => M.ModifierTypeId == 89 && M.ModifierGroupId == 4 && M.ModifierLevelId == 1);
                if (MotorclubModifier == null)
                {
                    MotorclubModifier = new Diamond.Common.Objects.Policy.Modifier { ModifierTypeId = 89, ParentModifierTypeId = 89, ModifierGroupId = 4, ModifierLevelId = 1, CheckboxSelected = true, DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add };
                    Image.LOB.PolicyLevel.Modifiers.Add(MotorclubModifier);
                }
                else
                {
                    MotorclubModifier.CheckboxSelected = true;
                    MotorclubModifier.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
            }
            else
            {
                // Only endorsements whose policy number contains "AGX" uncheck an existing motor
                // club modifier. Other quotes without motor club leave any existing modifier as it
                // is.
                if(IsEndorsement && Quote.PolicyNumber.Contains("AGX"))
                {
                    Diamond.Common.Objects.Policy.Modifier MotorclubModifier = Image.LOB.PolicyLevel.Modifiers.Find(M => M.ModifierTypeId == 89 && M.ModifierGroupId == 4 && M.ModifierLevelId == 1);
                    if (MotorclubModifier != null)
                    {
                        MotorclubModifier.CheckboxSelected = false;
                        MotorclubModifier.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                    }

                }
            }

            var CoverageLimits = this.Lookup.GetCoverageLimits(Quote.ProgramId, Quote.ProgramVersionId);
            // The buyback limit is the catalog limit with code "BUYBACK_A" under coverage 1011.
            // When the catalog lacks it, the value is null, and the check below then never
            // matches, because an int never equals a null int?.
            int? BuybackLimitIdAccepted = CoverageLimits.FirstOrDefault(X => X.CoverageCodeId == 1011 && X.Code == "BUYBACK_A")?.CoverageLimitId;

            // A new buyback modifier starts without a status; both branches below stamp Add and
            // set the checkbox, so the modifier is written on every conversion.
            var BuybackModifier = Image.LOB.PolicyLevel.Modifiers.Find(M => M.ModifierTypeId == 97 && M.ModifierGroupId == 4 && M.ModifierLevelId == 1);
            if (BuybackModifier == null)
            {
                BuybackModifier = new Diamond.Common.Objects.Policy.Modifier { ModifierTypeId = 97, ParentModifierTypeId = 97, ModifierGroupId = 4, ModifierLevelId = 1 };
                Image.LOB.PolicyLevel.Modifiers.Add(BuybackModifier);
            }

            // Checks the quote-level coverage list, not vehicle coverages, and matches on code and
            // limit alone.
            if (Quote.Coverages.Any(c => c.CoverageCodeId == 1011 && c.CoverageLimitId == BuybackLimitIdAccepted))
            {
                BuybackModifier.CheckboxSelected = true;
                BuybackModifier.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            }
            else
            {
                BuybackModifier.CheckboxSelected = false;
                BuybackModifier.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            }

            this.Image.BillToId = 1;
            // Maps the quote term in months to a Diamond term id. AddPayPlanInformation reads this
            // value next, so this assignment must stay ahead of it.
            this.Image.PolicyTermId = this.MapPolicyTerm(Quote.Term);

            // Set Target premium for rating purposes in Diamond
            var sumOfVehicleCoveragesPremiums = Quote.Vehicles.Sum(V => V.Coverages.Where(C => !C.IsDeleted).Sum(C => C.Premium));
            if (sumOfVehicleCoveragesPremiums > 0)
            {
                this.Image.Policy.PremiumTarget = sumOfVehicleCoveragesPremiums;
            }
        }
        /// <summary>
        /// Prefers the live location numbered as the mailing address, then the one numbered as the
        /// garaging address, and returns null when neither exists. The location goes through
        /// ConvertLocation, so an unknown state name throws from here.
        /// </summary>
        public virtual Diamond.Common.Objects.Address ResolveClientAddress()
        {
            var location = Quote.Locations.FirstOrDefault(X => !X.IsDeleted && X.LocationNumber == Quote.MailingAddress);
            if (location == null)
            {
                location = Quote.Locations.FirstOrDefault(X => !X.IsDeleted && X.LocationNumber == Quote.GaragingAddress);
            }

            if (location == null)
            {
                return null;
            }

            return ConvertLocation(location);
        }
        /// <summary>
        /// Copies the first non-deleted insured's name onto the client. A missing address is
        /// created with source 3; an existing address has its source set to 1. Address fields are
        /// copied only when ResolveClientAddress finds a location. The zip set here is read later
        /// by AddVehicle for the territory.
        /// </summary>
        public virtual void AddClient()
        {
            var insured = Quote.Insureds.FirstOrDefault(X => !X.IsDeleted);

            this.Image.Policy.Client.Name.NameAddressSourceId = Fields.NameAddressSource.FROM_PROGRAM_SYSTEM;
            this.Image.Policy.Client.Name.FirstName = insured.FirstName;
            this.Image.Policy.Client.Name.MiddleName = insured.MiddleName;
            this.Image.Policy.Client.Name.LastName = insured.LastName;

            this.Image.Policy.Client.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
            this.Image.Policy.Client.Name.TypeId = 1;

            if (this.Image.Policy.Client.Address == null)
            {
                this.Image.Policy.Client.Address = new Diamond.Common.Objects.Address();
                this.Image.Policy.Client.Address.NameAddressSourceId = 3;
            }
            else
            {
                this.Image.Policy.Client.Address.NameAddressSourceId = 1;
            }

            var address = ResolveClientAddress();

            if (address != null)
            {
                this.Image.Policy.Client.Address.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                this.Image.Policy.Client.Address.StateId = address.StateId;
                this.Image.Policy.Client.Address.City = address.City;
                this.Image.Policy.Client.Address.Zip = address.Zip;
                this.Image.Policy.Client.Address.County = address.County;
                this.Image.Policy.Client.Address.POBox = address.POBox;
                this.Image.Policy.Client.Address.HouseNumber = address.HouseNumber;
                this.Image.Policy.Client.Address.StreetName = address.StreetName;
                this.Image.Policy.Client.Address.ApartmentNumber = address.ApartmentNumber;
            }
        }
        /// <summary>
        /// Reuses a non-empty policy holder and name, flagged not new, or creates them stamped Add.
        /// It then writes the first non-deleted insured's name and the resolved address. A reused
        /// name is not stamped Add here.
        /// </summary>
        public virtual void AddPolicyHolder()
        {
            var insured = Quote.Insureds.FirstOrDefault(X => !X.IsDeleted);
            if (!this.Image.PolicyHolder.IsEmpty)
            {
                this.Image.PolicyHolder.SetIsNewValue(false);
            }
            else
            {
                this.Image.PolicyHolder = new Diamond.Common.Objects.Policy.PolicyHolder();
                this.Image.PolicyHolder.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                this.Image.PolicyHolder.SetIsNewValue(true);
            }
            if (!this.Image.PolicyHolder.Name.IsEmpty)
            {
                this.Image.PolicyHolder.Name.SetIsNewValue(false);
            }
            else
            {
                this.Image.PolicyHolder.Name = new Diamond.Common.Objects.Name();
                this.Image.PolicyHolder.Name.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                this.Image.PolicyHolder.Name.SetIsNewValue(true);
            }

            this.Image.PolicyHolder.Name.FirstName = insured.FirstName;
            this.Image.PolicyHolder.Name.MiddleName = insured.MiddleName;
            this.Image.PolicyHolder.Name.LastName = insured.LastName;
            this.Image.PolicyHolder.Name.TypeId = 1;
            this.Image.PolicyHolder.Name.NameAddressSourceId = Fields.NameAddressSource.FROM_INSURED;
            // A null or empty address is replaced by a new one with source 3 and status Add; a
            // non-empty one is kept and flagged not new before the fields are copied.
            if (this.Image.PolicyHolder.Address == null || this.Image.PolicyHolder.Address.IsEmpty)
            {
                this.Image.PolicyHolder.Address = new Diamond.Common.Objects.Address { NameAddressSourceId = 3, DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add };
                this.Image.PolicyHolder.Address.SetIsNewValue(true);
            }
            else
            {
                this.Image.PolicyHolder.Address.SetIsNewValue(false);
            }

            var address = ResolveClientAddress();
            if (address != null)
            { 
                this.Image.PolicyHolder.Address.POBox = address.POBox;
                this.Image.PolicyHolder.Address.HouseNumber = address.HouseNumber;
                this.Image.PolicyHolder.Address.StreetName = address.StreetName;
                this.Image.PolicyHolder.Address.City = address.City;
                this.Image.PolicyHolder.Address.County = address.County;
                this.Image.PolicyHolder.Address.Zip = address.Zip;
                this.Image.PolicyHolder.Address.StateId = address.StateId;
                this.Image.PolicyHolder.Address.ApartmentNumber = address.ApartmentNumber;
            }
        }

        /// <summary>
        /// Synchronises home, cell, work phones and the personal email from the first non-deleted
        /// insured onto both the policy holder and the client. A home or cell number missing on the
        /// insured clears and deletes only the holder's entry. A missing work phone changes
        /// nothing. A missing email blanks only the holder's address.
        /// </summary>
        public virtual void AddPhones()
        {
            Insured insured = Quote.Insureds.FirstOrDefault(X => !X.IsDeleted);

            var policyholderHomePhone = this.Image.PolicyHolder.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.HOME);

            if (!String.IsNullOrEmpty(insured.HomePhone))
            {
                if (policyholderHomePhone != null)
                {
                    // An existing entry takes the insured's home number as entered; only newly
                    // created entries go through ToDiamondPhone.
                    policyholderHomePhone.Number = insured.HomePhone;
                    policyholderHomePhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    // The number is formatted here and again inside ConvertPhone. The second pass
                    // returns the same text, for example "555-123-4567" gives "(555)123-4567" both
                    // times.
                    this.Image.PolicyHolder.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.HOME, this.ToDiamondPhone(insured.HomePhone), Fields.NameAddressSource.FROM_INSURED));
                }

                var homePhone = this.Image.Policy.Client.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.HOME);
                if (homePhone != null)
                {
                    homePhone.Number = insured.HomePhone;
                    homePhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    this.Image.Policy.Client.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.HOME, this.ToDiamondPhone(insured.HomePhone), Fields.NameAddressSource.FROM_PROGRAM_SYSTEM));
                }
            }
            else
            {
                // The holder's entry is cleared and marked Delete, while a matching client phone
                // is left as it is.
                if(policyholderHomePhone != null)
                {
                    policyholderHomePhone.Clear();
                    policyholderHomePhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
                }
            }

            var policyholderCellPhone = this.Image.PolicyHolder.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.CELLULAR);

            if (!String.IsNullOrEmpty(insured.CellPhone))
            {
                if (policyholderCellPhone != null)
                {
                    policyholderCellPhone.Number = insured.CellPhone;
                    policyholderCellPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    this.Image.PolicyHolder.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.CELLULAR, this.ToDiamondPhone(insured.CellPhone), Fields.NameAddressSource.FROM_INSURED));
                }

                var cellPhone = this.Image.Policy.Client.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.CELLULAR);
                if (cellPhone != null)
                {
                    cellPhone.Number = insured.CellPhone;
                    cellPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    this.Image.Policy.Client.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.CELLULAR, this.ToDiamondPhone(insured.CellPhone), Fields.NameAddressSource.FROM_PROGRAM_SYSTEM));
                }
            }
            else
            {
                if (policyholderCellPhone != null)
                {
                    policyholderCellPhone.Clear();
                    policyholderCellPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
                }
            }

            // Unlike home and cell, the work number is formatted even when an existing entry is
            // updated. An absent work phone deletes nothing.
            if(!string.IsNullOrEmpty(insured.WorkPhone))
            {
                var policyholderWorkPhone = this.Image.PolicyHolder.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.WORK);
                if(policyholderWorkPhone != null)
                {
                    policyholderWorkPhone.Number = this.ToDiamondPhone(insured.WorkPhone);
                    policyholderWorkPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    this.Image.PolicyHolder.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.WORK, this.ToDiamondPhone(insured.WorkPhone), Fields.NameAddressSource.FROM_INSURED));
                }

                var workPhone = this.Image.Policy.Client.Phones.FirstOrDefault(X => X.TypeId == Fields.DiamondPhoneTypes.WORK);
                if (workPhone != null)
                {
                    workPhone.Number = this.ToDiamondPhone(insured.WorkPhone);
                    workPhone.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                }
                else
                {
                    this.Image.Policy.Client.Phones.Add(ConvertPhone(Fields.DiamondPhoneTypes.WORK, this.ToDiamondPhone(insured.WorkPhone), Fields.NameAddressSource.FROM_PROGRAM_SYSTEM));
                }
            }
            if(!string.IsNullOrEmpty(insured.Email))
            {
                if(this.Image.PolicyHolder != null)
                {
                    var existingEmail = this.Image.PolicyHolder.Emails?.FirstOrDefault(X => X.TypeId == Fields.DiamondEmailTypes.Personal);
                    if (existingEmail != null)
                    {
                        existingEmail.Address = insured.Email;
                        existingEmail.NameAddressSourceId = Fields.NameAddressSource.FROM_INSURED;
                    }
                    else
                    {
                        this.Image.PolicyHolder.Emails.Add(new Diamond.Common.Objects.Email
                        {
                            TypeId = Fields.DiamondEmailTypes.Personal,
                            Address = insured.Email,
                            NameAddressSourceId = Fields.NameAddressSource.FROM_INSURED
                        });
                    }
                }
                var clientEmail = this.Image.Policy.Client.Emails.FirstOrDefault(X => X.TypeId == Fields.DiamondEmailTypes.Personal);
                if (clientEmail != null)
                {
                    clientEmail.Address = insured.Email;
                    clientEmail.NameAddressSourceId = Fields.NameAddressSource.FROM_PROGRAM_SYSTEM;
                }
                else
                {
                    this.Image.Policy.Client.Emails.Add(new Diamond.Common.Objects.Email
                    {
                        TypeId = Fields.DiamondEmailTypes.Personal,
                        Address = insured.Email,
                        NameAddressSourceId = Fields.NameAddressSource.FROM_PROGRAM_SYSTEM
                    });
                }
            }
            else
            {
                // An absent email blanks the holder's personal email address instead of deleting
                // the entry; the client email is untouched.
                if (this.Image.PolicyHolder.Emails.FirstOrDefault(X => X.TypeId == Fields.DiamondEmailTypes.Personal) != null)
                {
                    this.Image.PolicyHolder.Emails.FirstOrDefault(X => X.TypeId == Fields.DiamondEmailTypes.Personal).Address = "";
                }
            }
        }
        /// <summary>
        /// Converts the quote dates to program time and keeps their DateTime part, dropping the
        /// offset. The expiration is the effective date plus Term months; AddMonths moves a 31st to
        /// the last day of a shorter month. Policy quotes reuse the effective date for the
        /// transaction date and first written date, and endorsements copy the expiration to the
        /// transaction expiration.
        /// </summary>
        public virtual void SetEffectiveDates()
        {
            this.Image.EffectiveDate = new Diamond.Common.Objects.InsDateTime(Quote.EffectiveDate.ToProgramTime(Quote.ProgramId).DateTime);
            this.Image.ExpirationDate = new Diamond.Common.Objects.InsDateTime(Quote.EffectiveDate.ToProgramTime(Quote.ProgramId).AddMonths(Quote.Term).DateTime);

            this.Image.TransactionEffectiveDate = new Diamond.Common.Objects.InsDateTime(Quote.TransactionEffectiveDate.ToProgramTime(Quote.ProgramId).DateTime);
            this.Image.TransactionEffectiveTime = this.Image.TransactionEffectiveDate;

            if (this.Quote.QuoteTypeId == QuoteType.Policy)
            {
                this.Image.TransactionEffectiveDate = this.Image.EffectiveDate;
                this.Image.TransactionEffectiveTime = this.Image.EffectiveDate;
                this.Image.Policy.FirstWrittenDate = this.Image.EffectiveDate;
            }

            if (this.Quote.QuoteTypeId == QuoteType.Endorsement)
            {
                this.Image.TransactionExpirationDate = this.Image.ExpirationDate;
            }
        }
        /// <summary>
        /// Matches the Diamond vehicle on VehicleNum id against the portal "DiamondId" metadata.
        /// Deleted and unmatched returns null. On an endorsement a deleted vehicle is only marked
        /// Delete; the check above guarantees it was found. Otherwise the vehicle is created when
        /// missing and overwritten with attributes, equipment, damage, garaging address, symbols,
        /// ten coverages and additional interests.
        /// </summary>
        public virtual Diamond.Common.Objects.Policy.Vehicle AddVehicle(CysaRio.Quoting.Framework.Entities.Vehicle portal_vehicle)
        {
            if (portal_vehicle.CustomEquipment == null) { portal_vehicle.CustomEquipment = new System.Collections.Generic.List<CustomEquipment>(); }
            Diamond.Common.Objects.Policy.Vehicle diamond_vehicle = this.Image.LOB.RiskLevel.Vehicles?.FirstOrDefault(vehicle => vehicle.VehicleNum.Id == portal_vehicle.Metadata.Get<int>("DiamondId"));

            if (diamond_vehicle == null && portal_vehicle.IsDeleted)
            {
                return null;
            }

            if (this.IsEndorsement && portal_vehicle.IsDeleted)
            {
                diamond_vehicle.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;

                return diamond_vehicle;
            }

            if (diamond_vehicle == null)
            {
                diamond_vehicle = new Diamond.Common.Objects.Policy.Vehicle { DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add };
                diamond_vehicle.SetIsNewValue(true);
                this.Image.LOB.RiskLevel.Vehicles.Add(diamond_vehicle);
            }

            diamond_vehicle.Make = portal_vehicle.Make;
            diamond_vehicle.Model = portal_vehicle.Model;
            diamond_vehicle.Year = portal_vehicle.Year;

            diamond_vehicle.Vin = portal_vehicle.VIN;
            if (portal_vehicle.CostNewAmount > 0)
            {
                diamond_vehicle.CostNew = portal_vehicle.CostNewAmount;
            }

            diamond_vehicle.AnnualMiles = portal_vehicle.AnnualMileage;
            // Leased is true only for ownership type 1. Additional interests use the catalog's
            // "leased" code instead.
            diamond_vehicle.Leased = (portal_vehicle.OwnershipTypeId == 1);
            diamond_vehicle.LicensePlateNumber = portal_vehicle.LicensePlate;
            diamond_vehicle.Cylinders = portal_vehicle.Cylinders.ToString();
            // Uses the image effective date, so SetEffectiveDates must already have run.
            diamond_vehicle.PurchasedDate = this.Image.EffectiveDate;
            diamond_vehicle.DriveTypeId = portal_vehicle.IsFourWheelDrive ? 3 : 2;
            diamond_vehicle.VehicleNum = new Diamond.Common.Objects.IdValue(portal_vehicle.VehicleNumber);
            diamond_vehicle.VehicleDisplayNum = portal_vehicle.VehicleNumber;
            diamond_vehicle.AntitheftDisc = portal_vehicle.HasRecoveryDevice;
            // Gives 1 unless the daytime-running-lights flag is false.
            diamond_vehicle.DayRunLightId = portal_vehicle.HasDaytimeRunningLights != false ? 1 : 0;
            // Takes the first five characters of the client zip, so "43215-1234" gives territory
            // 43215. This needs the client address set by AddClient, with a zip of at least five
            // digits.
            diamond_vehicle.TerritoryNum = int.Parse(this.Image.Policy.Client.Address.Zip.Substring(0, 5));
            diamond_vehicle.OdometerReading = portal_vehicle.OdometerReading;
            diamond_vehicle.ActualCashValue = portal_vehicle.ActualCashValue;
            diamond_vehicle.Miles = portal_vehicle.OneWayMiles;
            diamond_vehicle.HasSalvagedTitle = portal_vehicle.IsSalvaged;
            diamond_vehicle.IsFromGrayMarket = portal_vehicle.IsGrayMarket;
            diamond_vehicle.IsCustomizedVehicle = false;
            diamond_vehicle.IsConvertibleVehicle = portal_vehicle.IsConvertible;
            diamond_vehicle.DamageYesNoId = 2;
            diamond_vehicle.HasAntiLockBrakes = portal_vehicle.HasAntiLockBrakes;
            // Each of these lookups writes the catalog item's DiamondId, or 0 when the portal id
            // is not in the catalog.
            diamond_vehicle.AntiTheftTypeId = Lookup.GetAntiTheftTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.AntiTheftTypeId == portal_vehicle.AntiTheftTypeId)?.DiamondId ?? 0;
            diamond_vehicle.BodyTypeId = Lookup.GetBodyTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.BodyTypeId == portal_vehicle.BodyTypeId)?.DiamondId ?? 0;
            diamond_vehicle.VehicleUseTypeId = Lookup.GetPrimaryUseTypes(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.PrimaryUseTypeId == portal_vehicle.PrimaryUseTypeId)?.DiamondId ?? 0;
            diamond_vehicle.PerformanceTypeId = Lookup.GetPerformanceTypes(Quote.ProgramId, Quote.ProgramVersionId)?.FirstOrDefault(X => X.PerformanceTypeId == portal_vehicle.PerformanceTypeId)?.DiamondId ?? 0;
            diamond_vehicle.RestraintTypeId = Lookup.GetRestraintTypes(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.RestraintTypeId == portal_vehicle.RestraintTypeId)?.DiamondId ?? 0;

            if (portal_vehicle.CustomEquipment.Any(X => !X.IsDeleted))
            {
                // The amount sums the custom equipment items that are not deleted, and those items
                // replace the vehicle's scheduled personal property items.
                diamond_vehicle.CustomEquipmentAmount = portal_vehicle.CustomEquipment.Where(X => !X.IsDeleted).Sum(X => X.ItemValue);
                // Existing scheduled items are marked Delete, and each live equipment item is then
                // added anew. Without live equipment, both the scheduled items and the equipment
                // amount keep their old values.
                diamond_vehicle.ScheduledItems.ForEach(X => X.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete);

                portal_vehicle.CustomEquipment.Where(X => !X.IsDeleted).ToList().ForEach(X =>
                {
                    diamond_vehicle.ScheduledItems.Add(new Diamond.Common.Objects.Policy.ScheduledItem()
                    {
                        DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add,
                        Description = X.ItemDescription,
                        Amount = X.ItemValue,
                        ScheduledItemsTypeId = MapScheduleItemType("PERSONAL PROPERTY")
                    });
                });
            }

            // Only the first damage record for this vehicle's id is used. Remarks join description
            // and estimate with a dash, so "Dented door" and 500 give "Dented door-500". No damage
            // leaves any existing damage flags set.
            var portal_damage = portal_vehicle.ExistingDamages?.FirstOrDefault(i => i.VehicleId == portal_vehicle.VehicleId);
            if (portal_damage != null && !portal_damage.IsDeleted)
            {
                diamond_vehicle.Damage = true;
                diamond_vehicle.PhysicalDamage = true;
                diamond_vehicle.DamageRemarks = portal_damage.DamageDescription + "-" + portal_damage.DamageEstimate.ToString();
                diamond_vehicle.PhysicalDamageAmount = portal_damage.DamageEstimate;
            }

            // Ensures both the garaging wrapper and its inner address exist before the fields are
            // copied below.
            if (diamond_vehicle.GaragingAddress == null)
            {
                diamond_vehicle.GaragingAddress = new Diamond.Common.Objects.Policy.GaragedAddress();
                diamond_vehicle.GaragingAddress.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                diamond_vehicle.GaragingAddress.SetIsNewValue(true);

                diamond_vehicle.GaragingAddress.Address = new Diamond.Common.Objects.Address();
                diamond_vehicle.GaragingAddress.Address.SetIsNewValue(true);
            }
            else
            {
                if (diamond_vehicle.GaragingAddress.Address == null)
                {
                    diamond_vehicle.GaragingAddress.Address = new Diamond.Common.Objects.Address();
                    diamond_vehicle.GaragingAddress.Address.SetIsNewValue(true);
                }
            }

            Location garaging_location;
            // A positive garaging number selects that live location; otherwise the first live
            // location is used. The county is not copied on this path.
            if (Quote.GaragingAddress > 0)
            {
                garaging_location = Quote.Locations.FirstOrDefault(X => !X.IsDeleted && X.LocationNumber == Quote.GaragingAddress);
            }
            else {
                garaging_location = Quote.Locations.FirstOrDefault(X => !X.IsDeleted);
            }

            if (garaging_location != null)
            {
                Diamond.Common.Objects.Address diamond_address = ConvertLocation(garaging_location);

                if (diamond_address != null)
                {
                    diamond_vehicle.GaragingAddress.Address.POBox = diamond_address.POBox;
                    diamond_vehicle.GaragingAddress.Address.HouseNumber = diamond_address.HouseNumber;
                    diamond_vehicle.GaragingAddress.Address.StreetName = diamond_address.StreetName;
                    diamond_vehicle.GaragingAddress.Address.ApartmentNumber = diamond_address.ApartmentNumber;
                    diamond_vehicle.GaragingAddress.Address.City = diamond_address.City;
                    diamond_vehicle.GaragingAddress.Address.StateId = diamond_address.StateId;
                    diamond_vehicle.GaragingAddress.Address.Zip = diamond_address.Zip;
                }
            }

            this.AddVehicleSymbols(diamond_vehicle, portal_vehicle);
            // Coverage codes 1001 to 1010 are each looked up in the catalog. A missing code passes
            // 0 for both ids, which still adds a Diamond coverage with code 0 and no limit.
            var coverageCodes = Lookup.GetCoverageCodes(Quote.ProgramId, Quote.ProgramVersionId);
            var coverageCode1001 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1001);
            var coverageCode1002 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1002);
            var coverageCode1003 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1003);
            var coverageCode1004 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1004);
            var coverageCode1005 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1005);
            var coverageCode1006 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1006);
            var coverageCode1007 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1007);
            var coverageCode1008 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1008);
            var coverageCode1009 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1009);
            var coverageCode1010 = coverageCodes.FirstOrDefault(X => X.CoverageCodeId == 1010);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1001?.CoverageCodeId ?? 0, coverageCode1001?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1002?.CoverageCodeId ?? 0, coverageCode1002?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1003?.CoverageCodeId ?? 0, coverageCode1003?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1004?.CoverageCodeId ?? 0, coverageCode1004?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1005?.CoverageCodeId ?? 0, coverageCode1005?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1006?.CoverageCodeId ?? 0, coverageCode1006?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1007?.CoverageCodeId ?? 0, coverageCode1007?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1008?.CoverageCodeId ?? 0, coverageCode1008?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1009?.CoverageCodeId ?? 0, coverageCode1009?.DiamondId ?? 0);
            SetVehicleCoverage(diamond_vehicle, portal_vehicle, coverageCode1010?.CoverageCodeId ?? 0, coverageCode1010?.DiamondId ?? 0);

            // Additional Interests
            this.AddVehicleAdditionalInterests(diamond_vehicle, portal_vehicle);
            return diamond_vehicle;
        }
        /// <summary>
        /// Writes liability, collision and comprehensive symbols as user override values. Existing
        /// Diamond symbols are updated in place and flagged not new; missing ones are added.
        /// Liability is written on every call, while collision and comprehensive are written only
        /// when the portal has a non-empty value.
        /// </summary>
        public virtual void AddVehicleSymbols(Diamond.Common.Objects.Policy.Vehicle diamond_vehicle, CysaRio.Quoting.Framework.Entities.Vehicle portal_vehicle)
        {
            //get values
            var liabilitySymbol = portal_vehicle.Symbols.FirstOrDefault(X => X.SymbolTypeId == VehicleSymbolTypes.Liability);
            var collisionSymbol = portal_vehicle.Symbols.FirstOrDefault(X => X.SymbolTypeId == VehicleSymbolTypes.Collision);
            var comprehensiveSymbol = portal_vehicle.Symbols.FirstOrDefault(X => X.SymbolTypeId == VehicleSymbolTypes.Comprehensive);
            //check if already present
            var vsLiabExists = diamond_vehicle.VehicleSymbols.FirstOrDefault(vs => vs.VehicleSymbolCoverageTypeId == 3);
            var vsCollExists = diamond_vehicle.VehicleSymbols.FirstOrDefault(vs => vs.VehicleSymbolCoverageTypeId == 1);
            var vsCompExists = diamond_vehicle.VehicleSymbols.FirstOrDefault(vs => vs.VehicleSymbolCoverageTypeId == 2);

            bool liabIsNew = vsLiabExists == null;
            bool collIsNew = vsCollExists == null;
            bool compIsNew = vsCompExists == null;

            // Default to 0 if broken return value.
            if (liabilitySymbol == null || string.IsNullOrEmpty(liabilitySymbol.Value))
            {
                liabilitySymbol = new CysaRio.Quoting.Framework.Entities.VehicleSymbol();
                liabilitySymbol.Value = "0";
            }

            if (liabilitySymbol != null && !string.IsNullOrEmpty(liabilitySymbol.Value))
            {
                if (liabIsNew)
                {
                    this.AddVehicleSymbol(diamond_vehicle, liabilitySymbol, 3, liabIsNew);
                }
                else
                {
                    vsLiabExists.UserOverrideSymbol = liabilitySymbol.Value;
                    vsLiabExists.SetIsNewValue(liabIsNew);
                }
            }
            if (collisionSymbol != null && !string.IsNullOrEmpty(collisionSymbol.Value))
            {
                if (collIsNew)
                {
                    this.AddVehicleSymbol(diamond_vehicle, collisionSymbol, 1, collIsNew);
                }
                else
                {
                    vsCollExists.UserOverrideSymbol = collisionSymbol.Value;
                    vsCollExists.SetIsNewValue(collIsNew);
                }
            }
            if (comprehensiveSymbol != null && !string.IsNullOrEmpty(comprehensiveSymbol.Value))
            {
                if (compIsNew)
                {
                    this.AddVehicleSymbol(diamond_vehicle, comprehensiveSymbol, 2, compIsNew);
                }
                else
                {
                    vsCompExists.UserOverrideSymbol = comprehensiveSymbol.Value;
                    vsCompExists.SetIsNewValue(compIsNew);
                }
            }

        }
        /// <summary>
        /// Marks every additional interest on the vehicle Delete, then marks Add on, or creates,
        /// the ones the quote still holds for this vehicle number. Only vehicles whose ownership
        /// code is exactly "leased" keep any interests; all others end with every interest deleted.
        /// </summary>
        public virtual void AddVehicleAdditionalInterests(Diamond.Common.Objects.Policy.Vehicle diamond_vehicle, CysaRio.Quoting.Framework.Entities.Vehicle portal_vehicle)
        {
            var vehicleOwnershipType = Lookup.GetOwnershipTypes(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.OwnershipTypeId == portal_vehicle.OwnershipTypeId)?.Code ?? string.Empty;

            //Clear all Additional Interests
            if (diamond_vehicle.AdditionalInterests == null)
            {
                diamond_vehicle.AdditionalInterests = new Diamond.Common.Objects.InsCollection<Diamond.Common.Objects.Policy.AdditionalInterest>();
            }

            foreach (Diamond.Common.Objects.Policy.AdditionalInterest ai in diamond_vehicle.AdditionalInterests)
            {
                ai.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Delete;
            }

            #region Leased

            // The comparison is case-sensitive, so a catalog code in another case leaves all
            // interests marked Delete.
            if (vehicleOwnershipType == "leased")
            {
                if (Quote.AdditionalInterests.Any(X => !X.IsDeleted))
                {
                    foreach (var ai in Quote.AdditionalInterests.Where(X => !X.IsDeleted && X.VehicleNumber == portal_vehicle.VehicleNumber))
                    {
                        // Names that are empty or read "none", "pending" or "unknown" in any case
                        // are skipped and not sent.
                        if (!string.IsNullOrEmpty(ai.Name) && !ai.Name.Equals("none", StringComparison.CurrentCultureIgnoreCase) && !ai.Name.Equals("pending", StringComparison.CurrentCultureIgnoreCase) && !ai.Name.Equals("unknown", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // An interest with no Diamond id is handed to AddAdditionalInterest
                            // first. ai.DiamondId is then read again, so any id stored on the
                            // object by that call is the one matched and loaded below.
                            if (ai.DiamondId <= 0)
                            {
                                additionalInterestPersistence.AddAdditionalInterest(ai);
                            }

                            var diamondAi = diamond_vehicle.AdditionalInterests.FirstOrDefault(X => X.AdditionalInterestListId == ai.DiamondId);
                            if (diamondAi == null)
                            {
                                var interestList = additionalInterestPersistence.GetAdditionalInterestAsDiamondObject(ai.DiamondId);
                                diamond_vehicle.AdditionalInterests.Add(new Diamond.Common.Objects.Policy.AdditionalInterest
                                {
                                    DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add,
                                    Description = string.Empty,
                                    AdditionalInterestList = interestList,
                                    ISAOA = false,
                                    AdditionalInterestTypeId = Lookup.GetAdditionalInterestTypes(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(X => X.AdditionalInterestTypeId == ai.InterestTypeId)?.DiamondId ?? 0,
                                    LoanNumber = string.Empty
                                });
                            }
                            else
                            {
                                // A matched interest is switched back from Delete to Add, so only
                                // interests absent from the quote stay deleted.
                                diamondAi.DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add;
                            }
                        }
                    }
                }
            }

            #endregion
        }
        /// <summary>
        /// Sets one coverage's Diamond limit. The limit is first reset to 0, so a coverage that is
        /// missing, deleted or at limit 0 in the portal ends with no coverage. Otherwise the portal
        /// limit id is mapped through the catalog's DiamondId, which is 0 when not found.
        /// </summary>
        public virtual void SetVehicleCoverage(Diamond.Common.Objects.Policy.Vehicle diamond_vehicle, CysaRio.Quoting.Framework.Entities.Vehicle portal_vehicle, int coverageCodeId, int diamondCoverageCodeId)
        {
            AddCoverageIfNotExisting(diamond_vehicle, diamondCoverageCodeId);

            var diamond_coverage = diamond_vehicle.Coverages.FirstOrDefault(X => X.CoverageCodeId == diamondCoverageCodeId);

            var portal_coverage = portal_vehicle.Coverages.FirstOrDefault(X => !X.IsDeleted && X.CoverageCodeId == coverageCodeId);

            diamond_coverage.CoverageLimitId = 0; //Default to No Coverage

            if (portal_coverage == null)
            {
                return;
            }
            if (portal_coverage.CoverageLimitId == 0)
            {
                return;
            }

            var diamondId = this.Lookup.GetCoverageLimits(Quote.ProgramId, Quote.ProgramVersionId).FirstOrDefault(cl => cl.CoverageLimitId == portal_coverage.CoverageLimitId && portal_coverage.CoverageCodeId == coverageCodeId)?.DiamondId ?? 0;

            // Only for coverage 1009, the checkbox is set true exactly when the portal limit id is
            // 31. When that coverage is absent, the checkbox keeps its old value.
            if (coverageCodeId == 1009)
            {
                diamond_coverage.Checkbox = (portal_coverage.CoverageLimitId == 31);
            }

            diamond_coverage.CoverageLimitId = diamondId;
        }
        /// <summary>
        /// Flags every Diamond vehicle MultiCar when there is more than one. The count includes
        /// vehicles marked Delete on endorsements, and the flag is never cleared. A named operator
        /// quote adds a checked type 100 modifier when missing; other quotes uncheck an existing
        /// one.
        /// </summary>
        public virtual void ApplyDiscountsAndSurcharges()
        {
            int totalVehicles = Image.LOB.RiskLevel.Vehicles.Count();

            if (totalVehicles > 1)
            {
                foreach (var v in Image.LOB.RiskLevel.Vehicles)
                {
                    v.MultiCar = true;
                }
            }

            var namedOperatorModifier = Image.LOB.PolicyLevel.Modifiers.FirstOrDefault(M => M.ModifierTypeId == 100);
            if (Quote.NamedOperatorPolicy)
            {
                if (namedOperatorModifier == null)
                {
                    namedOperatorModifier = new Diamond.Common.Objects.Policy.Modifier { ModifierTypeId = 100, CheckboxSelected = true, ParentModifierTypeId = 100, ModifierGroupId = 4, ModifierLevelId = 1 };
                    Image.LOB.PolicyLevel.Modifiers.Add(namedOperatorModifier);
                }
            }
            else if (namedOperatorModifier != null)
            {
                namedOperatorModifier.CheckboxSelected = false;
            }
        }
        /// <summary>
        /// Pairs the n-th portal loss with the existing loss history numbered n. A matched history
        /// only gets its date and the summed payment amount; an unmatched loss is appended as new
        /// with number Count + 1. For example, with two histories numbered 1 and 2 and three
        /// losses, the first two update and the third is added as 3.
        /// </summary>
        public virtual void ApplyLosses()
        {
            int lossHistoryNumberCounter = 1;

            foreach (Loss portal_loss in Quote.Losses)
            {
                Diamond.Common.Objects.Policy.LossHistory diamond_loss_history = (from X in Image.LOB.PolicyLevel.LossHistories where X.LossHistoryNum == lossHistoryNumberCounter select X).FirstOrDefault();
                Diamond.Common.Objects.Policy.LossHistory diamond_loss = new Diamond.Common.Objects.Policy.LossHistory { DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add };
                diamond_loss.LossDate = new Diamond.Common.Objects.InsDateTime(portal_loss.LossDate);
                diamond_loss.TypeOfLoss = "other";
                diamond_loss.LossDescription = "clue reported violation";
                diamond_loss.Amount = portal_loss.Payments.Sum(P => P.AmountPaid);
                diamond_loss.LossHistorySourceId = 1;
                diamond_loss.LossHistoryFaultId = -1;
                diamond_loss.LossHistoryNum = new Diamond.Common.Objects.IdValue(Image.LOB.PolicyLevel.LossHistories.Count + 1);

                if (diamond_loss_history == null)
                {
                    diamond_loss.SetIsNewValue(true);
                    Image.LOB.PolicyLevel.LossHistories.Add(diamond_loss);
                }
                else
                {
                    diamond_loss_history.LossDate = diamond_loss.LossDate;
                    diamond_loss_history.Amount = diamond_loss.Amount;
                    diamond_loss = diamond_loss_history;
                    diamond_loss.SetIsNewValue(false);
                }

                lossHistoryNumberCounter++;
            }
        }
        /// <summary>
        /// Final numbering pass. Non-endorsements number drivers 1..n in collection order and
        /// violations continuously across drivers: two violations on driver 1 become 1 and 2, and
        /// driver 2's first becomes 3. Vehicles are numbered likewise. Coverages are numbered
        /// across all vehicles, or only the new ones on endorsements. When the client address has a
        /// PO box, every vehicle's garaging address is rebuilt from the quote location.
        /// </summary>
        public virtual void PostConvert()
        {
            int driverNumberCounter = 1;
            int violationNumberCounter = 1;

            foreach (Diamond.Common.Objects.Policy.Driver diamond_driver in Image.LOB.RiskLevel.Drivers)
            {
                if (!IsEndorsement)
                {
                    diamond_driver.DriverDisplayNum = driverNumberCounter;
                    diamond_driver.DriverNum = new Diamond.Common.Objects.IdValue(driverNumberCounter);
                    driverNumberCounter++;
                }

                if (!IsEndorsement)
                {
                    foreach (Diamond.Common.Objects.Policy.AccidentViolation diamond_violation in diamond_driver.AccidentViolations)
                    {
                        diamond_violation.ViolationNum = new Diamond.Common.Objects.IdValue(violationNumberCounter);
                        violationNumberCounter++;
                    }
                }
            }
            
            int lastVehicleDisplayNumber = 1;
            int lastCoverageNum = 1;

            // The highest coverage number per vehicle is collected on every conversion but read
            // only for endorsements. Max throws when a vehicle has no coverages.
            List<int> maxCoverageNums = new List<int>();
            foreach (Diamond.Common.Objects.Policy.Vehicle vehicle in Image.LOB.RiskLevel.Vehicles)
                { 
                maxCoverageNums.Add(vehicle.Coverages.Max(r => r.CoverageNum.Id));
            }
            if (IsEndorsement)
            {
               // New endorsement coverages continue after the highest existing number: maxima of 7
               // and 12 give 13 for the first new coverage.
               lastCoverageNum = maxCoverageNums.Max() + 1;
            }

            foreach (Diamond.Common.Objects.Policy.Vehicle diamond_vehicle in Image.LOB.RiskLevel.Vehicles)
            {
                if (!IsEndorsement)
                {
                    diamond_vehicle.VehicleDisplayNum = lastVehicleDisplayNumber;
                    diamond_vehicle.VehicleNum = new Diamond.Common.Objects.IdValue(lastVehicleDisplayNumber);

                    lastVehicleDisplayNumber += 1;
                }

                if (!IsEndorsement)
                {
                    foreach (Diamond.Common.Objects.Coverage diamond_coverage in diamond_vehicle.Coverages)
                    {
                        diamond_coverage.CoverageNum = new Diamond.Common.Objects.IdValue(lastCoverageNum);
                        lastCoverageNum += 1;
                    }
                }
                else
                {
                    foreach (Diamond.Common.Objects.Coverage diamond_coverage in diamond_vehicle.Coverages)
                    {
                        // Only coverages flagged new receive numbers, so existing endorsement
                        // coverages keep theirs.
                        if (diamond_coverage.IsNew)
                        {
                            diamond_coverage.CoverageNum = new Diamond.Common.Objects.IdValue(lastCoverageNum);
                            lastCoverageNum += 1;
                        }
                    }
                }
            }
            #region Garaging Address
            // A PO box cannot serve as the garaging address, so each vehicle is given the street
            // address of the garaging location instead. The state is parsed as in ConvertLocation,
            // and the territory comes from the first five postal code characters. This requires a
            // matching non-deleted location to exist.
            if (!string.IsNullOrEmpty(Image.Policy.Client.Address.POBox))
            {
                foreach (Diamond.Common.Objects.Policy.Vehicle vehicle in Image.LOB.RiskLevel.Vehicles)
                {
                    if (vehicle.GaragingAddress == null || vehicle.GaragingAddress.IsEmpty)
                    {
                        vehicle.GaragingAddress = new Diamond.Common.Objects.Policy.GaragedAddress();
                        vehicle.GaragingAddress.SetIsNewValue(true);
                    }
                    else
                    {
                        vehicle.GaragingAddress.SetIsNewValue(false);
                    }

                    if (vehicle.GaragingAddress.Address == null || vehicle.GaragingAddress.Address.IsEmpty)
                    {
                        vehicle.GaragingAddress.Address = new Diamond.Common.Objects.Address();
                        vehicle.GaragingAddress.Address.SetIsNewValue(true);
                    }
                    else
                    {
                        vehicle.GaragingAddress.Address.SetIsNewValue(false);
                    }

                    // A garaging number of zero or less selects the first live location; otherwise
                    // the location with that number is used. Only Address1 is parsed here, unlike
                    // ConvertLocation, which appends Address2.
                    Location garagingLocation = Quote.Locations.FirstOrDefault(x => (Quote.GaragingAddress <= 0 || x.LocationNumber == Quote.GaragingAddress) && !x.IsDeleted);
                    AddressParser formatAddress = new AddressParser(garagingLocation.Address1);

                    //Set Garaging Address
                    vehicle.GaragingAddress.Address.HouseNumber = formatAddress.HouseNumber;
                    vehicle.GaragingAddress.Address.StreetName = formatAddress.StreetName;
                    vehicle.GaragingAddress.Address.City = garagingLocation.City;
                    vehicle.GaragingAddress.Address.StateId = (int)Enum.Parse(typeof(Diamond.Common.Enums.State), garagingLocation.State, true);
                    vehicle.GaragingAddress.Address.Zip = garagingLocation.PostalCode;
                    vehicle.GaragingAddress.Address.County = garagingLocation.County;
                    vehicle.TerritoryNum = int.Parse(garagingLocation.PostalCode.Substring(0, 5));
                }
            }
            #endregion
        }
        /// <summary>
        /// Appends a new symbol for the given Diamond coverage type with the portal value as the
        /// user override; AddVehicleSymbols calls it only when no symbol of that type exists.
        /// </summary>
        public virtual void AddVehicleSymbol(Diamond.Common.Objects.Policy.Vehicle vehicle, CysaRio.Quoting.Framework.Entities.VehicleSymbol symbol, int diamondValueId, bool isNew = true)
        {
            var vehicleSymbol = new Diamond.Common.Objects.Policy.VehicleSymbol();

            vehicleSymbol.VehicleSymbolCoverageTypeId = diamondValueId;
            vehicleSymbol.UserOverrideSymbol = symbol.Value;

            vehicleSymbol.SetIsNewValue(isNew);

            vehicle.VehicleSymbols.Add(vehicleSymbol);
        }
        /// <summary>
        /// Adds or updates one Diamond accident/violation for a portal violation. It skips
        /// violations missing from the catalog, those with a Diamond id below 1, and those with
        /// neither an incident nor a conviction date. Non-endorsements match existing entries by
        /// description and incident calendar day; endorsements match by Diamond type id and the
        /// same day.
        /// </summary>
        public virtual void AddViolation(Diamond.Common.Objects.Policy.Driver diamond_driver, Violation violation)
        {
            var violationList = Lookup.GetViolationList(Quote.ProgramId, Quote.ProgramVersionId);
            var violationListItem = violationList.FirstOrDefault(X => X.ViolationListId == violation.ViolationListId);

            if (violationListItem == null)
            {
                return;
            }
            if (violationListItem.DiamondId < 1)
            {
                return;
            }

            //Only Include Violations that Have Incident or Conviction Dates
            if (violation.IncidentDate == DateTime.MinValue && violation.ConvictionDate == DateTime.MinValue)
            {
                return;
            }

            if (diamond_driver.AccidentViolations == null)
            {
                diamond_driver.AccidentViolations = new Diamond.Common.Objects.InsCollection<Diamond.Common.Objects.Policy.AccidentViolation>();
            }

            Diamond.Common.Objects.Policy.AccidentViolation accVio = new Diamond.Common.Objects.Policy.AccidentViolation { DetailStatusCode = (int)Diamond.Common.Enums.EditTypeAction.Add };
            Diamond.Common.Objects.Policy.AccidentViolation accvioSame;
            bool bNew;

            if (!IsEndorsement)
            {
                // Only the day, month and year are compared, so entries on the same day with
                // different times still count as the same violation.
                accvioSame = diamond_driver.AccidentViolations.FirstOrDefault(v => v.Description == violationListItem.Description && v.AvDate.Day == violation.IncidentDate.Day && v.AvDate.Month == violation.IncidentDate.Month && v.AvDate.Year == violation.IncidentDate.Year);
                bNew = accvioSame == null;
            }
            else
            {
                accvioSame = diamond_driver.AccidentViolations.FirstOrDefault(v => v.AccidentsViolationsTypeId == violationListItem.DiamondId && v.AvDate.Day == violation.IncidentDate.Day && v.AvDate.Month == violation.IncidentDate.Month && v.AvDate.Year == violation.IncidentDate.Year);
                bNew = accvioSame == null;
            }

            if (bNew)
            {
                diamond_driver.AccidentViolations.Add(accVio);
                accVio.SetIsNewValue(bNew);
            }
            else
            {
                accVio = accvioSame;
                accVio.SetIsNewValue(bNew);
            }

            // Ties the violation to the driver through the DriverNum that AddDriver assigned
            // before calling this method.
            accVio.UnitNum.Id = (int)diamond_driver.DriverNum;
            accVio.BiDeath = false;

            // On endorsements an existing violation keeps its description; only new ones get the
            // catalog text. Non-endorsements always overwrite it.
            if (IsEndorsement && bNew)
            {
                accVio.Description = violationListItem.Description;
            }
            else if (!IsEndorsement)
            {
                accVio.Description = violationListItem.Description;
            }

            accVio.ExternalCode = violationListItem.StateCode;
            accVio.Surcharge = true;
            accVio.AccidentsViolationsTypeId = violationListItem.DiamondId;

            // Each date is written only when set, so a conviction-only violation keeps any
            // incident date already on a reused entry.
            if (violation.IncidentDate != DateTime.MinValue)
            {
                accVio.AvDate = new Diamond.Common.Objects.InsDateTime(violation.IncidentDate);
            }

            if (violation.ConvictionDate != DateTime.MinValue)
            {
                accVio.ConvictionDate = new Diamond.Common.Objects.InsDateTime(violation.ConvictionDate);
            }
        }
        /// <summary>
        /// Entry point. The steps run in dependency order: policy data sets the term, dates and
        /// client zip that the pay plan and vehicles read; drivers and vehicles exist before
        /// discounts and losses; PostConvert numbers everything last. Calling it again on the same
        /// adapter keeps working on the same Image.
        /// </summary>
        public Diamond.Common.Objects.Policy.Image ConvertQuoteToImage(Quote quote)
        {
            Quote = quote;
            if (Image == null)
            {
                Image = new Diamond.Common.Objects.Policy.Image();
                Image.SetIsNewValue(true);
            }
            if (!IsEndorsement)
            {
                Image.VersionId = VersionId;
            }

            AddPolicyInformation();
            AddPayPlanInformation();
            AddAgencyInformation();
            AddAllDrivers();
            AddAllExcludedDrivers();
            AddAllVehicles();
            ApplyDiscountsAndSurcharges();
            ApplyLosses();
            PostConvert();

            return Image;
        }
        /// <summary>
        /// Call before ConvertQuoteToImage when updating a stored policy, so existing drivers,
        /// vehicles and coverages are matched and updated instead of created again.
        /// </summary>
        public void LoadExistingImage(Diamond.Common.Objects.Policy.Image image)
        {
            Image = image;
        }
    }
}

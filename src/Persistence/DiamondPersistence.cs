/*
 * Connects the portal's quoting entities to the Diamond policy system. Each method calls the
 * injected provider, which returns JSON text, deserializes it with Newtonsoft.Json into SDK
 * response messages, and maps the needed parts onto portal types such as Quote, BillingSummary,
 * Loss, PolicyDocument and PolicySearchResult. Quotes and policy images are converted in both
 * directions by factory adapters, which are fed catalog program data plus system and version data
 * cached here. Several reads cache results through the base class under keys built with WrapKey,
 * and ApplyCash clears the billing-summary entry that GetBillingSummary fills. Overloads taking a
 * policy number resolve it first with QueryForPolicyNumber and use the first match.
 */
using Diamond.Common.Enums;
using Diamond.Common.Enums.Billing;
using Diamond.Common.Objects;
using Diamond.Common.Objects.Billing;
using Diamond.Common.Objects.Policy;
using Diamond.SDK.Services.Messages;
using Diamond.SDK.Services.Messages.AdditionalInterestService;
using Diamond.SDK.Services.Messages.AttachmentService;
using Diamond.SDK.Services.Messages.ClaimsService;
using Diamond.SDK.Services.Messages.NotesService;
using Diamond.SDK.Services.Messages.PolicyService;
using Diamond.SDK.Services.Messages.PrintingService;
using Diamond.SDK.Services.Messages.BillingService;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Quoting.Framework.Helpers;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Ralrolor.Interfaces;
using CysaRio.Ralrolor.Provider;
using CysaRio.Ralrolor.Enums;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Data.SqlTypes;
using System.Collections.Concurrent;
using CysaRio.Ralrolor.Entities;
using Diamond.Common.Objects.Claims.Inquiry;
using System.Net.Mime;
using CysaRio.Helpers;
using CysaRio.Helpers.Extensions;
using Diamond.Common.Objects.Notes;
using CysaRio.Quoting.Framework.Enums;
using PolicySearchResult = CysaRio.Ralrolor.Entities.PolicySearchResult;
using AdditionalInterest = CysaRio.Quoting.Framework.Entities.AdditionalInterest;

namespace CysaRio.Ralrolor.Persistence
{
    /// <summary>
    /// Handles persistence between DB and Diamond API
    /// </summary>
    public class DiamondPersistence : AbstractPersistence, IDiamondPersistence
    {
        #region providers

        /// <summary>
        /// Source of the raw JSON text that the methods below deserialize themselves; most methods
        /// treat a null or empty string from it as "nothing found" rather than as an error.
        /// </summary>
        private readonly IDiamondProvider provider;

        /// <summary>
        /// Catalog of programs whose ProgramId, CarrierId, LineOfBusiness and State drive version
        /// selection, company-state-line mapping and the product id chosen when converting images
        /// back to quotes.
        /// </summary>
        private readonly CatalogService catalogService;

        /// <summary>
        /// Builds the adapters that do the field-by-field mapping between quotes and images and
        /// convert additional interests; this class only gathers the inputs those adapters need.
        /// </summary>
        private readonly IDiamondAdapterFactory factory;

        #endregion

        #region constants

        /// <summary>
        /// Sent as the state id by SubmitApplication, which does not take a state from the quote's
        /// program the way MapCSLOB does.
        /// </summary>
        private const int CA_STATEID = 5;

        /// <summary>
        /// Workflow queue id stamped on an image just before it is submitted as new business in
        /// SubmitApplication.
        /// </summary>
        private const int NB_WORKFLOW_QUEUE = 4;

        #endregion

        #region cache

        /// <summary>
        /// Region this class reports to the base cache; the per-method key strings built below with
        /// WrapKey, such as "GetBillingSummary(123)", are wrapped for it.
        /// </summary>
        protected override string CacheRegion => "DiamondPersistence";

        /// <summary>
        /// Default lifetime the base cache applies to entries stored here with ToCache; the base
        /// class decides its unit.
        /// </summary>
        protected override int DefaultCacheDuration => 5;
        #endregion

        #region setup

        /// <summary>
        /// Preprocesses Diamond JSON before deserialization by converting empty date objects to null
        /// </summary>
        /// <param name="json">The raw JSON string from Diamond API</param>
        /// <returns>Cleaned JSON string</returns>
        private string PreprocessDiamondJson(string json)
        {
            // Null or empty input is returned as is, without an attempt to parse it.
            if (string.IsNullOrEmpty(json))
                return json;

            // Any parse or rewrite failure returns the untouched input. For example, a reply whose
            // top level is an array makes JObject.Parse throw, and that reply still reaches the
            // typed deserializer unchanged, which then reports its own error.
            try
            {
                // Parse the JSON into a JObject for manipulation
                var jObject = Newtonsoft.Json.Linq.JObject.Parse(json);
                
                // Recursively clean empty date objects
                FixEmptyDateObjects(jObject);
                
                // Convert back to string
                return jObject.ToString();
            }
            catch (Exception)
            {
                // If preprocessing fails, return the original JSON
                // This ensures we don't break existing functionality
                return json;
            }
        }

        /// <summary>
        /// Recursively identifies and replaces empty date objects in Diamond JSON
        /// </summary>
        /// <param name="token">The JSON token to process</param>
        private void FixEmptyDateObjects(Newtonsoft.Json.Linq.JToken token)
        {
            // Guards the first call and the recursive calls against a null token.
            if (token == null)
                return;

            // Only objects and arrays are walked; scalar tokens match no case and need no change.
            switch (token)
            {
                // Every name in this list ends in "Date" except SalesDateAdded, so the EndsWith
                // test below already covers the others. The list only matters for names that do
                // not end that way.
                case Newtonsoft.Json.Linq.JObject jObject:
                    // Date field names that commonly are empty when they should be null
                    var dateFields = new[] {
                        "UnderwrittenDate", "DLExpDate", "DLDate", "BirthDate", "EffectiveDate", "ExpirationDate",
                        "AddedDate", "LastModifiedDate", "PCAdded_Date", "FirstAddedDate", "LossDate", 
                        "ConvictionDate", "AvDate", "CheckDate", "GuaranteedRatePeriodEffectiveDate",
                        "TransactionDate", "ReceivedDate", "CancelDate", "BinderDate", "AppointedDate", "SalesDateAdded"
                    };

                    // Check each property in the object
                    foreach (var property in jObject.Properties().ToList())
                    {
                        // A property whose value is an empty object {} becomes JSON null when its
                        // name is listed above or ends in "Date", case-insensitively. For example,
                        // {"BirthDate":{}} becomes {"BirthDate":null}, while {"Address":{}} is
                        // left alone. Non-empty objects, including date objects that carry data,
                        // are searched further. The loop runs over a ToList snapshot of the
                        // properties, so replacing values does not touch the collection being
                        // enumerated.
                        if (property.Value is Newtonsoft.Json.Linq.JObject innerObj)
                        {
                            // Check if this is an empty object that should be null
                            if (!innerObj.HasValues && 
                                (dateFields.Any(field => property.Name.Equals(field, StringComparison.OrdinalIgnoreCase)) ||
                                 property.Name.EndsWith("Date", StringComparison.OrdinalIgnoreCase)))
                            {
                                // Replace empty object with null
                                property.Value = Newtonsoft.Json.Linq.JValue.CreateNull();
                            }
                            else
                            {
                                // Recursively process the inner object
                                FixEmptyDateObjects(innerObj);
                            }
                        }
                        else if (property.Value is Newtonsoft.Json.Linq.JArray jArray)
                        {
                            // Recursively process array items
                            foreach (var item in jArray)
                            {
                                // Array elements recurse, but an empty object that sits directly
                                // in an array is never nulled, because the replacement rule needs
                                // a property name to test.
                                FixEmptyDateObjects(item);
                            }
                        }
                    }
                    break;

                // Reached for an array nested inside another array. The top-level token handed in
                // by PreprocessDiamondJson is an object.
                case Newtonsoft.Json.Linq.JArray jArray:
                    // Process each item in the array
                    foreach (var item in jArray)
                    {
                        FixEmptyDateObjects(item);
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Shared settings for image, transaction and system-data replies. Dates are read as UTC.
        /// JSON nulls are skipped, so the target property keeps its default value. Together with
        /// PreprocessDiamondJson, this means an empty date object in the reply ends up as an
        /// untouched default date on the SDK object, not as a deserialization error.
        /// </summary>
        JsonSerializerSettings settings = new()
        {
            DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore
        };
        /// <summary>
        /// The cache provider goes to the base class; the other three dependencies are stored as
        /// given, with no null checks.
        /// </summary>
        public DiamondPersistence(IDiamondProvider provider, CatalogService catalogService, ICacheProvider cache, IDiamondAdapterFactory factory) : base(cache)
        {
            this.provider = provider;
            this.catalogService = catalogService;
            this.factory = factory;
        }
        /// <summary>
        /// A null catalog list becomes an empty one, so the FirstOrDefault lookups that use it
        /// yield null instead of throwing.
        /// </summary>
        private List<Quoting.Framework.Catalogs.Program> GetPrograms()
        {
            return this.catalogService.GetPrograms() ?? new List<Quoting.Framework.Catalogs.Program>();
        }
        private List<Quoting.Framework.Catalogs.ProgramVersion> GetProgramVersions(int programId)
        {
            return this.catalogService.GetProgramVersions(programId) ?? new List<Quoting.Framework.Catalogs.ProgramVersion>();
        }
        /// <summary>
        /// Returns null when the reply deserializes to nothing, for example an empty string;
        /// otherwise returns the system date from ResponseData.
        /// </summary>
        public DateTime? GetSystemDate()
        {
            string response = this.provider.GetSystemDate();
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.UtilityService.GetSystemDate.Response>(response);
            return model?.ResponseData.SystemDate;
        }

        /// <summary>
        /// Posts cash to the policy id through the provider. It then clears the cached billing
        /// summary for that id, so the next GetBillingSummary call reloads it. Finally it throws
        /// unless the reply reports Success as true. The cache entry is cleared before the success
        /// check, so a rejected payment still forces a reload.
        /// </summary>
        public void ApplyCash(int diamondId, decimal amount, DateTime paymentDate, PaymentMethods method, string checkNumber = "", bool tryingAgain = false)
        {
            string response = string.Empty;
            // Each payment method maps to its own cash-in source, with no EFT account chosen. Only a
            // credit card payment is confirmed at once, and agency transfer never sends a check
            // number. Any other method sends an empty response, which falls through to the failure
            // below.
            if (method == PaymentMethods.CreditCard)
            {
                response = provider.ApplyCash(diamondId, amount, paymentDate, checkNumber: checkNumber, eFTAccountId: 0, cashInSource: BillingCashInSource.Web, confirmPayment: true);
            }
            else if (method == PaymentMethods.AgencyTransfer)
            {
                response = provider.ApplyCash(diamondId, amount, paymentDate, checkNumber: string.Empty, eFTAccountId: 0, cashInSource: BillingCashInSource.ExternalAch, confirmPayment: false);
            }
            else if (method == PaymentMethods.ECheck)
            {
                response = provider.ApplyCash(diamondId, amount, paymentDate, checkNumber: checkNumber, eFTAccountId: 0, cashInSource: BillingCashInSource.ECheck, confirmPayment: false);
            }

            // Built from the same text as the key in GetBillingSummary, so the entry cleared here
            // is the one that method reads; the two strings must stay identical.
            string key = WrapKey($"GetBillingSummary({diamondId})");
            _cache.ClearItem(key);

            Diamond.SDK.Services.Messages.BillingService.ApplyCash.Response transaction;
            // Malformed JSON becomes an empty response object instead of an exception, so it is
            // handled by the same Success check as a reply that reports failure.
            try
            {
                transaction = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.ApplyCash.Response>(response);
            }
            catch (Exception)
            {
                transaction = new Diamond.SDK.Services.Messages.BillingService.ApplyCash.Response();
            }
            // If an exception happens validate the failure
            if (transaction?.ResponseData?.Success != true)
                throw new Exception("Unable to apply funds to Diamond. No response.");
        }

        /// <summary>
        /// Returns nothing. The reply is only deserialized, so the only error raised here is one
        /// from Newtonsoft.Json for a reply it cannot parse.
        /// </summary>
        public void PromoteQuoteToPending(int diamondId, int policyImageNumber)
        {
            string response = provider.PromoteQuoteToPending(diamondId, policyImageNumber);
            Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.PromoteQuoteToPending.Response>(response);

        }

        public void ApplyCash(string policyNumber, decimal amount, DateTime paymentDate, PaymentMethods method, string checkNumber = "")
        {
            // QueryForPolicyNumber returns null for an empty reply or a reply without
            // ResponseData, and a possibly empty list otherwise; IsNullOrEmpty folds both cases
            // into the not-found exception.
            List<QuickLookup> existingPolicy = QueryForPolicyNumber(policyNumber, true);
            if (existingPolicy.IsNullOrEmpty())
                throw new Exception($"Policy {policyNumber} not found");

            // When several rows match, the first row in the order the provider returned is used.
            int policyId = existingPolicy[0].PolicyId;
            ApplyCash(policyId, amount, paymentDate, method, checkNumber);
        }

        public void CreatePolicyNote(string policyNumber, string description, bool isSticky, string noteText, string title)
        {
            // Resolves the policy number the same way as ApplyCash(string, ...), then delegates to
            // the id overload with the first match's PolicyId.
            var policy = QueryForPolicyNumber(policyNumber, true);
            if (policy.IsNullOrEmpty())
                throw new Exception($"Policy {policyNumber} not found");

            int policyId = policy[0].PolicyId;
            CreatePolicyNote(policyId, description, isSticky, noteText, title);
        }
        /// <summary>
        /// Hands the note straight to the provider; no reply is read or checked here.
        /// </summary>
        public void CreatePolicyNote(int policyId, string description, bool isSticky, string noteText, string title)
        {
            provider.CreatePolicyNote(policyId, description, isSticky, noteText, title);
        }

        public void CreateWorkflowForPolicy(int policyId, int policyImageNumber, string message, int queueId)
        {
            provider.CreateWorkflowForPolicy(policyId, policyImageNumber, message, queueId);
        }

        /// <summary>
        /// The pending image is run through the same conversion as a loaded policy.
        /// ConvertImageToQuote reads image.VersionId first, so this needs a non-null image, while
        /// AcquirePendingAsDiamondImage returns null on an empty reply.
        /// </summary>
        public Quote AcquirePendingImage(int diamondPolicyId, int policyImageNumber)
        {
            var image = this.AcquirePendingAsDiamondImage(policyId: diamondPolicyId, policyImageNumber: policyImageNumber);
            return ConvertImageToQuote(image);
        }
        /// <summary>
        /// Used by AcquirePendingImage and Issue. An empty reply returns null; the null-forgiving
        /// operator only quiets the nullable warning.
        /// </summary>
        protected Image AcquirePendingAsDiamondImage(int policyId, int policyImageNumber)
        {
            string response = this.provider.AcquirePendingImage(policy_id: policyId, policyimage_num: policyImageNumber);
            if (string.IsNullOrEmpty(response))
                return null!;

            var acquire = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.AcquirePendingImage.Response>(response);
            return acquire.ResponseData.PolicyImage;
        }
        /// <summary>
        /// Cached per policy id. Any cached list, even an empty one, is returned without calling
        /// the provider. CreatePolicyNote does not clear this entry, so a note added through it
        /// appears here only after the cached list expires.
        /// </summary>
        public List<PolicyNotes> GetPolicyNotes(int policyId)
        {
            string key = WrapKey($"policyNotes_{policyId}");
            var item = FromCache<List<PolicyNotes>>(key);

            if (item != null)
                return item;

            var notesResponse = provider.GetPolicyNotes(policyId);
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.NotesService.LoadNotes.Response>(notesResponse);

            // Each note is flattened: AddedDate comes from the outer list item, while the text,
            // description, sticky flag and user name come from its inner Note.
            List<PolicyNotes> vm = data.ResponseData.Notes.ToList()
                .Select(
                    X => new PolicyNotes
                    {
                        AddedDate = X.AddedDate,
                        Note = X.Note.Note,
                        Description = X.Note.Description,
                        IsSticky = X.Note.IsSticky,
                        UserName = X.Note.UserName
                    }
                ).ToList();

            ToCache(key, vm);

            return vm;
        }

        /// <summary>
        /// Returns null when the reply, its ResponseData or its AdditionalInterestList is missing;
        /// otherwise the factory's adapter converts that single record.
        /// </summary>
        public AdditionalInterest GetAdditionalInterest(int additionalInterestListId)
        {
            string response = this.provider.GetAdditionalInterest(additionalInterestListId);
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.AdditionalInterestService.LoadForId.Response>(response);

            var addtlList = model?.ResponseData?.AdditionalInterestList;
            if (addtlList == null)
                return null;

            return factory.GetAdditionalInterestAdapter().ConvertToAdditionalInterest(addtlList);
        }
        /// <summary>
        /// Looks an interest up by city, state, postal code and name. The State property is parsed
        /// case-insensitively into the State enum, so any casing of a member name works, but text
        /// that matches no member makes Enum.Parse throw ArgumentException.
        /// </summary>
        public AdditionalInterest GetAdditionalInterest(AdditionalInterest interest)
        {
            int stateId = (int)Enum.Parse(typeof(State), interest.State, true);
            string response = provider.GetAdditionalInterest(city: interest.City, stateId: stateId, zip: interest.PostalCode, name: interest.Name);
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.AdditionalInterestService.LookupLoad.Response>(response);

            // Only the first record in the lookup results is converted, so this assumes the lookup
            // returned at least one match.
            return factory.GetAdditionalInterestAdapter().ConvertToAdditionalInterest(model.ResponseData.AdditionalInterestLists[0]);
        }

        /// <summary>
        /// Gets the billing summary for a policy.
        /// </summary>
        public BillingSummary GetBillingSummary(int policyId, bool skipCache = false)
        {
            // Same key text that ApplyCash clears. skipCache only bypasses the read; the freshly
            // built summary still replaces the cached one at the end.
            string key = WrapKey($"GetBillingSummary({policyId})");
            BillingSummary summary = null;
            if (!skipCache)
            {
                summary = FromCache<BillingSummary>(key);
            }

            if (summary != null)
                return summary;

            string billingResponse = provider.LoadBillingSummary(policyId);

            // An empty billing reply returns null before the futures, balance and account-info
            // calls are made, and nothing is cached.
            if (string.IsNullOrEmpty(billingResponse))
                return null;

            Diamond.SDK.Services.Messages.BillingService.LoadBillingSummary.Response data = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.LoadBillingSummary.Response>(billingResponse);
            summary = new BillingSummary();

            // Each amount is copied only when positive, and the next due date only when it is not
            // DateTime.MinValue; otherwise the summary keeps the defaults BillingSummary gives it.
            // For example, AmountToRenew of 0 leaves summary.AmountToRenew untouched.
            if (data.ResponseData.AmountToRenew > 0)
            {
                summary.AmountToRenew = data.ResponseData.AmountToRenew;
            }
            if (data.ResponseData.AmountToReinstate > 0)
            {
                summary.AmountToReinstate = data.ResponseData.AmountToReinstate;
            }
            if (data.ResponseData.PaidToDate > 0)
            {
                summary.PaidToDate = data.ResponseData.PaidToDate;
            }
            if (data.ResponseData.NextPaymentDueDate != DateTime.MinValue)
            {
                summary.NextPaymentDueDate = data.ResponseData.NextPaymentDueDate;
            }

            // Pull cash
            if (!data.ResponseData.Cash.IsNullOrEmpty())
            {
                foreach (var payment in data.ResponseData.Cash)
                {
                    var vmCash = summary.Payments.FluentAdd(new DiamondPayment());
                    // A payment is dated by its check date. When the check date is
                    // DateTime.MinValue, the added date is used instead if it differs from
                    // MinValue, and a null added date falls back to MinValue.
                    vmCash.DateAdded = payment.CheckDate.DateTime;
                    if (payment.CheckDate.DateTime == DateTime.MinValue)
                    {
                        if (payment.AddedDate != DateTime.MinValue)
                            vmCash.DateAdded = payment.AddedDate ?? DateTime.MinValue;
                    }
                    vmCash.Amount = payment.Amount;
                }
            }

            // Scheduled installments come from the billing futures, grouped by due date, so
            // several charge lines on one date become a single installment. Its amount is the sum
            // of their Total strings, with blank totals counted as 0 and the rest parsed with
            // Convert.ToDecimal under the current culture. For example, two lines due the same day
            // with totals "50.00" and "5.00" give one installment of 55.00.
            string futuresResponse = provider.GetBillingFutures(policyId: policyId);

            if (!string.IsNullOrEmpty(futuresResponse))
            {
                Diamond.SDK.Services.Messages.BillingService.GetBillingFutures.Response blrFutures = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.GetBillingFutures.Response>(futuresResponse);
                if (!blrFutures.ResponseData.Futures.IsNullOrEmpty())
                {
                    var futures = blrFutures.ResponseData.Futures.GroupBy(future => future.DueDate);
                    foreach ( var payment in futures )
                    {
                        // Compares against DateAdded.DateTime, the same value set just below from
                        // DueDate, so a due date is added at most once.
                        if (!summary.ScheduledInstallments.Any(X => X.DateAdded.DateTime == payment.First().DueDate))
                        {
                            var vm = summary.ScheduledInstallments.FluentAdd(new DiamondPayment());
                            // new DateTimeOffset(DateTime) takes its offset from the due date's
                            // Kind: zero for Utc, the local offset for Local or Unspecified.
                            vm.DateAdded = new DateTimeOffset(payment.First().DueDate);
                            vm.Amount = payment.Sum(x => string.IsNullOrWhiteSpace(x.Total) ? 0m : Convert.ToDecimal(x.Total));
                        }
                    }
                }
            }

            // Balance and due date are read only when the balance call returns text. An empty
            // balance reply also skips the account-info call, leaving both fields at their
            // defaults.
            string accountResponse = provider.GetAccountBalance(diamondPolicyId: policyId);
            if (!string.IsNullOrEmpty(accountResponse))
            {

                // Read as dynamic so that only the path ResponseData.AccountBalance.Current is
                // needed; a missing node along that path yields null, and the balance becomes 0.
                dynamic accountBalance = JsonConvert.DeserializeObject(accountResponse);
                summary.Balance = (decimal)(accountBalance.ResponseData?.AccountBalance?.Current ?? 0);

                var accountInfoResponse = provider.GetAccountInfo(diamondPolicyId: policyId);
                if (!string.IsNullOrEmpty(accountInfoResponse))
                {
                    var accountInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.GetAccountInfo.Response>(accountInfoResponse);
                    var accountInfos = accountInfo?.ResponseData?.AccountInfos?.ToList() ?? new List<AccountInfo>();

                    if (!accountInfos.IsNullOrEmpty())
                    {
                        // When several account infos come back, only the first one's due date is
                        // used.
                        var info = accountInfos.First();
                        summary.DueDate = info.DueDate.DateTime;
                    }
                }
            }
            // The assembled summary is cached even when the futures or balance parts were skipped
            // because of empty replies.
            ToCache(key, summary);
            return summary;
        }

        /// <summary>
        /// Gets the policy information for diamond. Data provided by diamond is stored in a class object
        /// </summary>
        public Quote GetPolicy(int policyId, int policyImageNumber, bool fromCache)
        {
            // Cached per policy id and image number. fromCache only decides whether a cache hit is
            // returned. A miss loads from the provider whatever the flag, and every load
            // overwrites the cached entry.
            string key = WrapKey($"Policy_{policyId}_Image_{policyImageNumber}");
            Quote vm = FromCache<Quote>(key);
            if (vm != null)
            {
                if(fromCache)
                    return vm;
            }
            
            var imageResponse = this.provider.LoadImage(diamondPolicyId: policyId, endorsementId: policyImageNumber);
            // An empty reply returns null and leaves any previously cached quote in place.
            if (string.IsNullOrEmpty(imageResponse))
                return null;

            // Preprocess the Diamond JSON response to handle empty date objects
            imageResponse = PreprocessDiamondJson(imageResponse);

            // Deserialized with the shared settings after empty date objects were nulled, so those
            // dates keep their default values on the image.
            var image = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.LoadImage.Response>(imageResponse, settings).ResponseData.Image;

            vm = this.ConvertImageToQuote(image);
            ToCache(key, vm);
            return vm;
        }

        public List<History> GetPolicyHistory(int diamondPolicyId)
        {
            // An empty reply deserializes to null, which yields an empty list instead of null.
            var historyResponse = this.provider.GetPolicyHistory(diamondPolicyId);
            var history = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.GetPolicyHistory.Response>(historyResponse);

            return history?.ResponseData.Data.CoreItems ?? new List<History>();
        }

        /// <summary>
        /// viewableOnly is passed to the provider unchanged. Returns null for an empty reply or a
        /// reply without ResponseData, and otherwise a new list of DataItems, which may be empty.
        /// </summary>
        public List<QuickLookup> QueryForPolicyNumber(string policyNumber, bool viewableOnly = true)
        {
            string jsonResponse = this.provider.QueryForPolicyNumber(policyNumber, viewableOnly);
            if (string.IsNullOrEmpty(jsonResponse))
                return null;

            // Map policy to model
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.QueryForPolicyNumber.Response>(jsonResponse);
            if (model?.ResponseData == null)
                return null;

            return model.ResponseData.DataItems.ToList();
        }

        /// <summary>
        /// Converts the quote into a fresh image with no existing image merged in, rates it for the
        /// given company, state and line, and converts the rated image back. The rating date is the
        /// quote's effective date shifted into the program's time by ToProgramTime.
        /// </summary>
        private Quote Rate(Quote quote, int companyId, int lobId, int stateId, TransType transactionTypeId)
        {

            var image = ConvertQuoteToImage(quote);
            var program = GetPrograms().FirstOrDefault(X => X.ProgramId == quote.ProgramId);
            DateTime rateDate = quote.EffectiveDate.ToProgramTime(program).DateTime;

            // Submit to Diamond
            string ratedResponse = this.provider.RateOnly(image, companyId, stateId, lobId, transactionTypeId, rateDate);
            if (string.IsNullOrEmpty(ratedResponse))
                throw new Exception("No response form policy management system for rate request");

            // The reply is first parsed loosely so that ExtendedProperties on each driver and
            // vehicle can be set to null before typed deserialization, which keeps that data out
            // of the rated image. The path ResponseData.PolicyImage.LOB.RiskLevel with Drivers and
            // Vehicles arrays must be present for these loops to run.
            dynamic jsonObj = Newtonsoft.Json.Linq.JObject.Parse(ratedResponse);

            foreach (var item in jsonObj.ResponseData.PolicyImage.LOB.RiskLevel.Drivers)
            {
                item.ExtendedProperties = null;
            }

            foreach (var item in jsonObj.ResponseData.PolicyImage.LOB.RiskLevel.Vehicles)
            {
                item.ExtendedProperties = null;
            }
            string jsonText = JsonConvert.SerializeObject(jsonObj);

            // The rated image then goes through the same conversion as any loaded policy, so the
            // returned quote reflects the provider's values rather than the submitted quote.
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.RateOnly.Response>(jsonText, new[] { new ValidationWarningsAlreadyDisplayedConverter() });
            image = response!.ResponseData.PolicyImage;
            return ConvertImageToQuote(image);
        }
        /// <summary>
        /// Converts a Diamond image to a quote object
        /// </summary>
        public Quote ConvertImageToQuote(Image image, bool persistAgency = true)
        {
            // The product id is found by chaining three lookups. The image VersionId leads to the
            // system-data version's LobId, and the LobId leads to the first catalog program with
            // that LineOfBusiness. For example, VersionId 12 with LobId 3 picks the first program
            // whose LineOfBusiness is 3. An unknown version or line yields 0, and 0 is what the
            // adapter factory then receives.
            int versionId = image.VersionId;

            // Required Data structures for conversion
            var versionData = GetVersionData(versionId);
            var systemData = this.GetSystemData();

            int diamond_lob = systemData.Versions.FirstOrDefault(X => X.VersionId == versionId)?.LobId ?? 0;
            int productId = GetPrograms().FirstOrDefault(X => X.LineOfBusiness == diamond_lob)?.ProgramId ?? 0;
            
            return factory
                .GetDiamondToQuoteAdapter(productId, versionData)
                .ConvertImageToQuote(image);
        }
        /// <summary>
        /// Maps a program to its Diamond company/state/line of business id
        /// </summary>
        protected virtual int MapCSLOB(int programId)
        {
            // Returns -1 when the program is not in the catalog, and 0 from GetCompanyStateLobId
            // when no company-state-line combination matches. The program's State text is parsed
            // case-sensitively here, unlike the ignore-case parses elsewhere in this class.
            var program = catalogService.GetPrograms().FirstOrDefault(X => X.ProgramId == programId);
            if (program == null)
                return -1;
           
            return GetCompanyStateLobId(program.CarrierId, (int)Enum.Parse(typeof(State), program.State), program.LineOfBusiness);
        }
        /// <summary>
        /// The version is chosen from the program's carrier and line at the quote's effective date
        /// in program time. The adapter receives the program id, the company-state-line id, that
        /// version's data and the system data. With an existing image, the quote is merged onto it,
        /// as SaveRate and SaveRateIssue do; without one, a new image is built, as Rate does.
        /// </summary>
        private Diamond.Common.Objects.Policy.Image ConvertQuoteToImage(Quote quote, Diamond.Common.Objects.Policy.Image? image = null)
        {
            var program = GetPrograms().FirstOrDefault(X => X.ProgramId == quote.ProgramId);
            if (program == null)
                throw new Exception("Unable to covnert quote to Diamond object with missing program information");

            // Must determine versionId prior to Image set
            int versionId = GetVersionId(program.CarrierId, program.LineOfBusiness,
                quote.EffectiveDate.ToProgramTime(program).DateTime);

            var adapter = factory.GetQuoteToDiamondAdapter(
                    programId: quote.ProgramId,
                    cslob: this.MapCSLOB(quote.ProgramId),
                    versionData: this.GetVersionData(versionId),
                    systemData: this.GetSystemData());

            // Merge this quote into the found policy
            if (image != null)
            {
                adapter.LoadExistingImage(image);
            }

            return adapter.ConvertQuoteToImage(quote);
        }

        /// <summary>
        /// Retreives a quote using just a policy number, as no state or app information is available, looks up policy based on condition
        /// </summary>
        public Quote GetPolicy(string policyNumber, bool fromCache = true)
        {
            // The first match supplies both the policy id and the image number, so the quote
            // loaded is whichever image the lookup listed first. Here fromCache defaults to true,
            // whereas the id overload needs it passed.
            List<QuickLookup> existingPolicy = QueryForPolicyNumber(policyNumber, true);
            if (existingPolicy.IsNullOrEmpty())
                throw new Exception($"Policy {policyNumber} not found");

            // Load image via diamond
            int diamondPolicyId = existingPolicy[0].PolicyId;
            int diamondPolicyImageNumber = existingPolicy[0].PolicyImageNum;
            return GetPolicy(diamondPolicyId, diamondPolicyImageNumber, fromCache);
        }

        public Image GetPolicyImage(string policyNumber)
        {
            // Same first-match resolution as GetPolicy(string), but returns the raw image with no
            // conversion to a quote.
            List<QuickLookup> existingPolicy = QueryForPolicyNumber(policyNumber, true);
            if (existingPolicy.IsNullOrEmpty())
                throw new Exception($"Policy {policyNumber} not found");

            // Load image via diamond
            int diamondPolicyId = existingPolicy[0].PolicyId;
            int diamondPolicyImageNumber = existingPolicy[0].PolicyImageNum;
            return GetPolicyImage(diamondPolicyId, diamondPolicyImageNumber);
        }

        public Image GetPolicyImage(int policyId, int policyImageNumber)
        {
            // Uncached, unlike GetPolicy: each call loads from the provider, so SaveRate,
            // SaveRateIssue and LoadFutureInstallments all work from the current image.
            var imageResponse = provider.LoadImage(policyId, policyImageNumber);

            // Preprocess the Diamond JSON response to handle empty date objects
            imageResponse = PreprocessDiamondJson(imageResponse);

            var image = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.LoadImage.Response>(imageResponse, settings).ResponseData.Image;
            int versionId = image.VersionId;
            return image;
        }

        /// <summary>
        /// Lists the claims for a policy number and loads each one through LoadClaimInquiry, which
        /// keeps its own per-claim cache; claims whose inquiry returns null are dropped. A missing
        /// or empty claims list returns a new empty list without caching it. Once the list has
        /// entries, the result is cached even if every inquiry dropped out.
        /// </summary>
        public List<Loss> GetClaims(string policyNumber)
        {
            string key = WrapKey($"ClaimsPolicyNumber_{policyNumber}");
            List<Loss> claims = FromCache<List<Loss>>(key);
            if (claims != null)
                return claims;

            var claimListResponse = this.provider.LoadClaimList(policyNumber);
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.ClaimsService.LoadClaimsList.Response>(claimListResponse);
            if (model?.ResponseData.ClaimsList == null)
                return new List<Loss>();

            if (model.ResponseData.ClaimsList.Count < 1)
                return new List<Loss>();

            claims = new List<Loss>();
            foreach(var claimItem in model.ResponseData.ClaimsList)
            {
                var thisLoss = LoadClaimInquiry(claimItem.ClaimNumber);
                if (thisLoss != null)
                    claims.Add(thisLoss);
            }
            ToCache(key, claims);
            return claims;
        }

        /// <summary>
        /// Returns the id of the first system-data combination that matches all three ids, or 0
        /// when none matches or the list is null.
        /// </summary>
        public int GetCompanyStateLobId(int companyId, int stateId, int lobId)
        {
            return GetSystemData().CompanyStateLobs?.FirstOrDefault(X => X.CompanyId == companyId && X.StateId == stateId && X.LobId == lobId)?.CompanyStateLobId ?? 0;
        }

        /// <summary>
        /// Builds a fresh image for the quote exactly as ConvertQuoteToImage does without an
        /// existing image, then submits it. The caller's quote is changed in place: it receives the
        /// new policy id, image number and client id, and its status is set to Inquiry. A program
        /// missing from the catalog throws ArgumentNullException before any provider call.
        /// </summary>
        public void SubmitApplication(Quote quote, int companyId, int lobId)
        {
            var program = catalogService.GetPrograms().FirstOrDefault(X => X.ProgramId == quote.ProgramId);
            ArgumentNullException.ThrowIfNull(program, "program");

            // Must determine versionId prior to Image set
            int versionId = GetVersionId(program.CarrierId, program.LineOfBusiness,
                quote.EffectiveDate.ToProgramTime(program).DateTime);

                var image = factory.GetQuoteToDiamondAdapter(
                        programId: quote.ProgramId,
                        cslob: this.MapCSLOB(quote.ProgramId),
                        versionData: this.GetVersionData(versionId),
                        systemData: this.GetSystemData())
                    .ConvertQuoteToImage(quote);

            // The image is stamped with the new-business transaction type, the received time in
            // server local time, and the new-business workflow queue before submission.
            image.TransactionTypeId = (int)TransType.NewBusiness;
            image.ReceivedDate = new InsDateTime(DateTime.Now);
            image.WorkflowQueueId = NB_WORKFLOW_QUEUE;

            string submitResponse = provider.SubmitApplication(image, companyId, lobId, stateId: CA_STATEID);
            if (string.IsNullOrEmpty(submitResponse))
                throw new Exception("Unable to parse empty Bind response from Diamond.");

            // Parsed with the same warnings converter used for rating. The reply must carry
            // ResponseData.Image.Policy.ClientId, or the metadata write below throws.
            var submit = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SubmitApplication.Response>(submitResponse, new[] { new ValidationWarningsAlreadyDisplayedConverter() });

            quote.DiamondId = submit.ResponseData.PolicyId;
            quote.DiamondPolicyImageNumber = submit.ResponseData.PolicyImageNum;
            // The client id is kept in the quote's metadata under "ClientId" as an int, not on a
            // typed field.
            quote.Metadata.Set<int>("ClientId", submit.ResponseData.Image.Policy.ClientId.Id);
            quote.QuoteStatusId = QuoteStatusType.Inquiry;
        }

        public Loss LoadClaimInquiry(string claimNumber)
        {
            // Cached per claim number. Only successful loads are cached, so a claim that returned
            // null is asked for again on the next call.
            string key = WrapKey($"LoadClaimInquiry_{claimNumber}");
            Loss vm = FromCache<Loss>(key);

            if (vm != null)
            {
                return vm;
            }

            string response = provider.LoadClaimInquiry(claimNumber);
            if (string.IsNullOrEmpty(response))
                return null;


            // Parsed with NoColorConverter, as LoadClaimDetailInfo is. When the reply holds
            // several claims, only the first one is used.
            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.ClaimsService.LoadClaimInquiry.Response>(response, new[] { new NoColorConverter() });

            var claim = model?.ResponseData?.Claims?.FirstOrDefault();
            if (claim == null)
                return null;

            vm = new Loss();
            vm.ClaimNumber = claim.ClaimControl.ClaimNumber;
            // ClaimControlId is stored as a string and parsed back to int for the policy lookup,
            // so it must hold digits or int.Parse throws FormatException.
            vm.CarrierId = (string)claim.ClaimControl.ClaimControlId;
            // Uuid is a new GUID on each provider load, so a cached Loss keeps its Uuid while a
            // reload after expiry gets a different one.
            vm.Uuid = Guid.NewGuid().ToString();
            vm.LossDate = claim.ClaimControl.LossDate.DateTime;

            // need to get PolicyId from the claim control id
            vm.QuoteId = GetPolicyIdNumForClaimControlId(int.Parse(vm.CarrierId));

            ToCache(key, vm);
            return vm;
        }

        /// <summary>
        /// Uncached counterpart of LoadClaimInquiry that reads the single ClaimDetail from the
        /// reply. It still goes through the cached policy-id lookup to fill QuoteId.
        /// </summary>
        public Loss LoadClaimDetailInfo(int claimControlid, string claimNumber)
        {
            string response = provider.LoadClaimDetailInfo(claimControlid, claimNumber);
            if (string.IsNullOrEmpty(response))
                return null;

            var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.ClaimsService.LoadClaimDetailInfo.Response>(response, new[] { new NoColorConverter() });
            var claim = model?.ResponseData?.ClaimDetail;
            if (claim == null)
                return null;

            return new Loss
            {
                ClaimNumber = claim.ClaimControl.ClaimNumber,
                CarrierId = claim.ClaimControl.ClaimControlId,
                Uuid = Guid.NewGuid().ToString(),
                LossDate = claim.ClaimControl.LossDate.DateTime,
                QuoteId = GetPolicyIdNumForClaimControlId(int.Parse(claim.ClaimControl.ClaimControlId))
            };
        }

        /// <summary>
        /// Returns 0 for an empty reply or missing data. Only a positive id is stored, and a cached
        /// value counts only when positive, so a claim with no policy is looked up again on every
        /// call.
        /// </summary>
        public int GetPolicyIdNumForClaimControlId(int claimControlId)
        {
            int policyNumber = 0;

            string key = WrapKey($"GetPolicyIdNumForClaimControlId_{claimControlId}");

            policyNumber = FromCache<int>(key);
            if (policyNumber > 0)
                return policyNumber;

            var policyResponse = this.provider.GetPolicyIdNumForClaimControlId(claimControlId);
            if (string.IsNullOrEmpty(policyResponse))
                return 0;
            var policy = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.ClaimsService.GetPolicyIdNumForClaimControlId.Response>(policyResponse);

            policyNumber = policy?.ResponseData?.PolicyId ?? 0;

            if (policyNumber > 0)
            {
                ToCache(key, policyNumber);
            }
            return policyNumber;
        }

        /// <summary>
        /// Loads the policy's print history, passing -1 as the image argument; GetDocument narrows
        /// the returned forms to one image number itself.
        /// </summary>
        private List<Diamond.Common.Objects.Printing.PrintForm> GetPrintForms(int policyId, int policyImageNumber)
        {
            string response = provider.LoadPrintHistory(policyId, -1);
            var printHistory = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PrintingService.LoadPrintHistory.Response>(response);
            return printHistory.ResponseData.PrintHistory;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no print history. Otherwise it keeps the
        /// forms whose recipients include recipientTypeId, which can still produce an empty list.
        /// Each document gets a fresh GUID on every call, so Uuid values are not stable between
        /// calls.
        /// </summary>
        public List<PolicyDocument> GetDocuments(int policyId, int recipientTypeId)
        {
            var printFormsResponse = GetPrintForms(policyId, -1);
            var printForms = printFormsResponse?.ToList();
            if (printForms == null)
                return null;

            if (printForms.IsNullOrEmpty())
                return null;

            List<PolicyDocument> returnItems = new List<PolicyDocument>();

            foreach (var item in printForms)
            {
                if (item.PrintRecipients.ToList().Any(X => X.PrintRecipientId == recipientTypeId))
                {
                    var doc = returnItems.FluentAdd(new PolicyDocument());

                    doc.Uuid = Guid.NewGuid().ToString();
                    doc.DiamondPolicyId = item.PolicyId;
                    doc.DiamondPolicyImageNumber = item.PolicyImageNum;
                    doc.DiamondFormNumber = item.FormNumber;
                    doc.Name = item.Description;
                    // CreatedDate is set only when the form has an AddedDate, and otherwise keeps
                    // its default.
                    if (item.AddedDate.HasValue)
                        doc.CreatedDate = item.AddedDate.Value;
                }
            }

            return returnItems;
        }
        public List<PolicyDocument> GetDocuments(int policyId)
        {
            return GetDocuments(policyId, 4);
        }

        public ClaimIdData GetIdsForClaimNumber(string claimNumber)
        {
            // Returns null when the reply deserializes to null, for example an empty string;
            // otherwise it copies the claim and policy ids and the effective, expiration and loss
            // dates.
            var response = this.provider.GetIdsForClaimNumber(claimNumber);
            var loss = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.ClaimsService.GetIdsForClaimNumber.Response>(response);
            if (loss == null)
                return null;

            return new ClaimIdData
            {
                ClaimControlId = loss.ResponseData.ClaimControlId,
                PolicyId = loss.ResponseData.PolicyId,
                PolicyImageNumber = loss.ResponseData.PolicyImageNum,
                EffectiveDate = loss.ResponseData.EffDate,
                ExpirationDate = loss.ResponseData.ExpDate,
                LossDate = loss.ResponseData.LossDate
            };
        }

        /// <summary>
        /// Finds the form with the given form number on the given image in the policy's print
        /// history, asks the provider to reprint just that one, and returns the bytes from the
        /// reprint reply. Returns null when no such form exists.
        /// </summary>
        public byte[] GetDocument(int diamondPolicyId, int diamondPolicyImageNumber, string formNumber)
        {

            var printFormsResponse = GetPrintForms(
                policyId: diamondPolicyId,
                policyImageNumber: -1);

            var printForms = printFormsResponse?.ToList();
            if (printForms == null)
                return null;

            var printForm = printForms.FirstOrDefault(X => X.FormNumber == formNumber && X.PolicyImageNum == diamondPolicyImageNumber);
            if (printForm == null)
                return null;

            var forms = new InsCollection<Diamond.Common.Objects.Printing.PrintForm>();
            forms.Add(printForm);

            var response = provider.ReprintJob(policyId: diamondPolicyId, policyImageNumber: diamondPolicyImageNumber, printForms: forms);
            // ReprintJob returns a task; .Result blocks the calling thread until it completes, and
            // a failure inside the task surfaces as an AggregateException.
            var printResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PrintingService.ReprintJob.Response>(response.Result);
            return printResponse.ResponseData.Data;
        }

        public int AttachFile(int policyId, int policyImageNumber, int claimControlId, string fileDescription, string fileName, byte[] fileData)
        {
            // The file is sent as base64 text. A null fileData makes Convert.ToBase64String throw
            // ArgumentNullException before any provider call.
            var base64File = Convert.ToBase64String(fileData);
            string response = this.provider.AttachFile(
                policyId: policyId,
                policyImageNumber: policyImageNumber,
                fileDescription: fileDescription,
                fileName: fileName,
                fileData: base64File,
                claimControlId: claimControlId
                );

            // A null reply yields 0 as the attachment id.
            if (response == null)
                return 0;

            var attach = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.AttachmentService.AttachFile.Response>(response);

            return attach.ResponseData.Attachment.AttachmentId.Id;
        }

        public List<Attachment> GetAttachments(int policyId, int policyImageNumber)
        {
            List<Attachment> thisReturn = new List<Attachment>();

            // Returns null for an empty reply, but a new list otherwise, even when there are no
            // items.
            string response = this.provider.GetAttachments(policyId, policyImageNumber);
            if (string.IsNullOrEmpty(response))
                return null;


            dynamic json = Newtonsoft.Json.Linq.JObject.Parse(response);

            // The AttachItems node is cut out of the raw reply and deserialized on its own into
            // attach list items; each one becomes an Attachment marked as not deleted.
            dynamic attachments = Newtonsoft.Json.JsonConvert.DeserializeObject<InsCollection<Diamond.Common.Objects.Attachments.AttachListItem>>(json.ResponseData.AttachItems.ToString(Newtonsoft.Json.Formatting.None));
            foreach (Diamond.Common.Objects.Attachments.AttachListItem item in attachments)
            {

                Attachment vm = thisReturn.FluentAdd(new Attachment()
                {

                    DiamondId = (int)item.AttachmentId,
                    DateAdded = item.DateAttached,
                    FileName = item.Name,
                    FileDescription = item.Description,
                    IsDeleted = false
                });
            }
            return thisReturn;
        }

        public Attachment GetAttachmentInfo(int attachmentId)
        {
            // Single-item counterpart of GetAttachments: a null reply returns null, and otherwise
            // the one AttachItem is mapped the same way.
            var response = this.provider.GetAttachmentInfo(attachmentId);
            if (response == null)
                return null;


            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.AttachmentService.LoadInfo.Response>(response);
            return new Attachment()
            {

                DiamondId = (int)data.ResponseData.AttachItem.AttachmentId,
                DateAdded = data.ResponseData.AttachItem.DateAttached,
                FileName = data.ResponseData.AttachItem.Name,
                FileDescription = data.ResponseData.AttachItem.Description,
                IsDeleted = false
            };
        }
        public byte[] GetAttachment(int attachmentId)
        {
            // Blocks on the provider task with .Result, as GetDocument does.
            string response = this.provider.GetAttachment(attachmentId).Result;
            if (response == null)
                return null;

            // Every "_buffer" in the raw text is renamed to "FileBytes", so the attachment's data
            // deserializes into Attachment.FileBytes; Newtonsoft.Json reads a byte array from
            // base64 text.
            response = response.Replace("_buffer", "FileBytes");

            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.AttachmentService.AttachFile.Response>(response);

            return data.ResponseData.Attachment.FileBytes;
        }

        /// <summary>
        /// Returns null for an empty reply. It returns an empty list when the reply deserializes to
        /// null or has no results. The email, phone and policy-number searches return an empty list
        /// in all of these cases.
        /// </summary>
        public List<PolicySearchResult> SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches, DateTime? birthDate)
        {
            string response = provider.SearchByName(
                firstName: firstName,
                lastName: lastName,
                maximumResultCount: maximumResultCount,
                excludeCancelledPolicies: excludeCancelledPolicies,
                allowPartialMatches: allowPartialMatches,
                birthDate: birthDate);

            if (string.IsNullOrEmpty(response))
                return null;

            var data = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SearchByName.Response>(response);
            if (data == null)
                return new List<PolicySearchResult>();

            var results = data.ResponseData.Results;
            if (!results.Any())
                return new List<PolicySearchResult>();

            // Each result maps to the same ten PolicySearchResult fields used by the other three
            // searches, with the birth date taken as its DateTime.
            return results
                .Select(
                    X => new PolicySearchResult
                    {
                        ProducerCode = X.AgencyCode,
                        EffectiveDate = X.EffectiveDate,
                        ExpirationDate = X.ExpirationDate,
                        DiamondId = X.PolicyId,
                        PolicyNumber = X.PolicyNumber,
                        Status = X.PolicyCurrentStatus,
                        PolicyHolder = X.PolicyHolderName,
                        Address = X.PolicyHolderAddress,
                        Birthdate = X.PolicyHolderBirthDate.DateTime,
                        PhoneNumber = X.PolicyHolderPhoneNumber
                    }
                ).ToList();
        }

        public List<PolicySearchResult> SearchByName(string firstName, string lastName, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches)
        {
            // Runs the same search with birthDate set to null.
            return SearchByName(firstName, lastName, maximumResultCount, excludeCancelledPolicies, allowPartialMatches, null);
        }

        public List<PolicySearchResult> SearchByEmail(string email)
        {
            // A blank reply, a null parse, or a missing or empty result set all give an empty
            // list, because the null-conditional chain checks ResponseData and Results as well.
            string response = provider.SearchByEmail(email);

            if (string.IsNullOrWhiteSpace(response))
                return new List<PolicySearchResult>();

            var data = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SearchByEmailAddress.Response>(response);

            if (data?.ResponseData?.Results?.Any() != true)
                return new List<PolicySearchResult>();

            return data.ResponseData.Results
                .Select(
                    X => new PolicySearchResult
                    {
                        ProducerCode = X.AgencyCode,
                        EffectiveDate = X.EffectiveDate,
                        ExpirationDate = X.ExpirationDate,
                        DiamondId = X.PolicyId,
                        PolicyNumber = X.PolicyNumber,
                        Status = X.PolicyCurrentStatus,
                        PolicyHolder = X.PolicyHolderName,
                        Address = X.PolicyHolderAddress,
                        Birthdate = X.PolicyHolderBirthDate.DateTime,
                        PhoneNumber = X.PolicyHolderPhoneNumber
                    }
                ).ToList();
        }

        public List<PolicySearchResult> SearchByPhoneNumber(string phoneNumber, bool allowPartialMatches)
        {
            // Passes false as the provider's second argument and uses the same empty-list guards
            // and field mapping as SearchByEmail.
            string response = provider.SearchByPhoneNumber(phoneNumber, false, allowPartialMatches);

            if (string.IsNullOrWhiteSpace(response))
                return new List<PolicySearchResult>();

            var data = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SearchByPhoneNumber.Response>(response);

            if (data?.ResponseData?.Results?.Any() != true)
                return new List<PolicySearchResult>();

            return data.ResponseData.Results
                .Select(
                    X => new PolicySearchResult
                    {
                        ProducerCode = X.AgencyCode,
                        EffectiveDate = X.EffectiveDate,
                        ExpirationDate = X.ExpirationDate,
                        DiamondId = X.PolicyId,
                        PolicyNumber = X.PolicyNumber,
                        Status = X.PolicyCurrentStatus,
                        PolicyHolder = X.PolicyHolderName,
                        Address = X.PolicyHolderAddress,
                        Birthdate = X.PolicyHolderBirthDate.DateTime,
                        PhoneNumber = X.PolicyHolderPhoneNumber
                    }
                ).ToList();
        }

        public List<PolicySearchResult> SearchByPolicyNumber(string policyNumber, int maximumResultCount, bool excludeCancelledPolicies, bool allowPartialMatches)
        {
            // Like SearchByName, except that an empty reply gives an empty list instead of null.
            string response = provider.SearchByPolicyNumber(
                policyNumber: policyNumber,
                maximumResultCount: maximumResultCount,
                excludeCancelledPolicies: excludeCancelledPolicies,
                allowPartialMatches: allowPartialMatches);

            if (string.IsNullOrEmpty(response))
                return new List<PolicySearchResult>();

            var data = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SearchByPolicyNumber.Response>(response);
            if (data == null)
                return new List<PolicySearchResult>();

            var results = data.ResponseData.Results;
            if (!results.Any())
                return new List<PolicySearchResult>();

            return results
                .Select(
                    X => new PolicySearchResult
                    {
                        ProducerCode = X.AgencyCode,
                        EffectiveDate = X.EffectiveDate,
                        ExpirationDate = X.ExpirationDate,
                        DiamondId = X.PolicyId,
                        PolicyNumber = X.PolicyNumber,
                        Status = X.PolicyCurrentStatus,
                        PolicyHolder = X.PolicyHolderName,
                        Address = X.PolicyHolderAddress,
                        Birthdate = X.PolicyHolderBirthDate.DateTime,
                        PhoneNumber = X.PolicyHolderPhoneNumber
                    }
                ).ToList();
        }

        public object LoadCustomerAndPaymentProfiles(int policyID, int clientID)
        {

            // The deserialized SDK response is returned typed as object, so callers must cast it
            // to the CreditCardService response type to read it.
            string profileResponse = provider.LoadCustomerAndPaymentProfiles(policyID, clientID);

            var vm = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.CreditCardService.LoadCustomerAndPaymentProfiles.Response>(profileResponse);

            return vm;
        }
        public BankAccount LoadEFTInformation(int policyId)
        {
            // Returns null for an empty reply or a reply with no Eft block; otherwise only the
            // account and routing numbers are copied into the BankAccount.
            string response = provider.LoadEFTInformation(policyId);
            if (string.IsNullOrEmpty(response))
                return null;

            var vm = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.GetPolicyEftInfo.Response>(response);

            var model = new BankAccount();

            var data = vm?.ResponseData?.Eft;
            if (data == null)
                return null;

            if (data.AccountNumber != "")
            {
                model.AccountNumber = data.AccountNumber;
            }
            else
            {
                model.AccountNumber = "";
            }

            if (data.RoutingNumber != "")
            {
                model.RoutingNumber = data.RoutingNumber;
            }
            else
            {
                model.RoutingNumber = "";
            }

            return model;
        }

        public BankAccount LoadEFTInformation(string PolicyNumber)
        {
            // Resolves the policy number to the first match, as the other policy-number overloads
            // do, and throws when nothing is found.
            List<QuickLookup> existingPolicy = QueryForPolicyNumber(PolicyNumber, true);
            if (existingPolicy.IsNullOrEmpty())
                throw new Exception($"Policy {PolicyNumber} not found");

            return LoadEFTInformation(existingPolicy[0].PolicyId);
        }

        /// <summary>
        /// The card type is lower-cased and mapped to the provider's numeric card code: visa 2,
        /// mastercard 1, americanexpress and amex 4, discover 3, anything else 0. For example,
        /// "AMEX" lower-cases to "amex" and sends 4. cardType must not be null. The provider takes
        /// policyImageNumber before clientId. Returns true only when the reply reports Success as
        /// true.
        /// </summary>
        public bool SaveCreditCardToken(int policyId, int clientId, int policyImageNumber, string Token, string ccLast4, string cardExpire, string cardType, string firstName, string lastName)
        {
            var ccType = 0;
            switch (cardType.ToLower())
            {
                case "visa":
                    ccType = 2;
                    break;
                case "mastercard":
                    ccType = 1;
                    break;
                case "americanexpress":
                    ccType = 4;
                    break;
                case "amex":
                    ccType = 4;
                    break;
                case "discover":
                    ccType = 3;
                    break;
                default:
                    ccType = 0;
                    break;
            }
            string thisResponse = provider.SaveCreditCardToken(policyId, policyImageNumber, clientId, Token, ccLast4, cardExpire, ccType, firstName, lastName);
            var thisReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.CreditCardService.SaveCreditCardToken.Response>(thisResponse);
            return thisReturn?.ResponseData?.Success == true;
        }

        public bool SaveCreditCardData(int policyId, int clientId, string Token)
        {
            // Returns false when the reply deserializes to null; otherwise returns the reply's
            // Success flag.
            string thisResponse = provider.SaveCreditCardData(policyId, clientId, Token);
            var thisReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.SavePolicyCreditCardInfo.Response>(thisResponse);
            return thisReturn?.ResponseData.Success ?? false;
        }
        public bool SetDefaultToken(int policyId, int clientId, string Token)
        {
            // The provider takes clientId before policyId, the reverse of this method's parameter
            // order. Returns true only when Success is true.
            string thisResponse = provider.SetDefaultToken(clientId, policyId, Token);
            var thisReturn = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.CreditCardService.SetDefaultToken.Response>(thisResponse);
            return thisReturn?.ResponseData?.Success == true;
        }

        public int SavePolicyEFTInfo(int policyId, int policyImageNumber, string routingNumber, string accountNumber, string nameOfInstitution, string nameOnAccount, int deductionDay)
        {

            // The policy's current EFT account id is read first and sent with the new bank
            // details. It is 0 when the lookup reply is empty or has no Eft block. The method
            // returns the account id from the save reply, or 0 when that reply deserializes to
            // null.
            string eftResponse = provider.GetPolicyEftInfo(policyId);
            int eftAccountId = 0;
            if (!string.IsNullOrEmpty(eftResponse))
            {
                var eftItem = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.GetPolicyEftInfo.Response>(eftResponse);
                eftAccountId = eftItem?.ResponseData?.Eft?.EftAccountId ?? 0;
            }
            string thisResponse = provider.SavePolicyEFTInfo(policyId, policyImageNumber, routingNumber, accountNumber, nameOfInstitution, nameOnAccount, deductionDay, eftAccountId);
            if (string.IsNullOrEmpty(thisResponse))
                throw new Exception("No response from policy management system saving policy EFT Info");

            var item = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.SavePolicyEftInfo.Response>(thisResponse);
            return item?.ResponseData.EftAccountId ?? 0;
        }

        /// <summary>
        /// Loads the current image, asks the provider for a billing preview of it, and builds
        /// BillingData. That includes the next activity's amount (0 when absent) and one
        /// Installment per future line whose description contains "Installment" in any case.
        /// </summary>
        public BillingData LoadFutureInstallments(int policyId, int policyImageNumber)
        {
            // Get future installment amount from generated 'Issued' image
            var diamondImage = GetPolicyImage(policyId, policyImageNumber);
            if (diamondImage == null)
                throw new Exception("Unable to load future installments. Policy image not found.");

            var response = provider.LoadFutureInstallmentAmount(diamondImage);
            if (string.IsNullOrEmpty(response))
                throw new Exception("Diamond returned no data for future installment request");

            var thisResult = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.BillingService.LoadPreview.Response>(response);
            if (thisResult == null)
                throw new Exception("Unable to parse returned data");

            BillingData thisReturn = new();
            thisReturn.FutureInstallmentAmount = thisResult.ResponseData.BillingData.NextActivity?.Amount ?? 0M;

            // NextDueDate arrives as text; it is parsed with current-culture rules and left unset
            // when missing or unparseable.
            if (DateTime.TryParse(thisResult.ResponseData.BillingData.NextActivity?.NextDueDate, out DateTime dtNextDueDate))
            {
                thisReturn.NextDueDate = dtNextDueDate;
            }


            var futures = thisResult.ResponseData.BillingData.Futures.ToList();
            var installments = futures
                .Where(X => X.Description.Contains("Installment", StringComparison.CurrentCultureIgnoreCase))
                .Select(X => new Installment { DueDate = X.DueDate, ChargedPremium = X.Amount }).ToList();

            // Each installment gathers the future lines on its due date whose description contains
            // "Service Charge", "Motor Club Fee" or "Policy Fee". Each kind is summed into one
            // Fee, added only when at least one such line exists. For example, two Service Charge
            // lines of 3 and 2 on an installment's date give one Service Charge fee of 5. These
            // matches are case-sensitive, unlike the Installment filter.
            installments.ForEach(X => {
                var serviceCharges = futures
                    .Where(future => X.DueDate == future.DueDate)
                    .Where(future => future.Description.Contains("Service Charge"));
                if (serviceCharges.Any())
                {
                    var thisFee = X.Fees.FluentAdd(new Fee());
                    thisFee.Description = "Service Charge";
                    thisFee.Amount = serviceCharges.Sum(charge => charge.Amount);
                }

                var motorClubItems = futures
                    .Where(future => future.DueDate == X.DueDate)
                    .Where(future => future.Description.Contains("Motor Club Fee"));
                if (motorClubItems.Any())
                {
                    var thisFee = X.Fees.FluentAdd(new Fee());
                    thisFee.Description = "Motor Club Fee";
                    thisFee.Amount = motorClubItems.Sum(charge => charge.Amount);
                }

                var policyItems = futures
                    .Where(future => future.DueDate == X.DueDate)
                    .Where(future => future.Description.Contains("Policy Fee"));
                if (policyItems.Any())
                {
                    var thisFee = X.Fees.FluentAdd(new Fee());
                    thisFee.Description = "Policy Fee";
                    thisFee.Amount = policyItems.Sum(charge => charge.Amount);
                }
            });

            thisReturn.Installments = installments;
            return thisReturn;
        }

        public object MakePayment(string policyNumber, decimal amount)
        {
            // The provider's result is returned untouched as object; nothing is parsed, and no
            // cached billing summary is cleared, unlike ApplyCash.
            var response = provider.MakePayment(policyNumber, amount);

            return response;
        }

        public Quote StartEndorsementQuote(int policyId, int policyImageNumber, DateTimeOffset effectiveDate)
        {
            // Submits an endorsement at effectiveDate.DateTime, which drops the offset, with
            // source 10002, no remarks and the quote flag set to true. The returned image is
            // preprocessed and converted to a quote.
            string response = this.provider.SubmitTransaction(policyId, policyImageNumber, effectiveDate.DateTime, TransType.Endorsement, TransSource.Policy, 10002, "", true);

            // Convert to Diamond Image
            response = PreprocessDiamondJson(response);
            Diamond.Common.Objects.Policy.Image image = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.TransactionService.SubmitTransaction.Response>(response, settings).ResponseData.PolicyImage;
            return ConvertImageToQuote(image);
        }

        public void DeleteQuote(int policyId, int policyImageNum)
        {
            this.provider.DeleteQuote(policyId, policyImageNum);
        }

        public void DeletePendingImage(int policyId)
        {
            this.provider.DeletePendingImage(policyId);
        }

        /// <summary>
        /// Submits transaction and generates new image in Diamond
        /// </summary>
        protected Diamond.Common.Objects.Policy.Image SubmitTransaction(Quote quote, DateTime effectiveDate, bool isQuote = false)
        {
            int policyId = quote.DiamondId;
            int policyImageNumber = quote.DiamondPolicyImageNumber;
            return SubmitTransaction(policyId, policyImageNumber, effectiveDate, isQuote);
        }
        /// <summary>
        /// Same endorsement submission as StartEndorsementQuote, but the caller chooses isQuote,
        /// and the preprocessed image is returned without conversion.
        /// </summary>
        protected Diamond.Common.Objects.Policy.Image SubmitTransaction(int PolicyId, int PolicyImgNumber, DateTime effectiveDate, bool isQuote = false)
        {
            string response = provider.SubmitTransaction(PolicyId, PolicyImgNumber, effectiveDate, TransType.Endorsement, TransSource.Policy, 10002, "", isQuote);

            response = PreprocessDiamondJson(response);

            var transaction = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.TransactionService.SubmitTransaction.Response>(response, settings);

            return transaction.ResponseData.PolicyImage;
        }

        /// <summary>
        /// Cancels a policy in Diamond, requires two diamond web services to be called
        /// </summary>
        public int CancelPolicy(int diamondId, int policyImageNumber, DateTime effectiveDate, string remarks = "", string reference = "")
        {
            // Two provider calls in order: a cancellation transaction at effectiveDate with the
            // given remarks, then an issue of the image carried by that reply. The returned number
            // is that cancellation image's. This reply is parsed without PreprocessDiamondJson or
            // the shared settings, unlike the endorsement submit.
            string submitResponse = provider.SubmitTransaction(diamondId, policyImageNumber, effectiveDate, TransType.Cancellation, TransSource.Policy, 10002, remarks, false);

            var submit = Newtonsoft.Json.JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.TransactionService.SubmitTransaction.Response>(submitResponse);

            provider.Issue(submit.ResponseData.PolicyImage);
            return submit.ResponseData.PolicyImage.PolicyImageNum;
        }
        protected Diamond.Common.Objects.Policy.Image SaveRateIssue(Diamond.Common.Objects.Policy.Image image)
        {
            // Saves, rates and issues the image in one provider call with false as the second
            // argument, parsing the reply with the warnings converter used for rating.
            string response = provider.SaveRateIssue(image, false);

            var saveRateResponse = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SaveRateIssue.Response>(response
                , new[] { new ValidationWarningsAlreadyDisplayedConverter() });

            return saveRateResponse.ResponseData.Image;
        }
        protected Diamond.Common.Objects.Policy.Image SaveRate(Diamond.Common.Objects.Policy.Image image)
        {
            // Save-and-rate counterpart of SaveRateIssue, parsed with the same warnings converter.
            string response = provider.SaveRate(image);

            var saveRateResponse = JsonConvert.DeserializeObject<Diamond.SDK.Services.Messages.PolicyService.SaveRate.Response>(response,
                new[] { new ValidationWarningsAlreadyDisplayedConverter() });

            return saveRateResponse.ResponseData.Image;
        }
        public Quote SaveRate(Quote quote)
        {
            // The quote must already carry DiamondId and DiamondPolicyImageNumber. The current
            // image is loaded, the quote is merged onto it, and the image is saved and rated; the
            // rated image is converted back.
            Image image = GetPolicyImage(quote.DiamondId, quote.DiamondPolicyImageNumber);
            image = ConvertQuoteToImage(quote, image);

            Image updatedImage = SaveRate(image);
            return ConvertImageToQuote(updatedImage);
        }
        public Quote SaveRateIssue(Quote quote)
        {
            // Same load-and-merge steps as SaveRate(Quote), but the merged image is also issued in
            // the same provider call.
            Image image = GetPolicyImage(quote.DiamondId, quote.DiamondPolicyImageNumber);
            image = ConvertQuoteToImage(quote!, image);

            var savedImage = this.SaveRateIssue(image);
            return ConvertImageToQuote(savedImage);
        }
        public Quote Issue(int policyId, int policyImageNumber, int userId = 0, bool IsRate = true)
        {
            // Acquires the pending image and issues it; an empty issue reply throws.
            Image image = AcquirePendingAsDiamondImage(policyId, policyImageNumber);
            var response = provider.Issue(image: image, userId: userId, IsRate: IsRate);
            if (string.IsNullOrEmpty(response))
                throw new Exception("Error issuing in Diamond");
            return ConvertImageToQuote(image);
        }

        /// <summary>
        /// Loads Diamond versionId used in quote, different versionId's hold different date ranges that such versions are valid for quoting. Also holds LOB for version.
        /// </summary>
        public int GetVersionId(int companyId, int lobId, DateTime policyEffectiveDate)
        {
            // The key holds the effective date as MMddyyyy, so each calendar day gets its own
            // entry and the time of day plays no part. Only a positive cached id is accepted, so a
            // date with no valid version is searched again on every call.
            string key = WrapKey($"Company_{companyId}_lobId_{lobId}_Image_{policyEffectiveDate.ToString("MMddyyyy")}");
            int versionId = FromCache<int>(key);
            if (versionId > 0) return versionId;

            var systemData = GetSystemData();
            // Both ends of a version's date range are inclusive, so a date equal to EndDate still
            // matches; when ranges overlap, the first listed version wins.
            var valid = systemData.Versions.FirstOrDefault(X => X.LobId == lobId && X.CompanyId == companyId && X.StartDate <= policyEffectiveDate && X.EndDate >= policyEffectiveDate);
            versionId = valid?.VersionId ?? 0;

            ToCache(key, versionId);
            return versionId;
        }

        public DiamondSystemData GetSystemData()
        {
            // Cached under one fixed key. The ResponseData.SystemData node is turned back into
            // JSON text and deserialized again as DiamondSystemData, both passes using the shared
            // settings. A null result throws, so nothing null is cached.
            string key = WrapKey("!SystemData");
            var item = FromCache<DiamondSystemData>(key);
            if (item != null && !item.Equals(default))
            {
                return item;
            }

            dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(provider.GetSystemData(), settings);
            string json = data.ResponseData.SystemData.ToString();
            item = Newtonsoft.Json.JsonConvert.DeserializeObject<DiamondSystemData>(json, settings) ?? throw new Exception("Unable to deserialize SystemData from Policy System Provider");

            ToCache(key, item);
            return item;
        }

        public DiamondVersionData GetVersionData(int versionId)
        {
            // Same two-pass parse as GetSystemData, keyed per version id, but without the shared
            // settings, so dates and nulls follow Newtonsoft.Json defaults.
            string key = WrapKey($"!VersionData_{versionId}");
            var item = FromCache<DiamondVersionData>(key);
            if (item != null && !item.Equals(default))
            {
                return item;
            }

            dynamic data = Newtonsoft.Json.JsonConvert.DeserializeObject(provider.GetVersionData(versionId));
            string json = data.ResponseData.VersionData.ToString();
            item = Newtonsoft.Json.JsonConvert.DeserializeObject<DiamondVersionData>(json) ?? throw new Exception($"Unable to deserialize VersionData for versionId {versionId}");

            ToCache(key, item);
            return item;
        }

        public Quote Rate(Quote quote, int carrierId, int lineOfBusiness, string state, Quoting.Framework.Enums.QuoteType transactionType)
        {
            // The state name is parsed case-insensitively into its enum number. A Quote-type
            // request rates as an endorsement transaction and every other type as Issue; the
            // private Rate does the rest.
            int stateId = (int)Enum.Parse(typeof(State), state, true);
            TransType transactionTypeId = transactionType == Quoting.Framework.Enums.QuoteType.Quote ? TransType.Endorsement : TransType.Issue;
            return Rate(quote, carrierId, lineOfBusiness, stateId, transactionTypeId);
        }
    }
}

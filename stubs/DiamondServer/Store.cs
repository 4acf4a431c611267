// Stand-in for the policy administration server: the in-memory state of one running stand-in,
// loaded from seed.json, and the few rules it applies (rating, image statuses, billing figures).
using Diamond.Common.Enums;
using Diamond.Common.Objects;
using Diamond.Common.Objects.Attachments;
using Diamond.Common.Objects.Billing;
using Diamond.Common.Objects.Notes;
using Diamond.Common.Objects.Policy;
using Diamond.Common.Objects.Printing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Agency = Diamond.Common.Objects.Policy.Agency.Agency;

namespace DiamondServer;

// The seed classes are filled by the JSON reader only.
#pragma warning disable CS0649

/// <summary>A refusal: the status code and the plain text sent back.</summary>
internal class Fail(int status, string message) : Exception(message) { public int Status { get; } = status; }

internal class Seed {
	public string LoginName, Password;
	public int UsersId;
	public SystemData SystemData = new();
	public Dictionary<int, JObject> VersionData = [];
	public List<NumberPrefix> PolicyNumbers = [];
	public Dictionary<int, decimal> Rates = [];
	public List<Agency> Agencies = [];
	public List<AdditionalInterestList> AdditionalInterestLists = [];
	public List<SeedPolicy> Policies = [];
	public List<ClaimRec> Claims = [];
}

/// <summary>Same shape as the library's DiamondSystemData.</summary>
internal class SystemData {
	public List<VersionRow> Versions = [];
	public List<CslRow> CompanyStateLobs = [];
	public List<PayPlanRow> BillingPayPlans = [];
}
internal class VersionRow { public int VersionId, CompanyId, LobId; public DateTime StartDate, EndDate; }
internal class CslRow { public int CompanyStateLobId, CompanyId, StateId, LobId; }
internal class PayPlanRow {
	public int BillingPayPlanId, PolicyTermId, CompanyStateLobId, BillMethodId;
	public string Name, Description;
	public DateTime NewBusinessStartDate, NewBusinessEndDate;
}
internal class NumberPrefix { public int CompanyId, StateId, LobId; public string Prefix; }
/// <summary>A seeded policy: each image is Base merged with its own entry (arrays merge by index).</summary>
internal class SeedPolicy {
	public int CompanyStateLobId;
	public JObject Base;
	public List<JObject> Images = [];
	public List<Future> Futures = [];
	public List<CashItem> Cash = [];
	public List<PrintForm> PrintForms = [];
}
internal class Future { public DateTime DueDate; public string Description; public decimal Amount; }
internal class ClaimRec { public string ClaimControlId, ClaimNumber; public int PolicyId, PolicyImageNum; public DateTime LossDate; }
internal class StoredAttachment { public int PolicyId, PolicyImageNum, ClaimControlId; public Attachment Attachment; }
internal class Workflow { public int WorkflowId, PolicyId, PolicyImageNum, QueueId; public string Message; }

internal class PolicyRec {
	public int PolicyId, CompanyStateLobId;
	public string PaymentProfileId;
	public Eft Eft;
	public List<Image> Images = [];
	public List<Future> Futures = [];
	public List<CashItem> Cash = [];
	public List<PrintForm> Forms = [];
	public List<NoteListItem> Notes = [];
	public Dictionary<int, string> Remarks = [];
	public string Number => Current.PolicyNumber;
	/// <summary>The in-force image, else the newest one.</summary>
	public Image Current => Images.FirstOrDefault(i => i.PolicyStatusCodeId == Store.IF) ?? Images.MaxBy(i => i.PolicyImageNum);
	public Image Image(int num) => Images.FirstOrDefault(i => i.PolicyImageNum == num) ?? throw new Fail(404, $"Policy {PolicyId} has no image {num}");
}

internal class Store {
	public const int IF = 1, QT = 2, PE = 3, HI = 4;
	public static readonly Dictionary<int, string> StatusCodes = new() { [IF] = "IF", [QT] = "QT", [PE] = "PE", [HI] = "HI" };

	public readonly Seed Seed;
	public readonly List<PolicyRec> Policies = [];
	public readonly List<AdditionalInterestList> Interests;
	public readonly Dictionary<int, List<PaymentProfile>> Profiles = [];
	public readonly List<StoredAttachment> Attachments = [];
	public readonly List<Workflow> Workflows = [];
	private readonly Dictionary<string, int> lastNumber = [];
	private int nextClientId, nextEftId = 9001;

	public Store(Seed seed) {
		Seed = seed;
		Interests = Clone(seed.AdditionalInterestLists);
		foreach (var sp in seed.Policies) {
			var images = sp.Images.Select(over => {
				var json = (JObject)sp.Base.DeepClone();
				json.Merge(over, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Merge });
				var image = json.ToObject<Image>();
				Price(image);
				return image;
			}).ToList();
			var p = new PolicyRec { PolicyId = images[0].PolicyId, CompanyStateLobId = sp.CompanyStateLobId, Images = images, Futures = sp.Futures, Cash = sp.Cash, Forms = sp.PrintForms };
			p.Forms.ForEach(f => f.PolicyId = p.PolicyId);
			Policies.Add(p);
		}
		nextClientId = Policies.SelectMany(p => p.Images).Select(i => i.Policy.ClientId?.Id ?? 0).DefaultIfEmpty(500).Max() + 1;
	}

	public static T Clone<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

	public PolicyRec Policy(int policyId) => Policies.FirstOrDefault(p => p.PolicyId == policyId) ?? throw new Fail(404, $"Policy {policyId} not found");
	public PolicyRec PolicyByNumber(string number) => Policies.FirstOrDefault(p => string.Equals(p.Number, number, StringComparison.OrdinalIgnoreCase));
	public Agency Agency(int agencyId) => Seed.Agencies.FirstOrDefault(a => a.AgencyId == agencyId);
	public CslRow Csl(int id) => Seed.SystemData.CompanyStateLobs.FirstOrDefault(c => c.CompanyStateLobId == id) ?? throw new Fail(400, $"No company/state/LOB {id}");

	/// <summary>A copy of a stored image as it is sent out, with its agency filled in.</summary>
	public Image Present(Image image) {
		var copy = Clone(image);
		copy.Agency = Agency(copy.AgencyId);
		return copy;
	}

	#region rating

	public int VersionFor(int companyId, int lobId, DateTime date) =>
		Seed.SystemData.Versions.FirstOrDefault(v => v.CompanyId == companyId && v.LobId == lobId && v.StartDate <= date && date <= v.EndDate)?.VersionId
		?? throw new Fail(400, $"No version for company {companyId}, LOB {lobId} on {date:yyyy-MM-dd}");

	/// <summary>Drops what the image marks deleted, links each additional interest sent with its
	/// list but no list id to that list, sets a missing version and prices it.</summary>
	public void Rate(Image image, int companyId, int lobId, DateTime fallbackDate) {
		const int Delete = (int)EditTypeAction.Delete;
		var risk = image.LOB.RiskLevel;
		risk.Drivers?.RemoveAll(d => d.DetailStatusCode == Delete);
		risk.Vehicles?.RemoveAll(v => v.DetailStatusCode == Delete);
		risk.Drivers?.ForEach(d => d.AccidentViolations?.RemoveAll(a => a.DetailStatusCode == Delete));
		risk.Vehicles?.ForEach(v => { v.Coverages?.RemoveAll(c => c.DetailStatusCode == Delete); v.AdditionalInterests?.RemoveAll(a => a.DetailStatusCode == Delete); v.ScheduledItems?.RemoveAll(i => i.DetailStatusCode == Delete); });
		image.LOB.PolicyLevel.Coverages?.RemoveAll(c => c.DetailStatusCode == Delete);
		risk.Vehicles?.SelectMany(v => v.AdditionalInterests ?? []).Where(a => a.AdditionalInterestListId == 0).ToList()
			.ForEach(a => a.AdditionalInterestListId = a.AdditionalInterestList?.AdditionalInterestListId);
		if (image.VersionId == 0) {
			var date = image.EffectiveDate.DateTime == default ? fallbackDate : image.EffectiveDate.DateTime;
			image.VersionId = VersionFor(companyId, lobId, date);
		}
		Price(image);
	}

	/// <summary>Rates a stored policy's image with the company and LOB it was written under.</summary>
	public void Rate(Image image) {
		var csl = Csl(Policy(image.PolicyId).CompanyStateLobId);
		Rate(image, csl.CompanyId, csl.LobId, DateTime.Today);
	}

	/// <summary>Each coverage with a limit costs its code's rate, CDW (code 13) only when its
	/// checkbox is set; the image premium is the total.</summary>
	public void Price(Image image) {
		decimal Price(Coverage c) => c.FullTermPremium = c.CoverageLimitId != 0 && (c.CoverageCodeId != 13 || c.Checkbox) && Seed.Rates.TryGetValue(c.CoverageCodeId, out var rate) ? rate : 0m;
		image.FullTermPremium = (image.LOB.PolicyLevel.Coverages ?? []).Sum(Price)
			+ (image.LOB.RiskLevel.Vehicles ?? []).Sum(v => (v.Coverages ?? []).Sum(Price));
	}

	#endregion

	#region images

	/// <summary>Stores the image under its number with the given status; a new in-force image
	/// sends the previous one to history, sets the policy status and, for a policy without one,
	/// a billing schedule.</summary>
	public Image Put(Image image, int status) {
		var policy = Policy(image.PolicyId);
		image.PolicyStatusCodeId = status;
		// The policy number belongs to the policy: an image cannot change or blank it.
		if (policy.Images.Count > 0) image.PolicyNumber = policy.Number;
		if (status == IF) {
			policy.Images.Where(i => i.PolicyStatusCodeId == IF).ToList().ForEach(i => i.PolicyStatusCodeId = HI);
			image.Policy.PolicyCurrentStatusId = image.TransactionTypeId == (int)TransType.Cancellation ? (int)Policy_Statuses.Cancelled : (int)Policy_Statuses.InForce;
			if (policy.Futures.Count == 0) policy.Futures = Schedule(image);
		}
		policy.Images.RemoveAll(i => i.PolicyImageNum == image.PolicyImageNum);
		policy.Images.Add(image);
		policy.Images.Sort((a, b) => a.PolicyImageNum.CompareTo(b.PolicyImageNum));
		return image;
	}

	public string NewPolicyNumber(int companyId, int stateId, int lobId) {
		var prefix = Seed.PolicyNumbers.FirstOrDefault(n => n.CompanyId == companyId && n.StateId == stateId && n.LobId == lobId)?.Prefix
			?? throw new Fail(400, $"No policy number prefix for company {companyId}, state {stateId}, LOB {lobId}");
		if (!lastNumber.TryGetValue(prefix, out var last))
			last = Policies.Select(p => p.Number ?? "").Where(n => n.StartsWith(prefix))
				.Select(n => int.TryParse(n[prefix.Length..], out var x) ? x : 0).DefaultIfEmpty(1000000).Max();
		lastNumber[prefix] = ++last;
		return prefix + last.ToString("0000000");
	}

	public int NewClientId() => nextClientId++;
	public int NewEftId() => nextEftId++;

	#endregion

	#region billing

	/// <summary>A billing schedule for a policy issued without one: the premium in one payment,
	/// or monthly over the term when the pay plan is a monthly one.</summary>
	private List<Future> Schedule(Image image) {
		var plan = Seed.SystemData.BillingPayPlans.FirstOrDefault(p => p.BillingPayPlanId == image.CurrentPayplanId);
		var months = Seed.VersionData.GetValueOrDefault(image.VersionId)?["PolicyTerms"]?
			.FirstOrDefault(t => (int)t["PolicyTermId"] == image.PolicyTermId)?["Months"]?.Value<int>() ?? 12;
		int count = plan?.Name?.Contains("Monthly") == true ? Math.Max(months, 1) : 1;
		decimal each = Math.Round(image.FullTermPremium / count, 2);
		return Enumerable.Range(0, count).Select(n => new Future {
			DueDate = image.EffectiveDate.DateTime.Date.AddMonths(n),
			Description = $"Installment {n + 1}",
			Amount = n == count - 1 ? image.FullTermPremium - each * (count - 1) : each
		}).ToList();
	}

	/// <summary>The schedule's due dates still open once the stored cash is applied in date
	/// order, each with its lines and the amount still due on it.</summary>
	public List<(DateTime Date, List<Future> Lines, decimal Due)> Open(PolicyRec policy) {
		decimal paid = policy.Cash.Sum(c => c.Amount), running = 0;
		var open = new List<(DateTime, List<Future>, decimal)>();
		foreach (var day in policy.Futures.GroupBy(f => f.DueDate).OrderBy(g => g.Key)) {
			decimal total = day.Sum(f => f.Amount);
			running += total;
			if (running > paid) open.Add((day.Key, day.ToList(), Math.Min(total, running - paid)));
		}
		return open;
	}

	public decimal Balance(PolicyRec policy) => policy.Futures.Sum(f => f.Amount) - policy.Cash.Sum(c => c.Amount);

	#endregion
}

// Stand-in for the policy administration server: an ASP.NET Core minimal API with one
// POST /{Service}/{Method} endpoint per provider call. It reads the raw JSON body
// {"LoginName","Password","DiamondTrustedSecurityToken","RequestData"}, answers
// {"ResponseData": {...}} built from the stub SDK types, and refuses with a 4xx plain text.
using System.Security.Cryptography;
using System.Text;
using Diamond.Common.Enums;
using Diamond.Common.Objects;
using Diamond.Common.Objects.Attachments;
using Diamond.Common.Objects.Billing;
using Diamond.Common.Objects.Claims;
using Diamond.Common.Objects.Claims.Inquiry;
using Diamond.Common.Objects.Notes;
using Diamond.Common.Objects.Policy;
using Diamond.Common.Objects.Printing;
using Diamond.SDK.Services.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AI = Diamond.SDK.Services.Messages.AdditionalInterestService;
using Att = Diamond.SDK.Services.Messages.AttachmentService;
using Bill = Diamond.SDK.Services.Messages.BillingService;
using Claims = Diamond.SDK.Services.Messages.ClaimsService;
using PS = Diamond.SDK.Services.Messages.PolicyService;

namespace DiamondServer;

public static class StandInServer {
	/// <summary>Builds, maps and starts a stand-in with fresh state from seed.json. Read the bound
	/// address from app.Urls; stop it with StopAsync/DisposeAsync.</summary>
	public static Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0") => StartAsync([], url);

	/// <summary>With no url, the address comes from appsettings.json or --urls in args.</summary>
	internal static async Task<WebApplication> StartAsync(string[] args, string url) {
		var dir = Path.GetDirectoryName(typeof(StandInServer).Assembly.Location)!;
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = dir });
		if (url != null) builder.WebHost.UseUrls(url);
		var app = builder.Build();
		var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(dir, "seed.json")));
		Map(app, new Store(seed));
		await app.StartAsync();
		return app;
	}

	private static readonly byte[] tokenKey = RandomNumberGenerator.GetBytes(32);
	private static string Sign(string payload) => Convert.ToHexString(HMACSHA256.HashData(tokenKey, Encoding.UTF8.GetBytes(payload)));

	/// <summary>A token is "login|expiry ticks|signature", so it stays checkable without a table.</summary>
	private static bool ValidToken(string token, string login) {
		var parts = token?.Split('|');
		return parts?.Length == 3 && parts[0] == login && Sign($"{parts[0]}|{parts[1]}") == parts[2]
			&& long.TryParse(parts[1], out var ticks) && new DateTimeOffset(ticks, TimeSpan.Zero) > DateTimeOffset.UtcNow;
	}

	/// <summary>A request parameter by its name, or its default when absent or null.</summary>
	private static T Arg<T>(this JObject data, string name) => data[name] is { Type: not JTokenType.Null } t ? t.ToObject<T>() : default;

	private static bool Like(string value, string wanted, bool partial) =>
		string.IsNullOrEmpty(wanted) || (value ?? "").StartsWith(wanted, StringComparison.OrdinalIgnoreCase) && (partial || value.Length == wanted.Length);

	private static string Digits(string s) => new((s ?? "").Where(char.IsDigit).ToArray());

	private static void Map(WebApplication app, Store s) {
		var seed = s.Seed;

		void On(string path, Func<JObject, object> handler) => app.MapPost("/" + path, async (HttpContext http) => {
			using var reader = new StreamReader(http.Request.Body);
			var raw = await reader.ReadToEndAsync();
			try {
				JObject body;
				try { body = JObject.Load(new JsonTextReader(new StringReader(raw)) { DateParseHandling = DateParseHandling.None }); }
				catch (JsonException) { throw new Fail(400, "The request body is not a JSON object"); }
				bool login = path == "LoginService/GetSecurityToken";
				if (!login && !ValidToken(body.Value<string>("DiamondTrustedSecurityToken"), seed.LoginName))
					throw new Fail(401, "Missing, invalid or expired DiamondTrustedSecurityToken");
				object data;
				lock (s) data = handler(login ? body : body["RequestData"] as JObject ?? []);
				return Results.Text(JsonConvert.SerializeObject(new { ResponseData = data }), "application/json");
			}
			catch (Fail fail) { return Results.Text(fail.Message, "text/plain", statusCode: fail.Status); }
			catch (Exception ex) when (ex is JsonException or FormatException or ArgumentException or InvalidCastException or OverflowException) {
				return Results.Text("Malformed request data: " + ex.Message, "text/plain", statusCode: 400);
			}
		});

		SuccessData Ok(bool success = true) => new() { Success = success };

		#region login and utility

		On("LoginService/GetSecurityToken", body => {
			if (body.Value<string>("LoginName") != seed.LoginName || body.Value<string>("Password") != seed.Password)
				throw new Fail(401, "Invalid login name or password");
			var expires = DateTimeOffset.UtcNow.AddHours(1);
			var payload = $"{seed.LoginName}|{expires.UtcTicks}";
			return new { Token = $"{payload}|{Sign(payload)}", ExpirationDate = expires, seed.UsersId };
		});
		On("UtilityService/GetSystemData", d => new { seed.SystemData });
		On("UtilityService/GetSystemDate", d => new Diamond.SDK.Services.Messages.UtilityService.GetSystemDate.ResponseData { SystemDate = DateTime.Now });
		On("UtilityService/GetVersionData", d => new {
			VersionData = seed.VersionData.GetValueOrDefault(d.Arg<int>("versionId")) ?? throw new Fail(404, $"Version {d.Arg<int>("versionId")} not found")
		});

		#endregion

		#region policy images

		On("PolicyService/LoadImage", d => {
			var p = s.Policy(d.Arg<int>("diamondPolicyId"));
			int num = d.Arg<int>("endorsementId");
			return new PS.ImageData { Image = s.Present(num > 0 ? p.Image(num) : p.Current) };
		});
		On("PolicyService/QueryForPolicyNumber", d => {
			var p = s.PolicyByNumber(d.Arg<string>("policyNumber"));
			var items = new InsCollection<QuickLookup>();
			if (p != null)
				items.AddRange(p.Images.OrderBy(i => i == p.Current ? 0 : 1).ThenByDescending(i => i.PolicyImageNum)
					.Select(i => new QuickLookup { PolicyId = p.PolicyId, PolicyImageNum = i.PolicyImageNum, PolicyNumber = i.PolicyNumber }));
			return new PS.QueryForPolicyNumber.ResponseData { DataItems = items };
		});
		On("PolicyService/GetPolicyHistory", d => new PS.GetPolicyHistory.ResponseData {
			Data = new() {
				CoreItems = s.Policy(d.Arg<int>("diamondPolicyId")).Images
					.Select(i => new History { PolicyId = i.PolicyId, PolicyImageNum = i.PolicyImageNum, Status = Store.StatusCodes.GetValueOrDefault(i.PolicyStatusCodeId) }).ToList()
			}
		});
		On("PolicyService/RateOnly", d => {
			var image = d.Arg<Image>("image") ?? throw new Fail(400, "No image to rate");
			s.Rate(image, d.Arg<int>("companyId"), d.Arg<int>("lobId"), d.Arg<DateTime>("effectiveDate"));
			return new PS.PolicyImageData { PolicyImage = s.Present(image) };
		});
		On("PolicyService/SaveRate", d => {
			var image = d.Arg<Image>("image") ?? throw new Fail(400, "No image to save");
			var existing = s.Policy(image.PolicyId).Image(image.PolicyImageNum);
			if (existing.PolicyStatusCodeId is not (Store.QT or Store.PE)) throw new Fail(400, $"Image {image.PolicyImageNum} is not a quote");
			s.Rate(image);
			return new PS.ImageData { Image = s.Present(s.Put(image, existing.PolicyStatusCodeId)) };
		});
		On("PolicyService/SaveRateIssue", d => {
			var image = d.Arg<Image>("image") ?? throw new Fail(400, "No image to issue");
			s.Policy(image.PolicyId);
			s.Rate(image);
			return new PS.ImageData { Image = s.Present(s.Put(image, Store.IF)) };
		});
		On("PolicyService/SubmitApplication", d => {
			var image = d.Arg<Image>("image") ?? throw new Fail(400, "No image to submit");
			int companyId = d.Arg<int>("companyId"), lobId = d.Arg<int>("lobId"), stateId = d.Arg<int>("stateId");
			var csl = seed.SystemData.CompanyStateLobs.FirstOrDefault(c => c.CompanyId == companyId && c.StateId == stateId && c.LobId == lobId)
				?? throw new Fail(400, $"No company/state/LOB for company {companyId}, state {stateId}, LOB {lobId}");
			var policy = new PolicyRec { PolicyId = s.Policies.Select(p => p.PolicyId).DefaultIfEmpty(1000).Max() + 1, CompanyStateLobId = csl.CompanyStateLobId };
			image.PolicyId = policy.PolicyId;
			image.PolicyImageNum = 1;
			if (string.IsNullOrWhiteSpace(image.PolicyNumber)) image.PolicyNumber = s.NewPolicyNumber(companyId, stateId, lobId);
			image.Policy ??= new();
			image.Policy.ClientId = new IdValue(s.NewClientId());
			image.Policy.PolicyCurrentStatusId = (int)Policy_Statuses.Pending;
			s.Policies.Add(policy);
			s.Rate(image, companyId, lobId, DateTime.Today);
			s.Put(image, Store.QT);
			return new PS.SubmitApplication.ResponseData { PolicyId = image.PolicyId, PolicyImageNum = 1, Image = s.Present(image) };
		});
		On("PolicyService/PromoteQuoteToPending", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			var image = p.Image(d.Arg<int>("policyImageNumber"));
			if (image.PolicyStatusCodeId == Store.PE) return Ok();
			if (image.PolicyStatusCodeId != Store.QT) throw new Fail(400, $"Image {image.PolicyImageNum} is not a quote");
			if (p.Images.Any(i => i.PolicyStatusCodeId == Store.PE)) throw new Fail(400, $"Policy {p.PolicyId} already has a pending image");
			image.PolicyStatusCodeId = Store.PE;
			return Ok();
		});
		On("PolicyService/AcquirePendingImage", d => {
			var p = s.Policy(d.Arg<int>("policy_id"));
			var image = p.Image(d.Arg<int>("policyimage_num"));
			if (image.PolicyStatusCodeId == Store.QT && !p.Images.Any(i => i.PolicyStatusCodeId == Store.PE)) image.PolicyStatusCodeId = Store.PE;
			if (image.PolicyStatusCodeId != Store.PE)
				image = p.Images.FirstOrDefault(i => i.PolicyStatusCodeId == Store.PE) ?? throw new Fail(400, $"Policy {p.PolicyId} has no pending image");
			return new PS.PolicyImageData { PolicyImage = s.Present(image) };
		});
		On("PolicyService/Issue", d => {
			var image = d.Arg<Image>("image") ?? throw new Fail(400, "No image to issue");
			s.Policy(image.PolicyId).Image(image.PolicyImageNum);
			if (d.Arg<bool>("IsRate")) s.Rate(image);
			return new PS.ImageData { Image = s.Present(s.Put(image, Store.IF)) };
		});
		On("PolicyService/DeleteQuote", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			var image = p.Image(d.Arg<int>("policyImageNumber"));
			if (image.PolicyStatusCodeId != Store.QT) throw new Fail(400, $"Image {image.PolicyImageNum} is not a quote");
			p.Images.Remove(image);
			if (p.Images.Count == 0) s.Policies.Remove(p);
			return Ok();
		});
		On("PolicyService/DeletePendingImage", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			if (p.Images.RemoveAll(i => i.PolicyStatusCodeId == Store.PE) == 0) throw new Fail(404, $"Policy {p.PolicyId} has no pending image");
			if (p.Images.Count == 0) s.Policies.Remove(p);
			return Ok();
		});
		On("PolicyService/GetNewPolicyOrQuoteNumber", d => new { PolicyNumber = s.NewPolicyNumber(d.Arg<int>("companyId"), d.Arg<int>("stateId"), d.Arg<int>("lobId")) });
		On("TransactionService/SubmitTransaction", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			var open = p.Images.FirstOrDefault(i => i.PolicyStatusCodeId is Store.QT or Store.PE);
			if (open?.PolicyStatusCodeId == Store.QT) throw new Fail(400, $"Policy {p.PolicyId} has a pending quote (image {open.PolicyImageNum})");
			if (open != null) throw new Fail(400, $"Policy {p.PolicyId} has a pending image (image {open.PolicyImageNum})");
			var image = Store.Clone(p.Image(d.Arg<int>("policyImageNumber")));
			var type = d.Arg<TransType>("transaction_type");
			var effective = new InsDateTime(d.Arg<DateTime>("effectiveDate"));
			image.PolicyImageNum = p.Images.Max(i => i.PolicyImageNum) + 1;
			image.TransactionTypeId = (int)type;
			image.TransactionReasonId = d.Arg<int>("transactionReasonId");
			image.TransactionEffectiveDate = image.TransactionEffectiveTime = effective;
			p.Remarks[image.PolicyImageNum] = d.Arg<string>("transactionRemarks");
			if (type == TransType.Cancellation) {
				image.Policy.CancelDate = effective;
				image.Policy.PolicyCurrentStatusId = (int)Policy_Statuses.Cancelled;
			}
			return new PS.PolicyImageData { PolicyImage = s.Present(s.Put(image, d.Arg<bool>("isQuote") ? Store.QT : Store.PE)) };
		});

		#endregion

		#region searches

		PolicySearchItem Row(PolicyRec p) {
			var i = p.Current;
			var h = i.PolicyHolder;
			var a = h.Address ?? new Address();
			var street = string.Join(" ", new[] { string.IsNullOrEmpty(a.POBox) ? null : "PO Box " + a.POBox, a.HouseNumber, a.StreetName, a.ApartmentNumber }.Where(x => !string.IsNullOrWhiteSpace(x)));
			return new PolicySearchItem {
				PolicyId = p.PolicyId, PolicyNumber = i.PolicyNumber, AgencyCode = s.Agency(i.AgencyId)?.Code,
				EffectiveDate = i.EffectiveDate.DateTime, ExpirationDate = i.ExpirationDate.DateTime,
				PolicyCurrentStatus = ((Policy_Statuses)i.Policy.PolicyCurrentStatusId) switch {
					Policy_Statuses.InForce => "In Force", Policy_Statuses.Cancelled => "Cancelled", Policy_Statuses.Expired => "Expired", _ => "Pending" },
				PolicyHolderName = $"{h.Name?.FirstName} {h.Name?.LastName}".Trim(),
				PolicyHolderAddress = $"{street}, {a.City}, {a.StateAbbreviation} {a.Zip}",
				PolicyHolderBirthDate = h.Name?.BirthDate ?? default,
				PolicyHolderPhoneNumber = (h.Phones.FirstOrDefault(x => x.TypeId == PhoneType.Home) ?? h.Phones.FirstOrDefault())?.Number
			};
		}
		PS.SearchData Search(Func<PolicyRec, bool> match, bool excludeCancelled = false, int max = 0) {
			var rows = s.Policies.Where(p => !(excludeCancelled && p.Current.Policy.PolicyCurrentStatusId == (int)Policy_Statuses.Cancelled) && match(p))
				.OrderBy(p => p.PolicyId).Select(Row);
			var results = new InsCollection<PolicySearchItem>();
			results.AddRange(max > 0 ? rows.Take(max) : rows);
			return new() { Results = results };
		}

		On("PolicyService/SearchByName", d => {
			string first = d.Arg<string>("firstName"), last = d.Arg<string>("lastName");
			bool partial = d.Arg<bool>("allowPartialMatches");
			var birth = d.Arg<DateTime?>("birthDate");
			if (string.IsNullOrWhiteSpace(first) && string.IsNullOrWhiteSpace(last)) throw new Fail(400, "A first or last name is required");
			return Search(p => {
				var n = p.Current.PolicyHolder.Name;
				return n != null && Like(n.FirstName, first, partial) && Like(n.LastName, last, partial) && (birth == null || n.BirthDate.DateTime.Date == birth.Value.Date);
			}, d.Arg<bool>("excludeCancelledPolicies"), d.Arg<int>("maximumResultCount"));
		});
		On("PolicyService/SearchByEmail", d => {
			var email = d.Arg<string>("email") ?? throw new Fail(400, "An email address is required");
			return Search(p => p.Current.PolicyHolder.Emails.Any(e => string.Equals(e.Address, email.Trim(), StringComparison.OrdinalIgnoreCase)));
		});
		On("PolicyService/SearchByPhoneNumber", d => {
			var digits = Digits(d.Arg<string>("phoneNumber"));
			if (digits.Length == 0) throw new Fail(400, "A phone number is required");
			bool partial = d.Arg<bool>("allowPartialMatches");
			return Search(p => p.Current.PolicyHolder.Phones.Any(x => partial ? Digits(x.Number).Contains(digits) : Digits(x.Number) == digits), d.Arg<bool>("excludeCancelledPolicies"));
		});
		On("PolicyService/SearchByPolicyNumber", d => {
			var number = d.Arg<string>("policyNumber");
			if (string.IsNullOrWhiteSpace(number)) throw new Fail(400, "A policy number is required");
			return Search(p => Like(p.Number, number.Trim(), d.Arg<bool>("allowPartialMatches")), d.Arg<bool>("excludeCancelledPolicies"), d.Arg<int>("maximumResultCount"));
		});

		#endregion

		#region billing, cards and EFT

		Bill.LoadBillingSummary.ResponseData Summary(PolicyRec p) {
			var open = s.Open(p);
			var cash = new InsCollection<CashItem>();
			cash.AddRange(p.Cash);
			return new() {
				PaidToDate = p.Cash.Sum(c => c.Amount),
				AmountToReinstate = p.Current.Policy.PolicyCurrentStatusId == (int)Policy_Statuses.Cancelled ? Math.Max(0, s.Balance(p)) : 0,
				NextPaymentDueDate = open.Count > 0 ? open[0].Date : default,
				Cash = cash
			};
		}
		PreviewBillingData Preview(PolicyRec p) {
			var open = s.Open(p);
			var data = new PreviewBillingData { NextActivity = open.Count == 0 ? null : new() { Amount = open[0].Due, NextDueDate = open[0].Date.ToString("MM/dd/yyyy") } };
			data.Futures.AddRange(open.SelectMany(o => o.Lines).Select(f => new PreviewFuture { DueDate = f.DueDate, Description = f.Description, Amount = f.Amount }));
			return data;
		}
		PolicyRec PolicyOf(JObject d, string name) => s.Policy((d.Arg<Image>(name) ?? throw new Fail(400, "No image sent")).PolicyId);
		void AddCash(PolicyRec p, decimal amount, DateTime date) {
			if (amount <= 0) throw new Fail(400, "The amount must be above zero");
			p.Cash.Add(new CashItem { Amount = amount, CheckDate = new InsDateTime(date), AddedDate = DateTime.Now });
		}

		On("BillingService/LoadBillingSummary", d => Summary(s.Policy(d.Arg<int>("policyId"))));
		On("BillingService/LoadBilling", d => Summary(s.Policy(d.Arg<int>("policyId"))));
		On("BillingService/GetBillingFutures", d => {
			var futures = new InsCollection<BillingFuture>();
			futures.AddRange(s.Open(s.Policy(d.Arg<int>("policyId"))).SelectMany(o => o.Lines).Select(f => new BillingFuture { DueDate = f.DueDate, Total = f.Amount.ToString("0.00") }));
			return new Bill.GetBillingFutures.ResponseData { Futures = futures };
		});
		On("BillingService/GetAccountBalance", d => new Bill.GetAccountBalance.ResponseData { AccountBalance = new() { Current = s.Balance(s.Policy(d.Arg<int>("diamondPolicyId"))) } });
		On("BillingService/GetAccountInfo", d => {
			var infos = new InsCollection<AccountInfo>();
			infos.AddRange(s.Open(s.Policy(d.Arg<int>("diamondPolicyId"))).Take(1).Select(o => new AccountInfo { DueDate = new InsDateTime(o.Date) }));
			return new Bill.GetAccountInfo.ResponseData { AccountInfos = infos };
		});
		On("BillingService/LoadFutureInstallmentAmount", d => new Bill.LoadPreview.ResponseData { BillingData = Preview(PolicyOf(d, "image")) });
		On("BillingService/CreateMultipleShortPreviewInvoices", d => new Bill.LoadPreview.ResponseData { BillingData = Preview(PolicyOf(d, "image")) });
		On("BillingService/ApplyCash", d => {
			AddCash(s.Policy(d.Arg<int>("diamondId")), d.Arg<decimal>("amount"), d.Arg<DateTime>("checkDate"));
			return Ok();
		});
		On("BillingService/MakePayment", d => {
			AddCash(s.PolicyByNumber(d.Arg<string>("policyNumber")) ?? throw new Fail(404, $"Policy {d.Arg<string>("policyNumber")} not found"), d.Arg<decimal>("amount"), DateTime.Today);
			return Ok();
		});
		On("BillingService/SaveCreditCardData", d => {
			s.Policy(d.Arg<int>("policyId")).PaymentProfileId = d.Arg<string>("PaymentProfileId");
			return Ok();
		});
		On("BillingService/SavePolicyEFTInfo", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			int id = d.Arg<int>("eftAccountId");
			if (id != 0 && p.Eft?.EftAccountId != id) throw new Fail(404, $"EFT account {id} not found on policy {p.PolicyId}");
			p.Eft = new Eft {
				EftAccountId = id != 0 ? id : s.NewEftId(), RoutingNumber = d.Arg<string>("routingNumber"), AccountNumber = d.Arg<string>("accountNumber"),
				NameOfInstitution = d.Arg<string>("nameOfInstitution"), NameOnAccount = d.Arg<string>("nameOnAccount"), DeductionDay = d.Arg<int>("deductionDay")
			};
			return new Bill.SavePolicyEftInfo.ResponseData { EftAccountId = p.Eft.EftAccountId };
		});
		On("BillingService/GetPolicyEftInfo", d => new Bill.EftData { Eft = s.Policy(d.Arg<int>("policyId")).Eft });
		On("BillingService/LoadEFTInformation", d => new Bill.EftData { Eft = s.Policy(d.Arg<int>("PolicyID")).Eft });
		On("CreditCardService/SaveCreditCardToken", d => {
			s.Policy(d.Arg<int>("Policyid"));
			var token = d.Arg<string>("Token");
			if (string.IsNullOrWhiteSpace(token)) throw new Fail(400, "A token is required");
			var list = s.Profiles.TryGetValue(d.Arg<int>("clientID"), out var l) ? l : s.Profiles[d.Arg<int>("clientID")] = [];
			list.RemoveAll(x => x.Token == token);
			list.Add(new PaymentProfile {
				Token = token, CcLast4 = d.Arg<string>("ccLast4"), CardExpire = d.Arg<string>("cardExpire"), CardTypeId = d.Arg<int>("cardTypeId"),
				FirstName = d.Arg<string>("Firstname"), LastName = d.Arg<string>("Lastname")
			});
			return Ok();
		});
		On("CreditCardService/SetDefaultToken", d => {
			var list = s.Profiles.GetValueOrDefault(d.Arg<int>("ClientID")) ?? [];
			var token = d.Arg<string>("Token");
			if (!list.Any(x => x.Token == token)) return Ok(false);
			list.ForEach(x => x.IsDefault = x.Token == token);
			return Ok();
		});
		On("CreditCardService/LoadCustomerAndPaymentProfiles", d => {
			var profiles = new InsCollection<PaymentProfile>();
			profiles.AddRange(s.Profiles.GetValueOrDefault(d.Arg<int>("ClientID")) ?? []);
			return new Diamond.SDK.Services.Messages.CreditCardService.LoadCustomerAndPaymentProfiles.ResponseData { ClientId = d.Arg<int>("ClientID"), PaymentProfiles = profiles };
		});

		#endregion

		#region notes, attachments, workflow

		On("NotesService/CreatePolicyNote", d => {
			s.Policy(d.Arg<int>("policyId")).Notes.Add(new NoteListItem {
				AddedDate = DateTime.Now,
				Note = new() { Title = d.Arg<string>("title"), Description = d.Arg<string>("description"), Note = d.Arg<string>("noteText"), IsSticky = d.Arg<bool>("isSticky"), UserName = seed.LoginName }
			});
			return Ok();
		});
		On("NotesService/GetPolicyNotes", d => {
			var notes = new InsCollection<NoteListItem>();
			notes.AddRange(s.Policy(d.Arg<int>("policyId")).Notes);
			return new Diamond.SDK.Services.Messages.NotesService.LoadNotes.ResponseData { Notes = notes };
		});
		AttachListItem Info(Attachment a) => new() { AttachmentId = a.AttachmentId, Name = a.Name, Description = a.Description, DateAttached = a.DateAttached };
		StoredAttachment FindAttachment(JObject d) => s.Attachments.FirstOrDefault(a => a.Attachment.AttachmentId.Id == d.Arg<int>("attachmentId"))
			?? throw new Fail(404, $"Attachment {d.Arg<int>("attachmentId")} not found");
		On("AttachmentService/AttachFile", d => {
			int policyId = d.Arg<int>("policyId"), claimControlId = d.Arg<int>("claimControlId");
			if (policyId > 0) s.Policy(policyId);
			if (claimControlId > 0 && !seed.Claims.Any(c => c.ClaimControlId == claimControlId.ToString())) throw new Fail(404, $"Claim control {claimControlId} not found");
			if (policyId <= 0 && claimControlId <= 0) throw new Fail(400, "A policy or claim is required");
			byte[] bytes;
			try { bytes = Convert.FromBase64String(d.Arg<string>("fileData") ?? ""); }
			catch (FormatException) { throw new Fail(400, "fileData is not base64"); }
			var attachment = new Attachment {
				AttachmentId = new IdValue(s.Attachments.Count + 1), Name = d.Arg<string>("fileName"), Description = d.Arg<string>("fileDescription"), DateAttached = DateTime.Now, FileBytes = bytes
			};
			s.Attachments.Add(new StoredAttachment { PolicyId = policyId, PolicyImageNum = d.Arg<int>("policyImageNumber"), ClaimControlId = claimControlId, Attachment = attachment });
			return new Att.AttachFile.ResponseData { Attachment = new Attachment { AttachmentId = attachment.AttachmentId, Name = attachment.Name, Description = attachment.Description, DateAttached = attachment.DateAttached } };
		});
		On("AttachmentService/GetAttachments", d => {
			int policyId = d.Arg<int>("policyId"), num = d.Arg<int>("policyImageNumber");
			s.Policy(policyId);
			var items = new InsCollection<AttachListItem>();
			items.AddRange(s.Attachments.Where(a => a.PolicyId == policyId && (num <= 0 || a.PolicyImageNum == num)).Select(a => Info(a.Attachment)));
			return new Att.GetAttachments.ResponseData { AttachItems = items };
		});
		On("AttachmentService/GetAttachmentInfo", d => new Att.LoadInfo.ResponseData { AttachItem = Info(FindAttachment(d).Attachment) });
		On("AttachmentService/GetAttachment", d => new Att.AttachFile.ResponseData { Attachment = FindAttachment(d).Attachment });
		On("WorkflowService/CreateWorkflowForPolicy", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			var item = new Workflow { WorkflowId = s.Workflows.Count + 1, PolicyId = p.PolicyId, PolicyImageNum = d.Arg<int>("policyImageNumber"), Message = d.Arg<string>("message"), QueueId = d.Arg<int>("queueId") };
			s.Workflows.Add(item);
			return new { Workflow = item };
		});

		#endregion

		#region additional interests

		AdditionalInterestList Interest(int id) => s.Interests.FirstOrDefault(x => x.AdditionalInterestListId.Id == id);
		void Fill(AdditionalInterestList list, JObject d) {
			var street = (d.Arg<string>("address") ?? "").Trim();
			var cut = street.IndexOf(' ');
			bool numbered = cut > 0 && street[..cut].All(char.IsDigit);
			list.Name = new Name { TypeId = 2, CommercialName1 = d.Arg<string>("name") };
			list.Address = new Address {
				HouseNumber = numbered ? street[..cut] : "", StreetName = numbered ? street[(cut + 1)..] : street, ApartmentNumber = d.Arg<string>("unitNumber"),
				City = d.Arg<string>("city"), StateId = d.Arg<int>("stateId"), StateAbbreviation = ((State)d.Arg<int>("stateId")).ToString(), Zip = d.Arg<string>("zip")
			};
		}
		On("AdditionalInterestService/AddAdditionalInterest", d => {
			var list = new AdditionalInterestList { AdditionalInterestListId = new IdValue(s.Interests.Select(x => x.AdditionalInterestListId.Id).DefaultIfEmpty(300).Max() + 1) };
			Fill(list, d);
			s.Interests.Add(list);
			return new AI.ListData { AdditionalInterestList = list };
		});
		On("AdditionalInterestService/GetAdditionalInterest", d => new AI.ListData { AdditionalInterestList = Interest(d.Arg<int>("additionalInterestListId")) });
		On("AdditionalInterestService/LookupAdditionalInterest", d => {
			string name = d.Arg<string>("name"), city = d.Arg<string>("city"), zip = d.Arg<string>("zip");
			int stateId = d.Arg<int>("stateId");
			var data = new AI.LookupLoad.ResponseData();
			data.AdditionalInterestLists.AddRange(s.Interests.Where(x =>
				(string.IsNullOrEmpty(name) || (x.Name.CommercialName1 ?? x.Name.DisplayName ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
				&& (string.IsNullOrEmpty(city) || string.Equals(x.Address.City, city, StringComparison.OrdinalIgnoreCase))
				&& (stateId == 0 || x.Address.StateId == stateId) && (string.IsNullOrEmpty(zip) || (x.Address.Zip ?? "").StartsWith(zip[..Math.Min(5, zip.Length)]))));
			return data;
		});
		On("AdditionalInterestService/UpdateAdditionalInterest", d => {
			int id = d.Arg<AdditionalInterestList>("_DiamondAdditionalInterestObj")?.AdditionalInterestListId?.Id ?? 0;
			var list = Interest(id) ?? throw new Fail(404, $"Additional interest list {id} not found");
			Fill(list, d);
			return new AI.ListData { AdditionalInterestList = list };
		});
		On("AdditionalInterestService/DeleteAdditionalInterest", d => {
			int id = d.Arg<AdditionalInterestList>("_DiamondAdditionalInterestObj")?.AdditionalInterestListId?.Id ?? 0;
			if (!s.Interests.Remove(Interest(id) ?? throw new Fail(404, $"Additional interest list {id} not found"))) return Ok(false);
			return Ok();
		});

		#endregion

		#region agencies and claims

		var agencyByCode = (string code) => seed.Agencies.FirstOrDefault(a => string.Equals(a.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
		On("AdministrationService/GetAgencyIdByAgencyCode", d => new Diamond.SDK.Services.Messages.AdministrationService.GetAgencyIdByAgencyCode.ResponseData { AgencyId = agencyByCode(d.Arg<string>("agencyCode"))?.AgencyId ?? 0 });
		On("AdministrationService/LoadAgency", d => new Diamond.SDK.Services.Messages.AdministrationService.LoadAgency.ResponseData { Agency = s.Agency(d.Arg<int>("agencyId")) });
		On("AdministrationService/GetAgencyData", d => new Diamond.SDK.Services.Messages.AdministrationService.LoadAgency.ResponseData { Agency = agencyByCode(d.Arg<string>("agencyCode")) });

		Claim ClaimOf(ClaimRec c) => new() { ClaimControl = new() { ClaimControlId = c.ClaimControlId, ClaimNumber = c.ClaimNumber, LossDate = new InsDateTime(c.LossDate) } };
		ClaimRec ByControl(int id) => seed.Claims.FirstOrDefault(c => c.ClaimControlId == id.ToString()) ?? throw new Fail(404, $"Claim control {id} not found");
		ClaimRec ByNumber(string number) => seed.Claims.FirstOrDefault(c => string.Equals(c.ClaimNumber, number, StringComparison.OrdinalIgnoreCase));

		On("ClaimsService/LoadClaimList", d => {
			var p = s.PolicyByNumber(d.Arg<string>("policyNumber"));
			var list = new InsCollection<ClaimListItem>();
			list.AddRange(seed.Claims.Where(c => c.PolicyId == p?.PolicyId).Select(c => new ClaimListItem { ClaimNumber = c.ClaimNumber }));
			return new Claims.LoadClaimsList.ResponseData { ClaimsList = list };
		});
		On("ClaimsService/LoadClaimInquiry", d => {
			var claims = new InsCollection<Claim>();
			if (ByNumber(d.Arg<string>("claimNumber")) is { } c) claims.Add(ClaimOf(c));
			return new Claims.LoadClaimInquiry.ResponseData { Claims = claims };
		});
		On("ClaimsService/LoadClaimDetailInfo", d => {
			var c = d.Arg<int>("claimControlId") > 0 ? ByControl(d.Arg<int>("claimControlId")) : ByNumber(d.Arg<string>("claimNumber"));
			return new Claims.LoadClaimDetailInfo.ResponseData { ClaimDetail = c == null ? null : ClaimOf(c) };
		});
		On("ClaimsService/LoadClaimForId", d => new Claims.LoadClaimDetailInfo.ResponseData { ClaimDetail = ClaimOf(ByControl(d.Arg<int>("claimControlId"))) });
		On("ClaimsService/LoadClaimControlVehicles", d => {
			var c = ByControl(d.Arg<int>("claimControlId"));
			return new { s.Policy(c.PolicyId).Image(c.PolicyImageNum).LOB.RiskLevel.Vehicles };
		});
		On("ClaimsService/GetPolicyIdNumForClaimControlId", d => {
			var c = ByControl(d.Arg<int>("claimControlId"));
			return new Claims.GetPolicyIdNumForClaimControlId.ResponseData { PolicyId = c.PolicyId, PolicyImageNum = c.PolicyImageNum };
		});
		On("ClaimsService/GetIdsForClaimNumber", d => {
			var c = ByNumber(d.Arg<string>("claimNumber")) ?? throw new Fail(404, $"Claim {d.Arg<string>("claimNumber")} not found");
			var image = s.Policy(c.PolicyId).Image(c.PolicyImageNum);
			return new Claims.GetIdsForClaimNumber.ResponseData {
				ClaimControlId = int.Parse(c.ClaimControlId), PolicyId = c.PolicyId, PolicyImageNum = c.PolicyImageNum,
				EffDate = image.EffectiveDate.DateTime, ExpDate = image.ExpirationDate.DateTime, LossDate = c.LossDate
			};
		});

		#endregion

		#region printing

		On("PrintingService/LoadPrintHistory", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			int num = d.Arg<int>("policyImageNumber");
			var forms = new InsCollection<PrintForm>();
			forms.AddRange(p.Forms.Where(f => num == -1 || f.PolicyImageNum == num));
			return new Diamond.SDK.Services.Messages.PrintingService.LoadPrintHistory.ResponseData { PrintHistory = forms };
		});
		On("PrintingService/ReprintJob", d => {
			var p = s.Policy(d.Arg<int>("policyId"));
			int num = d.Arg<int>("policyImageNumber");
			var wanted = d.Arg<List<PrintForm>>("printForms") ?? [];
			var forms = wanted.Select(w => p.Forms.FirstOrDefault(f => f.FormNumber == w.FormNumber && f.PolicyImageNum == (w.PolicyImageNum > 0 ? w.PolicyImageNum : num))
				?? throw new Fail(404, $"Form {w.FormNumber} not printed on policy {p.PolicyId} image {num}")).ToList();
			if (forms.Count == 0) throw new Fail(400, "No forms named");
			var text = string.Join("\n", forms.Select(f => $"Stand-in document\nForm: {f.FormNumber}\nDescription: {f.Description}\nPolicy: {p.Number}\nImage: {f.PolicyImageNum}\n"));
			return new Diamond.SDK.Services.Messages.PrintingService.ReprintJob.ResponseData { Data = Encoding.UTF8.GetBytes(text) };
		});

		#endregion
	}
}

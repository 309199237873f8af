using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Helpers;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
	/// <summary>
	/// Response model carrying a list of dynamic properties from the web service
	/// </summary>
	public class DynamicPropertyResponse
	{
		/// <summary>
		/// Gets or sets the status code.
		/// </summary>
		/// <value>
		/// The status code.
		/// </value>
		public int StatusCode { get; set; }

		/// <summary>
		/// Gets or sets the status message.
		/// </summary>
		/// <value>
		/// The status message.
		/// </value>
		public string StatusMessage { get; set; }

		/// <summary>
		/// Gets or sets the returned dynamic properties.
		/// </summary>
		/// <value>
		/// The object list.
		/// </value>
		public List<DynamicProperty> ObjectList { get; set; }
	}

	/// <summary>
	/// Data transfer object representing an expense claim
	/// </summary>
	public class ExpenseClaimDto : ExpenseClaim
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[JsonIgnore]
		[PrimaryKey, AutoIncrement]
		public sealed override int Id { get; set; }
		/// <summary>
		/// Gets or sets the unique unsigned identifier.
		/// </summary>
		/// <value>
		/// The guid.
		/// </value>
		public Guid Guid { get; set; }
		/// <summary>
		/// Gets or sets the domicile.
		///  </summary>
		/// <value>
		/// The domicile.
		/// </value>
		public string Domicile { get; set; }
		/// <summary>
		/// Gets or sets the business units.
		/// </summary>
		/// <value>
		/// The business unit.
		/// </value>
		public string Department { get; set; }
		/// <summary>
		/// Gets or sets the other cost center.
		/// </summary>
		/// <value>
		/// The other cost center.
		/// </value>
		public string OtherCostCenter { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this instance has validation errors.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has validation errors; otherwise, <c>false</c>.
		/// </value>
		[JsonIgnore]
		public bool HasValidationErrors { get; set; }
		/// <summary>
		/// Excluded from both JSON and the SQLite table, so the DEA limit flag lives only on the
		/// in-memory object and is lost on save, load or sync.
		/// </summary>
		[JsonIgnore, Ignore]
		public override bool HasExceededDeaLimit { get; set; }
		/// <summary>
		/// Gets or sets the offline validation error.
		/// </summary>
		/// <value>
		/// The offline error.
		/// </value>
		[JsonIgnore]
		public string OfflineError { get; set; }
		/// <summary>
		/// Gets or sets the offline validation warning.
		/// </summary>
		/// <value>
		/// The offline warning.
		/// </value>
		[JsonIgnore]
		public string OfflineWarning { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether [warning consent given].
		/// </summary>
		/// <value>
		///   <c>true</c> if [warning consent given]; otherwise, <c>false</c>.
		/// </value>
		[JsonIgnore]
		public bool WarningConsentGiven { get; set; }
		/// <summary>
		/// Gets the formatted periodStart/End Dates amount hours.
		/// </summary>
		/// <value>
		/// The formatted dates amount hours.
		/// </value>
		[JsonIgnore, Ignore]
		public string FormattedDatesAmountHours
		{
			get
			{
				// DateTime.MinValue marks an unset period. The range is shown only when both ends
				// are set; otherwise only the currency total is shown, e.g. "Mar 3, 2024 to Mar 7,
				// 2024 | $120.00" versus "$120.00".
				return PeriodOfExpenseStartDate != DateTime.MinValue && PeriodOfExpenseEndDate != DateTime.MinValue
						? $"{PeriodOfExpenseStartDate:MMM d, yyyy} to {PeriodOfExpenseEndDate:MMM d, yyyy} | {TotalExpenseClaimAmount:C}"
						: TotalExpenseClaimAmount.ToString("C");
			}
		}
		[JsonIgnore, Ignore]
		public string FormattedCommittee
		{
			get
			{
				// On phones a committee name longer than 15 characters is cut to its first 15 with
				// no ellipsis. A null name passes through as null, and so does any name on larger
				// screens.
				return App.IsPhone && CommitteeName != null && CommitteeName.Length > 15 ? CommitteeName.Substring(0, 15) : CommitteeName;
			}
		}
		[JsonIgnore, Ignore]
		public string FormattedCommitteeAmountHours
		{
			get
			{

				// Uses the same rule as FormattedDatesAmountHours: both period ends must differ
				// from DateTime.MinValue, or only the (possibly truncated) committee name is
				// shown.
				return PeriodOfExpenseStartDate != DateTime.MinValue && PeriodOfExpenseEndDate != DateTime.MinValue
						? $"{FormattedCommittee} | {TotalExpenseClaimAmount:C} | {PeriodOfExpenseStartDate.Date:MMM d, yyyy} to {PeriodOfExpenseEndDate.Date:MMM d, yyyy}"
						: FormattedCommittee;
			}
		}

		/// <summary>
		/// Gets or sets the last server updated date.
		/// </summary>
		/// <value>
		/// The last server updated date.
		/// </value>
		public DateTime? LastServerUpdatedDate { get; set; }

		/// <summary>
		/// The JSON names "BusinessMealExpenses", "OtherExpenses", "DailyAllowanceExpenses" and
		/// "Comments" are mapped onto these Dto lists. The inherited base-type lists of the same
		/// names are ignored in JSON, so the wire format matches the base model while carrying the
		/// Dto types. Both kinds of list are ignored by SQLite, so child items have to be stored in
		/// their own tables.
		/// </summary>
		[JsonProperty("BusinessMealExpenses"), Ignore]
		public List<BusinessMealExpenseDto> BusinessMealExpenseDtos { get; set; }

		[JsonIgnore, Ignore]
		public override List<BusinessMealExpense> BusinessMealExpenses { get; set; }

		[JsonProperty("OtherExpenses"), Ignore]
		public List<OtherExpenseDto> OtherExpenseDtos { get; set; }

		[JsonIgnore, Ignore]
		public override List<OtherExpense> OtherExpenses { get; set; }

		[JsonProperty("DailyAllowanceExpenses"), Ignore]
		public List<DailyAllowanceExpenseDto> DailyAllowanceExpenseDtos { get; set; }

		[JsonIgnore, Ignore]
		public override List<DailyAllowanceExpense> DailyAllowanceExpenses { get; set; }

		[JsonProperty("Comments"), Ignore]
		public List<CommentDto> CommentDtos { get; set; }
		[JsonIgnore, Ignore]
		public override List<Comment> Comments { get; set; }
		[JsonIgnore, Ignore]
		public override List<AFE> AFEs { get; set; }

		/// <summary>
		/// Parameterless constructor used by Json.NET and SQLite-net to materialize instances.
		/// </summary>
		public ExpenseClaimDto() { }

		/// <summary>
		/// Builds a new submission from the member's profile and form values. The approver,
		/// treasurer and chairman fields start empty, and the status always starts as Submitted.
		/// </summary>
		public ExpenseClaimDto(ExpenseProfile profile, int id, Guid guid, string domicileCommitteeNodeId, ClaimGroupSource selectedCostCenterType, string costCenterName, string purpose,
													 DateTime periodStart, DateTime periodEnd, string signaturePath, decimal businessMealAmount,
													 decimal otherExpenseAmount, decimal deaAmount, decimal claimAmount, List<BusinessMealExpenseDto> businessMeals = null, List<OtherExpenseDto> others = null,
													 List<DailyAllowanceExpenseDto> deas = null, List<CommentDto> comments = null)
		{
			// An empty Guid means the caller has no identity for this claim yet, so a new one is
			// generated. A non-empty Guid is kept so the same claim keeps its identity across
			// saves.
			Guid = guid == Guid.Empty ? Guid.NewGuid() : guid;
			Id = id;
			ExpenseClaimNumber = string.Empty;
			FirstName = profile.FirstName;
			MiddleInitial = profile.MiddleInitial;
			LastName = profile.LastName;
			Address = profile.Address;
			City = profile.City;
			State = profile.State;
			Zip = profile.ZipCode;
			// A null bid status is normalized to an empty string. Every other profile field is
			// copied as-is, nulls included.
			BidStatus = profile.BidStatus ?? string.Empty;
			NewAddress = profile.NewAddress;
			EmailAddress = profile.EmailAddress;
			DomicileCommitteeNodeId = domicileCommitteeNodeId;
			DomicileCommitteeType = selectedCostCenterType;
			JobCodeDescription = string.Empty;
			CommitteeName = costCenterName;
			Approver = string.Empty;
			ApproverName = string.Empty;
			Treasurer = string.Empty;
			TreasurerName = string.Empty;
			Status = ExpenseStatus.Submitted;
			PurposeOfExpense = purpose;
			CommentDtos = comments;
			// Only the date part of the period is kept, so the time of day cannot affect
			// comparisons or the MinValue checks in the formatted properties.
			PeriodOfExpenseStartDate = periodStart.Date;
			PeriodOfExpenseEndDate = periodEnd.Date;
			// All submission, approval and signature dates are stamped with the current UTC time,
			// even though nothing has been approved or countersigned yet.
			DateSubmitted = DateTime.UtcNow;
			DateApproved = DateTime.UtcNow;
			// The signature is stored as the serialized content of the image at signaturePath, not
			// as the path itself.
			Signature = ModelHelpers.SerializeReceiptImage(signaturePath);
			SignatureDate = DateTime.UtcNow;
			CommitteeChairmanSignature = string.Empty;
			CommitteeChairmanSignatureDate = DateTime.UtcNow;
			SecOfTreasurerSignature = string.Empty;
			SecOfTreasurerSignatureDate = DateTime.UtcNow;
			DuplicateEntryComment = string.Empty;
			TotalBusinessMealAmount = businessMealAmount;
			TotalOtherExpenseAmount = otherExpenseAmount;
			TotalDailyAllowanceExpenseAmount = deaAmount;
			// The totals are taken as given and are not recomputed from the item lists passed in.
			TotalExpenseClaimAmount = claimAmount;
			BusinessMealExpenseDtos = businessMeals;
			OtherExpenseDtos = others;
			DailyAllowanceExpenseDtos = deas;
		}
	}

	/// <summary>
	/// Model for passing expense criteria to the web service
	/// </summary>
	public class ExpenseCriteria
	{
		/// <summary>
		/// Gets or sets the start date.
		/// </summary>
		/// <value>
		/// The start date.
		/// </value>
		public DateTime StartDate { get; set; }

		/// <summary>
		/// Gets or sets the end date.
		/// </summary>
		/// <value>
		/// The end date.
		/// </value>
		public DateTime EndDate { get; set; }

		/// <summary>
		/// Gets or sets the amount to pull.
		/// </summary>
		/// <value>
		/// The amount to pull.
		/// </value>
		public int AmountToPull { get; set; }

		/// <summary>
		/// Gets or sets the deliminited claim numbers.
		/// </summary>
		/// <value>
		/// The deliminited claim numbers.
		/// </value>
		public string DeliminitedClaimNumbers { get; set; }
	}


	/// <summary>
	/// Wrapper model for displaying items in a way that allows for a universal template to be used on a listViewPage
	/// </summary>
	public class ExpenseDashItem
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has validation errors.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has validation errors; otherwise, <c>false</c>.
		/// </value>
		public bool HasValidationErrors { get; set; }

		/// <summary>
		/// Gets or sets the status of the claim
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public string Status { get; set; }

		/// <summary>
		/// Gets or sets the main text.
		/// </summary>
		/// <value>
		/// The main text.
		/// </value>
		public string MainText { get; set; }

		/// <summary>
		/// Gets or sets the detail text.
		/// </summary>
		/// <value>
		/// The detail text.
		/// </value>
		public string DetailText { get; set; }

		/// <summary>
		/// The original claim model
		/// </summary>
		public object OriginalItem { get; set; }

		/// <summary>
		/// Transforms an "ExpenseClaimDto" object to a "DashItemClaim" object
		/// </summary>
		/// <param name="claimDtos">The claim dtos.</param>
		/// <returns></returns>
		public static List<ExpenseDashItem> ToDashItemList(IEnumerable<ExpenseClaimDto> claimDtos)
		{
			// Each overload projects one item type onto the common list-row shape. OriginalItem
			// keeps the source object, so a page can hand the tapped row back to type-specific
			// handling.
			return claimDtos.Select(c => new ExpenseDashItem
			{
				Id = c.Id,
				Status = c.Status,
				HasValidationErrors = c.HasValidationErrors,
				MainText = c.PurposeOfExpense,
				DetailText = c.FormattedDatesAmountHours,
				OriginalItem = c
			}).ToList();
		}

		/// <summary>
		/// Transforms an "DailyAllowanceExpenseDto" object to a "DashDailyAllowance" object
		/// </summary>
		/// <param name="claimDtos">The claim dtos.</param>
		/// <returns></returns>
		public static List<ExpenseDashItem> ToDashItemList(IEnumerable<DailyAllowanceExpenseDto> claimDtos)
		{
			// For daily allowances, the item's free-text Comments field is used as the row's main
			// text.
			return claimDtos.Select(c => new ExpenseDashItem
			{
				Id = c.Id,
				Status = c.Status,
				HasValidationErrors = c.HasValidationErrors,
				MainText = c.Comments,
				DetailText = c.FormattedDateAmount,
				OriginalItem = c
			}).ToList();
		}

		/// <summary>
		/// Transforms an "RejectClaimDto" object to a "DashRejectClaim" object
		/// </summary>
		/// <param name="rejectDtos">The claim dtos.</param>
		/// <returns></returns>
		public static List<ExpenseDashItem> ToDashItemList(IEnumerable<RejectClaimDto> rejectDtos)
		{
			// Reject, reject-item and amount-edit rows have no validation state, so
			// HasValidationErrors is always false for them.
			return rejectDtos.Select(rc => new ExpenseDashItem
			{
				Id = rc.Id,
				Status = rc.Status,
				HasValidationErrors = false,  // N/A for this type
				MainText = rc.FormattedClaimNumExpenseType,
				DetailText = rc.FormattedDatesAmount,
				OriginalItem = rc
			}).ToList();
		}

		/// <summary>
		/// Transforms an "RejectItemDto" object to a "DashRejectItem" object
		/// </summary>
		/// <param name="itemDtos">The claim dtos.</param>
		/// <returns></returns>
		public static List<ExpenseDashItem> ToDashItemList(IEnumerable<RejectItemDto> itemDtos)
		{
			return itemDtos.Select(ri => new ExpenseDashItem
			{
				Id = ri.Id,
				Status = ri.Status,
				HasValidationErrors = false,  // N/A for this type
				MainText = ri.FormattedClaimNumExpenseType,
				DetailText = ri.FormattedDatesAmount,
				OriginalItem = ri
			}).ToList();
		}

		/// <summary>
		/// Transforms an "AmountEditItemDto" object to a "DashAmountEdit" object
		/// </summary>
		/// <param name="amountDtos">The claim dtos.</param>
		/// <returns></returns>
		public static List<ExpenseDashItem> ToDashItemList(IEnumerable<AmountEditItemDto> amountDtos)
		{
			return amountDtos.Select(a => new ExpenseDashItem
			{
				Id = a.Id,
				Status = a.Status,
				HasValidationErrors = false,  // N/A for this type
				MainText = a.FormattedClaimNumExpenseType,
				DetailText = a.FormattedDatesAmount,
				OriginalItem = a
			}).ToList();
		}
	}

	/// <summary>
	/// Expense file request DTO object, for returning file references from the web service
	/// </summary>
	public class ExpenseFileRequestDto : ExpenseFileRequest
	{
		/// <summary>
		/// Gets or sets the type of the file.
		/// </summary>
		/// <value>
		/// The type of the file.
		/// </value>
		public DocumentTypes.Types FileType { get; set; }

		/// <summary>
		/// -1 marks "no file number". These fields must be reset here because a plain int would
		/// otherwise default to 0, which could be read as a real file number.
		/// </summary>
		public ExpenseFileRequestDto()
		{
			// reset these values to negative one, which is the signal value for a null FileNumber value
			BusinessMealReceiptNumber = -1;
			BusinessMealPreapprovalImageNumber = -1;
			BusinessMealAttachedDocNumber = -1;
			OtherAttachedDocNumber = -1;
			OtherReceiptNumber = -1;
		}
	}

	/// <summary>
	/// Model for transferring profile data for Expense Claims; including edits
	/// </summary>
	public class ExpenseProfile
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[PrimaryKey, AutoIncrement, JsonIgnore]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the first name.
		/// </summary>
		/// <value>
		/// The first name.
		/// </value>
		public string FirstName { get; set; }

		/// <summary>
		/// Gets or sets the middle initial.
		/// </summary>
		/// <value>
		/// The middle initial.
		/// </value>
		public string MiddleInitial { get; set; }

		/// <summary>
		/// Gets or sets the last name.
		/// </summary>
		/// <value>
		/// The last name.
		/// </value>
		public string LastName { get; set; }

		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		/// <value>
		/// The address.
		/// </value>
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets the city.
		/// </summary>
		/// <value>
		/// The city.
		/// </value>
		public string City { get; set; }

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>
		/// The state.
		/// </value>
		public string State { get; set; }

		/// <summary>
		/// Gets or sets the zip code.
		/// </summary>
		/// <value>
		/// The zip code.
		/// </value>
		public string ZipCode { get; set; }

		/// <summary>
		/// Gets or sets the bid status.
		/// </summary>
		/// <value>
		/// The bid status.
		/// </value>
		public string BidStatus { get; set; }

		/// <summary>
		/// Gets or sets the email address.
		/// </summary>
		/// <value>
		/// The email address.
		/// </value>
		public string EmailAddress { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [new address].
		/// </summary>
		/// <value>
		///   <c>true</c> if [new address]; otherwise, <c>false</c>.
		/// </value>
		public bool NewAddress { get; set; }

		public ExpenseProfile() { }

		/// <summary>
		/// Builds a profile from remote account data. With no current profile, missing values
		/// become empty strings. With a current profile, only the blank remote fields fall back to
		/// the stored values. NewAddress is always true. Throws if userInfo or its Addresses
		/// collection is null.
		/// </summary>
		public static ExpenseProfile TransformExpenseProfileUserInfo(UserProfile userInfo, ExpenseProfile currentProfile = null)
		{
			ExpenseProfile profile;

			// Default to using the first address in the collection for the primary address
			if (currentProfile == null)
			{
				// A missing bid status defaults to "///" here. The merge branch falls back to the
				// stored bid status instead.
				profile = new ExpenseProfile
				{
					FirstName = userInfo.FirstName ?? string.Empty,
					MiddleInitial = string.IsNullOrEmpty(userInfo.MiddleName) ? string.Empty : userInfo.MiddleName.Substring(0, 1),
					LastName = userInfo.LastName ?? string.Empty,
					BidStatus = userInfo.BidStatus ?? "///",
					EmailAddress = userInfo.Email1 ?? string.Empty,
					NewAddress = true
				};
				// if the address collection is empty, set default values to be empty strings
				if (userInfo.Addresses.Count < 1)
				{
					profile.Address = string.Empty;
					profile.City = string.Empty;
					profile.State = string.Empty;
					profile.ZipCode = string.Empty;
				}
				// otherwise, fill in the values
				else
				{
					// A non-empty collection can still hold a null first entry. In that case every
					// address field is set to "Unknown" rather than empty.
					var firstAddress = userInfo.Addresses.FirstOrDefault();
					if (firstAddress == null)
					{
						profile.Address = "Unknown";
						profile.City = "Unknown";
						profile.State = "Unknown";
						profile.ZipCode = "Unknown";
					}
					else
					{
						// Joins Address1 and Address2 with one space only when both are present,
						// e.g. "12 Main St" + "Apt 4" gives "12 Main St Apt 4". When only one part
						// is present, that part is used alone.
						profile.Address = $"{(firstAddress.Address1 ?? string.Empty)}{
							(string.IsNullOrEmpty(firstAddress.Address2) ? string.Empty : string.IsNullOrEmpty(firstAddress.Address1) ? firstAddress.Address2 : $" {firstAddress.Address2}")}";
						profile.City = firstAddress.City ?? string.Empty;
						profile.State = firstAddress.State ?? string.Empty;
						profile.ZipCode = firstAddress.Zipcode ?? string.Empty;
					}
				}
			}

			// otherwise, use the current profile values as defaults for any blank fields coming from the remote service
			else
			{
				profile = new ExpenseProfile
				{
					FirstName = string.IsNullOrEmpty(userInfo.FirstName) ? currentProfile.FirstName : userInfo.FirstName,
					MiddleInitial = string.IsNullOrEmpty(userInfo.MiddleName) ? currentProfile.MiddleInitial : userInfo.MiddleName.Substring(0, 1),
					LastName = string.IsNullOrEmpty(userInfo.LastName) ? currentProfile.LastName : userInfo.LastName,
					BidStatus = string.IsNullOrEmpty(userInfo.BidStatus) ? currentProfile.BidStatus : userInfo.BidStatus,
					EmailAddress = string.IsNullOrEmpty(userInfo.Email1) ? currentProfile.EmailAddress : userInfo.Email1,
					NewAddress = true
				};
				// if the address collection is empty, keep the existing values
				if (userInfo.Addresses.Count < 1)
				{
					profile.Address = currentProfile.Address;
					profile.City = currentProfile.City;
					profile.State = currentProfile.State;
					profile.ZipCode = currentProfile.ZipCode;
				}
				// otherwise, fill in the values
				else
				{
					var firstAddress = userInfo.Addresses.FirstOrDefault();
					if (firstAddress == null)
					{
						profile.Address = "Unknown";
						profile.City = "Unknown";
						profile.State = "Unknown";
						profile.ZipCode = "Unknown";
					}
					else
					{
						// A blank remote Address1 keeps the whole stored address line, even if
						// Address2 is present.
						if (string.IsNullOrEmpty(firstAddress.Address1))
						{
							profile.Address = currentProfile.Address;
						}
						else
						{
							profile.Address = $"{(firstAddress.Address1 ?? string.Empty)}{
								(string.IsNullOrEmpty(firstAddress.Address2) ? string.Empty : string.IsNullOrEmpty(firstAddress.Address1) ? firstAddress.Address2 : $" {firstAddress.Address2}")}";
						}
						// Each address field falls back to the stored value on its own, so the
						// result can mix remote and stored parts.
						profile.City = string.IsNullOrEmpty(firstAddress.City) ? currentProfile.City : firstAddress.City;
						profile.State = string.IsNullOrEmpty(firstAddress.State) ? currentProfile.State : firstAddress.State;
						profile.ZipCode = string.IsNullOrEmpty(firstAddress.Zipcode) ? currentProfile.ZipCode : firstAddress.Zipcode;
					}
				}
			}

			return profile;
		}

		/// <summary>
		/// Determines whether the profile is null or incomplete.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <returns></returns>
		public static bool ProfileIsNullOrIncomplete(ExpenseProfile profile)
		{
			// A null profile counts as incomplete, because the null-conditional makes the first
			// check true and the remaining checks never run. MiddleInitial and BidStatus are not
			// required.
			return string.IsNullOrWhiteSpace(profile?.FirstName) || string.IsNullOrWhiteSpace(profile.LastName) ||
				   string.IsNullOrWhiteSpace(profile.Address) || string.IsNullOrWhiteSpace(profile.City) ||
				   string.IsNullOrWhiteSpace(profile.State) || string.IsNullOrWhiteSpace(profile.ZipCode) ||
				   string.IsNullOrWhiteSpace(profile.EmailAddress);
		}

		/// <summary>
		/// Gets the full name.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <returns></returns>
		public static string GetFullName(ExpenseProfile profile)
		{
			// Each non-empty name part is lower-cased and then capitalized, so "JOHN Q SMITH"
			// becomes "John Q Smith". Empty parts are skipped, so no double spaces appear. A null
			// profile returns null, not an empty string.
			if (profile != null)
			{
				var listOfNames = new List<string>();
				if (!string.IsNullOrEmpty(profile.FirstName)) listOfNames.Add(StringHelpers.ToUppercaseFirst(profile.FirstName.ToLowerInvariant()));
				if (!string.IsNullOrEmpty(profile.MiddleInitial)) listOfNames.Add(StringHelpers.ToUppercaseFirst(profile.MiddleInitial.ToLowerInvariant()));
				if (!string.IsNullOrEmpty(profile.LastName)) listOfNames.Add(StringHelpers.ToUppercaseFirst(profile.LastName.ToLowerInvariant()));
				return string.Join(" ", listOfNames);
			}
			return null;
		}
	}

	/// <summary>
	/// Model representing an image's local storage name and/or error message
	/// </summary>
	public class ImageReturn
	{
		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		/// <value>
		/// The error.
		/// </value>
		public string Error { get; set; }

		/// <summary>
		/// Gets or sets the name of the image.
		/// </summary>
		/// <value>
		/// The name of the image.
		/// </value>
		public string ImageName { get; set; }
	}

	/// <summary>
	/// Model representing a listView document
	/// </summary>
	public class ListViewDocument
	{
		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the image source.
		/// </summary>
		/// <value>
		/// The image source.
		/// </value>
		public Xamarin.Forms.ImageSource ImageSource { get; set; }

		/// <summary>
		/// Gets or sets the type of the document.
		/// </summary>
		/// <value>
		/// The type of the document.
		/// </value>
		public DocumentTypes.Types DocType { get; set; }
	}

	/// <summary>
	/// Model representing a cost center, which can specified when entering expenses
	/// </summary>
	/// <seealso cref="BaseClaimGroup" />
	public class OtherCostCenter : BaseClaimGroup
	{
		public OtherCostCenter()
		{
			// Every instance starts in group 1008 unless an initializer overrides it. The PBS
			// center keeps 1008, while the officer entries set group 1.
			GroupId = 1008;
		}

		/// <summary>
		/// Retrieves a default "PBS Instructors" standard "OtherCostCenter" model
		/// </summary>
		/// <returns></returns>
		public static OtherCostCenter GetPbsCostCenter()
		{
			return new OtherCostCenter
			{
				Id = "1222",
				Name = "PBS Instructors",
				Type = ClaimGroupSource.DalvinorCalendarDetail
			};
		}

		/// <summary>
		/// Retrieves a collection of default standard "OtherCostCenter" models, that can be used to build ui choices
		/// </summary>
		/// <returns></returns>
		public static List<OtherCostCenter> GetDefaultOtherCostCenters()
		{
			// Fixed default choices. The PBS center comes first, followed by the three officer
			// cost centers.
			return new List<OtherCostCenter>
			{
				GetPbsCostCenter(),
				new OtherCostCenter { Id = "106", Name = "President", Type = ClaimGroupSource.Special, GroupId = 1 },
				new OtherCostCenter { Id = "105", Name = "Vice President", Type = ClaimGroupSource.Special, GroupId = 1 },
				new OtherCostCenter { Id = "107", Name = "Secretary-Treasurer", Type = ClaimGroupSource.Special, GroupId = 1 }
			};
		}
	}

	/// <summary>
	/// "Other" expense type DTO for communicating with the remote service
	/// </summary>
	public class OtherExpenseDto : OtherExpense,
		Interfaces.Model_Interfaces.IExpenseType
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[JsonIgnore, PrimaryKey, AutoIncrement]
		public override int Id { get; set; }

		/// <summary>
		/// Gets or sets the expense claim identifier.
		/// </summary>
		/// <value>
		/// The expense claim identifier.
		/// </value>
		[JsonIgnore, Indexed]
		public override int ExpenseClaimId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance has validation errors.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has validation errors; otherwise, <c>false</c>.
		/// </value>
		[JsonIgnore]
		public bool HasValidationErrors { get; set; }

		/// <summary>
		/// Gets the formatted date.
		/// </summary>
		/// <value>
		/// The formatted date.
		/// </value>
		[JsonIgnore, Ignore]
		public string HistoricalFormattedDate => $"{StartDate.Date.ToString(ConstantFormats.HistoricalDateTimeFormat)}{(MultipleDays ? $" to {EndDate.Date.ToString(ConstantFormats.HistoricalDateTimeFormat)}" : string.Empty)}";

		/// <summary>
		/// Gets the type of the expense.
		/// </summary>
		/// <value>
		/// The type of the expense.
		/// </value>
		[Ignore]
		public int ExpenseType { get { return ExpenseTypes.OtherExpense; } }

		/// <summary>
		/// Gets the main text.
		/// </summary>
		/// <value>
		/// The main text.
		/// </value>
		[JsonIgnore, Ignore]
		public string MainText
		{
			// This getter replaces a null Type with an empty string as a side effect, which
			// changes the stored value.
			get
			{
				if (Type == null) Type = string.Empty;
				// Formats as "$25.00 | Parking/Tolls". When Type is empty, the amount appears
				// alone. On phones a Type longer than 15 characters is cut to 15 characters plus
				// "...".
				return
					$"{OtherExpenseAmount:C}{(Type.Length < 1 ? string.Empty : $" | {(App.IsPhone && Type.Length > 15 ? Type.Substring(0, 15) + "..." : Type)}")}";
			}
		}

		/// <summary>
		/// Gets the detail text.
		/// </summary>
		/// <value>
		/// The detail text.
		/// </value>
		[JsonIgnore, Ignore]
		public string DetailText
		{
			get
			{
				// An unset StartDate yields null, not empty text. A single-day item uses the long
				// month name; a multi-day item uses abbreviated months for both ends.
				if (StartDate <= DateTime.MinValue)
					return null;
				return !MultipleDays
					? $"{StartDate.Date:MMMM d, yyyy}"
					: $"{StartDate.Date:MMM d, yyyy} to {EndDate.Date:MMM d, yyyy}";
			}
		}

		/// <summary>
		/// Gets or sets the expense claim.
		/// </summary>
		/// <value>
		/// The expense claim.
		/// </value>
		[JsonIgnore, Ignore]
		public override ExpenseClaim ExpenseClaim { get; set; }

		#region "IExpenseType" interface members

		/// <summary>
		/// Gets or sets the employee unique identifier.
		/// </summary>
		/// <value>
		/// The employee identifier.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.EmployeeId
		{
			// Explicit interface members forward to the inherited properties, so reads and writes
			// through IExpenseType change this object's own values.
			get { return EmployeeId; }
			set { EmployeeId = value; }
		}

		/// <summary>
		/// Gets or sets the line item rejection comment.
		/// </summary>
		/// <value>
		/// The line item rejection comment.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.LineItemRejectionComment
		{
			get { return LineItemRejectionComment; }
			set { LineItemRejectionComment = value; }
		}

		/// <summary>
		/// Gets or sets the line item amount edit comment.
		/// </summary>
		/// <value>
		/// The line item amount edit comment.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.LineItemAmountEditComment
		{
			get { return LineItemAmountEditComment; }
			set { LineItemAmountEditComment = value; }
		}

		/// <summary>
		/// Gets or sets the line item approver comment.
		/// </summary>
		/// <value>
		/// The line item approver comment.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.LineItemApproverComment
		{
			get { return LineItemApproverComment; }
			set { LineItemApproverComment = value; }
		}

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.Status
		{
			get { return Status; }
			set { Status = value; }
		}

		/// <summary>
		/// Gets or sets the duplicate entry comment.
		/// </summary>
		/// <value>
		/// The duplicate entry comment.
		/// </value>
		string Interfaces.Model_Interfaces.IExpenseType.DuplicateEntryComment
		{
			get { return DuplicateEntryComment; }
			set { DuplicateEntryComment = value; }
		}

		#endregion  // End of "IExpenseType" interface members
	}

	/// <summary>
	/// Data transfer object for retrieving expense types for "Other" expenses
	/// </summary>
	public class OtherExpenseTypeDto : OtherExpenseType
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
		/// </value>
		[JsonIgnore, Ignore]
		public bool IsSelected { get; set; }

		/// <summary>
		/// Retrieves a collection of default standard "OtherExpenseType" models, that can be used to build ui choices
		/// </summary>
		/// <returns></returns>
		public static List<OtherExpenseTypeDto> GetDefaultOtherExpenseTypeList()
		{
			// Fixed default list. Ids skip 2 and 5, so code must not treat Id as a list index.
			return new List<OtherExpenseTypeDto>
			{
				new OtherExpenseTypeDto{Id =1, OtherExpenseTypeCode ="62010", Name = "Airfare"},
				new OtherExpenseTypeDto{Id = 3, OtherExpenseTypeCode ="62110", Name = "Copies"},
				new OtherExpenseTypeDto{Id = 4, OtherExpenseTypeCode ="62020", Name = "Hotel"},
				new OtherExpenseTypeDto{Id = 6, OtherExpenseTypeCode ="64020", Name = "Meetings-Meals"},
				new OtherExpenseTypeDto{Id = 7, OtherExpenseTypeCode ="64090", Name = "Meetings-Other"},
				new OtherExpenseTypeDto{Id = 8, OtherExpenseTypeCode ="64010", Name = "Meetings-Room Rental"},
				new OtherExpenseTypeDto{Id = 9, OtherExpenseTypeCode ="62190", Name = "Other/Misc"},
				new OtherExpenseTypeDto{Id = 10, OtherExpenseTypeCode ="62080", Name = "Parking/Tolls"},
				new OtherExpenseTypeDto{Id = 11, OtherExpenseTypeCode ="62120", Name = "Postage"},
				new OtherExpenseTypeDto{Id = 12, OtherExpenseTypeCode ="64120", Name = "Seminar/Conference Fees"},
				new OtherExpenseTypeDto{Id = 13, OtherExpenseTypeCode ="62140", Name = "Supplies-Computer/Office"},
				new OtherExpenseTypeDto{Id = 14, OtherExpenseTypeCode ="62070", Name = "Taxi/Rental Car/Fuel"},
				new OtherExpenseTypeDto{Id = 15, OtherExpenseTypeCode ="63115", Name = "Housing Allowance"},
				new OtherExpenseTypeDto{Id = 16, OtherExpenseTypeCode ="62060", Name = "Communications"},
				new OtherExpenseTypeDto{Id = 17, OtherExpenseTypeCode ="14010", Name = "Cash Advances"},
				new OtherExpenseTypeDto{Id = 18, OtherExpenseTypeCode ="73210", Name = "Training Expense"}
			};
		}
	}
	/// <summary>
	/// Class representing an expense claim consists of details related to the submission of the expense ie. reject reason, amount etc.
	/// </summary>
	/// <seealso cref="RejectClaim" />
	public class RejectClaimDto : RejectClaim
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[JsonIgnore, PrimaryKey, AutoIncrement]
		public override int Id { get; set; }

		/// <summary>
		/// The cash advance event a rejected header without a claim number belongs to.
		/// </summary>
		public int EventId { get; set; }

		/// <summary>
		/// Gets the claim number formatetd with expense type.
		/// </summary>
		/// <value>
		/// The formatted claim number exepnse type.
		/// </value>
		[JsonIgnore, Ignore]
		public string FormattedClaimNumExpenseType => $"Expense Claim {ExpenseClaimNum}";

		/// <summary>
		/// Gets the formatted dates amount.
		/// </summary>
		/// <value>
		/// The formatted dates amount.
		/// </value>
		[JsonIgnore, Ignore]
		public string FormattedDatesAmount
		{
			get
			{
				// An end date that is null or MinValue is treated as a single-day item, and only
				// the start date is shown.
				return EndDate != null && EndDate != DateTime.MinValue
					? $"{StartDate.Date:MMM d, yyyy} to {EndDate.Value.Date:MMM d, yyyy} | {Amount:C}"
					: $"{StartDate.Date:MMM d, yyyy} | {Amount:C}";
			}
		}
	}

	/// <summary>
	/// Class representing an expense claim consists of details related to the submission of the expense ie. reject reason, amount etc.
	/// </summary>
	/// <seealso cref="RejectItem" />
	public class RejectItemDto : RejectItem
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		[JsonIgnore, PrimaryKey, AutoIncrement]
		public override int Id { get; set; }

		/// <summary>
		/// Gets the claim number formatetd with expense type.
		/// </summary>
		/// <value>
		/// The formatted claim number exepnse type.
		/// </value>
		[JsonIgnore, Ignore]
		public string FormattedClaimNumExpenseType => $"{(App.IsPhone ? string.Empty : "Expense Claim ")}{ExpenseClaimNum} | {ExpenseType}";

		/// <summary>
		/// Gets the formatted dates amount.
		/// </summary>
		/// <value>
		/// The formatted dates amount.
		/// </value>
		[JsonIgnore, Ignore]
		public string FormattedDatesAmount
		{
			get
			{
				// Follows the same single-day rule as RejectClaimDto. On phones the "Expense Claim
				// " prefix is dropped from the main text.
				return EndDate != null && EndDate != DateTime.MinValue
					? $"{StartDate.Date:MMM d, yyyy} to {EndDate.Value.Date:MMM d, yyyy} | {Amount:C}"
					: $"{StartDate.Date:MMM d, yyyy} | {Amount:C}";
			}
		}
	}

	/// <summary>
	/// Expense model for submissions
	/// </summary>
	/// <seealso cref="ExpenseProfile" />
	public class SubmitterProfile : ExpenseProfile
	{
		/// <summary>
		/// Gets or sets the employee number.
		/// </summary>
		/// <value>
		/// The employee number.
		/// </value>
		public string EmployeeNumber { get; set; }

		/// <summary>
		/// Parameterless constructor needed for deserialization. All profile fields are inherited
		/// from ExpenseProfile.
		/// </summary>
		public SubmitterProfile() { }
	}
}

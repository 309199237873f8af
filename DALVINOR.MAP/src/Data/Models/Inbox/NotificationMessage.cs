/*
 * Inbox message model that SQLite stores by MsgID and that the UI binds to through
 * ObservableObject change notifications. Each constructor copies a server message (NotificationDto
 * or InboxNotificationInfo), converts its creation time to local time and writes the state flags
 * straight into backing fields. It then derives the avatar, the hyperlink button text and a
 * first-line preview from the member's subscriptions and the message body. The display time string
 * is recalculated from the clock on every read. The state flags raise PropertyChanged only when
 * their value actually changes.
 */
using System;
using System.Collections.Generic;
using DALVINOR.MAP.NotificationManager.Client;
using SQLite;
using Newtonsoft.Json;
using Xamarin.Forms;
using DALVINOR.MAP.Helpers;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.ObjectModel;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationMessage : ObservableObject
    {
        [PrimaryKey]
        public long MsgID { get; set; }
        public DateTime LastUpdated { get; set; }
        public string MemberID { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime MobileReceivedDateTime { get; set; }
        public string MsgFrom { get; set; }
        public string Subject { get; set; }
        public string MsgBody { get; set; }
        public bool MobileReceived { get; set; }
        public string Priority { get; set; }
        public bool IsDismissed { get; set; }

        /// <summary>
        /// The constructors assign these fields directly, so building a message raises no
        /// PropertyChanged events.
        /// </summary>
        private bool _isSelected;
        private bool _isFlagged;
        private bool _isDeleted;
        private bool _messageRead;
        private bool _pendingUndeletion;

        /// <summary>
        /// Like the other flag properties below, this one notifies only on a real change, so
        /// assigning the current value does not refresh bindings.
        /// </summary>
        public bool PendingUndeletion
        {
            get => _pendingUndeletion;
            set
            {
                if (_pendingUndeletion != value)
                {
                    _pendingUndeletion = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsFlagged
        {
            get => _isFlagged;
            set
            {
                if (_isFlagged != value)
                {
                    _isFlagged = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsDeleted
        {
            get => _isDeleted;
            set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Neither constructor sets this, so it keeps the enum's default value until it is
        /// assigned.
        /// </summary>
        private NotificationMessageSourceType _sourceType;
        public NotificationMessageSourceType SourceType
        {
            get => _sourceType;
            set => SetProperty(ref _sourceType, value);
        }

        /// <summary>
        /// The backing fields _future1 and _future2 are declared further down, next to the
        /// date-string helper.
        /// </summary>
        public bool Future1
        {
            get => _future1;
            set
            {
                if (_future1 != value)
                {
                    _future1 = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Future2
        {
            get => _future2;
            set
            {
                if (_future2 != value)
                {
                    _future2 = value;
                    OnPropertyChanged();
                }
            }
        }


        public bool MessageRead
        {
            get => _messageRead;
            set
            {
                if (_messageRead != value)
                {
                    _messageRead = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if(_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set by SetAdditionalNotificationMessageProperties. It stays false for messages whose
        /// Subject is "RDR".
        /// </summary>
        public bool HasHyperlinks { get; set; }
        public string HyperlinkButtonText { get; set; } = string.Empty;
        public string AvatarFirstCharacter { get; set; }
        /// <summary>
        /// Both constructors replace this default with gray, and then with a matching category
        /// color, unless the Subject is "RDR".
        /// </summary>
        public string AvatarViewColor { get; set; } = defaultAvatarColor;
        /// <summary>
        /// The constructors and ClearModifiedFlag only ever set this to false. Any code that sets
        /// it to true lives elsewhere.
        /// </summary>
        public bool IsModified { get; set; }
        public string MsgBodyFirstLine { get; set; } = string.Empty;
        /// <summary>
        /// Recomputed from the current clock on each read. No PropertyChanged is raised for it, so
        /// a bound label keeps its text after midnight until it is read again.
        /// </summary>
        public string CreateDateTimeString { get => SetCreateDateTimeString(); }

        public int SubCategoryId { get; set; }
        public const string defaultAvatarColor = "#273783";

        public NotificationMessage() { }
        /// <summary>
        /// Throws ArgumentException when msg or memberSubs fails the check. If both fail, the
        /// message and parameter name refer to msg.
        /// </summary>
        public NotificationMessage(NotificationDto msg, List<MemberSubscription> memberSubs)
        {
            if (msg == null || memberSubs.IsNullOrEmpty())
            {
                throw new ArgumentException($"{nameof(NotificationMessage)} received a null parameter of type {(msg == null ? typeof(NotificationDto) : typeof(List<MemberSubscription>))}", msg == null ? nameof(msg) : nameof(memberSubs));
            }

            MsgID = msg.MsgID;
            LastUpdated = msg.LastUpdated ;
            MemberID = msg.MemberID;
            Category = msg.Category;
            SubCategory = msg.SubCategory;
            // ToLocalTime treats an Unspecified or Utc value as UTC and leaves a Local value
            // unchanged. LastUpdated and MobileReceivedDateTime, by contrast, are copied without
            // conversion.
            CreateDateTime = msg.CreateDateTime.ToLocalTime();
            MobileReceived = msg.MobileReceived;
            MobileReceivedDateTime = msg.MobileReceivedDateTime;
            _messageRead = msg.MessageRead;
            _isDeleted = msg.IsDeleted;
            _isFlagged = msg.IsFlagged;
            MsgFrom = msg.MsgFrom;
            Subject = msg.Subject;
            MsgBody = msg.MsgBody;
            HasHyperlinks = false;
            HyperlinkButtonText = string.Empty;
            IsModified = false;
            Priority = msg.Priority;
            IsDismissed = false;

            SetAdditionalNotificationMessageProperties(memberSubs);
        }

        /// <summary>
        /// Unlike the NotificationDto constructor, this one takes LastUpdated from the unconverted
        /// creation time. It leaves MobileReceivedDateTime at its default and the flagged state
        /// false.
        /// </summary>
        public NotificationMessage(InboxNotificationInfo msg, List<MemberSubscription> memberSubs)
        {
            if (msg == null || memberSubs.IsNullOrEmpty())
            {
                throw new ArgumentException($"{nameof(NotificationMessage)} received a null parameter of type {(msg == null ? typeof(InboxNotificationInfo) : typeof(List<MemberSubscription>))}", msg == null ? nameof(msg) : nameof(memberSubs));
            }

            MsgID = msg.MsgID;
            MemberID = msg.MemberId;
            LastUpdated = msg.CreateDateTime;
            Category = msg.Category;
            SubCategory = msg.SubCategory;
            CreateDateTime = msg.CreateDateTime.ToLocalTime();
            MobileReceived = false;
            _messageRead = false;
            _isDeleted = false;
            MsgFrom = msg.MsgFrom;
            Subject = msg.Subject;
            MsgBody = msg.MsgBody;
            HasHyperlinks = false;
            HyperlinkButtonText = string.Empty;
            IsModified = false;
            Priority = msg.Priority;
            IsDismissed = false;

            SetAdditionalNotificationMessageProperties(memberSubs);
        }

        public void ClearModifiedFlag() 
        { 
            IsModified = false;
        }

        /// <summary>
        /// For Subject "RDR" it returns at once, leaving the avatar character null, the default
        /// color, no link text and an empty first line. Otherwise it starts from the "ERR"
        /// placeholder and gray. The ForEach loop does not stop at the first match, so the last
        /// subscription whose Category matches sets the color and icon.
        /// </summary>
        private void SetAdditionalNotificationMessageProperties(List<MemberSubscription> memberSubscriptions)
        {
            if (Subject == "RDR")
                return;

            AvatarFirstCharacter = "ERR";
            AvatarViewColor = "#808080";

            memberSubscriptions.ForEach(sub =>
            {
                if (Category == sub.Category)
                {
                    AvatarViewColor = sub.CategoryColor;
                    AvatarFirstCharacter = sub.CategoryIcon;
                }
            });

            var hyperlinkCount = SharedNotificationHelper.GetHyperlinkCount(MsgBody);
            HasHyperlinks = hyperlinkCount > 0;
            // A count of 1 gives "Visit Link", 3 gives "Contains 3 Links", and 0 gives "Contains 0
            // Links" while HasHyperlinks is false.
            HyperlinkButtonText = hyperlinkCount == 1 ? "Visit Link" : $"Contains {hyperlinkCount} Links";

            MsgBodyFirstLine = ResolveMessageBodyFirstLine();
        }

        private bool _future1;
        private bool _future2;
        private bool _future3;

        /// <summary>
        /// Picks a format by how recent CreateDateTime is. Today gives the short time ("t"), and
        /// the day before gives "Yesterday". Dates from the start of this week, or from the week
        /// before it, show the weekday and time. Anything older, or any future date, shows the
        /// short date. Example: on a Wednesday, lastWeek is the Sunday three days back and
        /// twoWeeksAgo is ten days back, so a Monday message reads like "Mon 9:05 AM".
        /// </summary>
        private string SetCreateDateTimeString()
        {
            DateTime yesterday, lastWeek, twoWeeksAgo, beginningOfMonth;

            yesterday = DateTime.Today.AddDays(-1);
            // DayOfWeek counts Sunday as 0, so this is the most recent Sunday, or today when today
            // is Sunday. In that case the Saturday before is handled by the "Yesterday" check
            // first.
            lastWeek = DateTime.Today.AddDays(- (int)DateTime.Today.DayOfWeek);
            twoWeeksAgo = lastWeek.AddDays(-7);
            beginningOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);


            string output;
            //Was the message today
            if (DateTime.Now.Date.CompareTo(CreateDateTime.Date) == 0)
            {
                output = CreateDateTime.ToString("t");
                return output;
            }
            //If not today... Was the message yesterday?
            if (yesterday.Date.CompareTo(CreateDateTime.Date) == 0)
            {
                return "Yesterday";

            }
            if (lastWeek.Date <= CreateDateTime.Date && yesterday.Date > CreateDateTime.Date) //If not yesterday... was this week?
            {
                output = CreateDateTime.ToString("ddd h:mm tt");
                return output;
            }
            if (twoWeeksAgo.Date <= CreateDateTime.Date && lastWeek.Date > CreateDateTime.Date) //If not yesterday... was last week?
            {
                output = CreateDateTime.ToString("ddd h:mm tt");
                return output;
            }
            // This branch and the fallback below give the same short-date text, so only the
            // earlier branches change the output.
            if (beginningOfMonth.Date <= CreateDateTime.Date && twoWeeksAgo.Date > CreateDateTime.Date) //If not yesterday... was this month?
            {
                output = CreateDateTime.ToString("d");
                return output;
            }

            output = CreateDateTime.ToString("d");
            return output;
        }

        /// <summary>
        /// Parses MsgBody as a JSON wrapper and returns the display text of its first paragraph or
        /// label element. It returns an empty string when no such element exists, or when the JSON
        /// itself is null. Any exception, such as from a body that is not JSON or an element
        /// without a type, is caught and the raw MsgBody is returned instead.
        /// </summary>
        private string ResolveMessageBodyFirstLine()
        {
            try
            {
                var msgBodyWrapper = JsonConvert.DeserializeObject<MsgBodyWrapper>(MsgBody);
                var firstTextElement = msgBodyWrapper?.msgbody.elements.Find(item => item.type.Equals(Constants.MsgBodyElements.paragraph) ||
                                                                                     item.type.Equals(Constants.MsgBodyElements.label));
                return firstTextElement != null
                    ? firstTextElement.display
                    : string.Empty;
            }
            catch
            {
                return MsgBody;
            }
        }
    }
}

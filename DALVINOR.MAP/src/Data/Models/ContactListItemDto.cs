/*
 * Defines the contact record that sqlite-net stores as a table row and Json.NET reads and writes,
 * together with static builders for three built-in lists and two converters from server
 * ContactListItem records. The builders return fresh lists on each call: six hotlines, three
 * national officers and the domicile officers grouped by city. Each converter first builds the
 * name, plus the group for domicile records, on a new object. It then hands that object to
 * GetContactsPhonesEmails, which fills the five labelled phone slots and at most one email and
 * returns the same object. The converters keep no state between calls, so they can run once per
 * server record in any order.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;
using DALVINOR.MAP.Helpers;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// Contact row used both as a SQLite table row and as a JSON payload. The three JsonIgnore
    /// members and Id exist only on the device.
    /// </summary>
    public class ContactListItemDto
    {
        /// <summary>
        /// The key is assigned by SQLite on insert, so it never travels in JSON and two lists built
        /// in memory all start at 0.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int Id { get; set; }

        /// <summary>
        /// Roles is never set by the built-in lists or by the converters below.
        /// </summary>
        public string Roles { get; set; }

        /// <summary>
        /// Holds the full display text of the entry. The converters build it as Title, a space,
        /// then DisplayName, and leave it empty when either part is missing. The built-in lists
        /// write rank and office into it directly. In the hotline list one entry holds a whole
        /// sentence here and sets nothing else, so its Phone and StyleId stay null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Main number. The converters blank any Phn slot whose raw value equals this, so the same
        /// number is not listed twice.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Only one of Email, Email1, Email2 and Email3 is filled by the converters: the first
        /// non-empty source, in that order.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Holds a member's personal address. The converters fill it only when OfficialEmail is
        /// null or empty, so a converted record that has an official address keeps Email1 null even
        /// if the server sent one. The national and hotline lists never set it, so it is null
        /// there.
        /// </summary>
        public string Email1 { get; set; }

        /// <summary>
        /// The converters fill this only when OfficialEmail and Email1 are both null or empty. All
        /// but one default domicile entry set it to an empty string, and the national and hotline
        /// entries leave it null, so a view testing it should treat null and empty alike.
        /// </summary>
        public string Email2 { get; set; }

        /// <summary>
        /// The last fallback: the converters fill it only when OfficialEmail, Email1 and Email2 are
        /// all null or empty. A record with none of the four leaves all four email properties of
        /// the object null. Every default domicile entry sets it to an empty string.
        /// </summary>
        public string Email3 { get; set; }

        /// <summary>
        /// Numbered phone slots pair with the matching Ttl label, e.g. Phn2Ttl "Cell" labels Phn2.
        /// Unused slots are empty strings rather than null.
        /// </summary>
        public string Phn1 { get; set; }
        /// <summary>
        /// After conversion every label holds a string, never null. A label is copied even when its
        /// number is blanked for matching Phone, so a label such as Office can stand beside an
        /// empty slot. In the HQ hotline entry Phn1 holds a second number with no label, paired
        /// with StyleId2.
        /// </summary>
        public string Phn1Ttl { get; set; }
        /// <summary>
        /// Nothing removes a number repeated across slots. The defaults give some officers the same
        /// number under both Home and Cell in Phn1 and Phn2, and the converters compare each slot
        /// only with Phone, never with one another.
        /// </summary>
        public string Phn2 { get; set; }
        /// <summary>
        /// Labels pair with numbers by slot number alone. Nothing checks that a label has a number
        /// or that a number has a label.
        /// </summary>
        public string Phn2Ttl { get; set; }
        /// <summary>
        /// Labels are free text taken as given. Besides Home and Cell, the defaults use Fax, Other
        /// and a toll-free label in the third slot.
        /// </summary>
        public string Phn3 { get; set; }
        public string Phn3Ttl { get; set; }
        /// <summary>
        /// No default entry fills the fourth or fifth slot. They are set to empty strings so that
        /// every default entry has non-null slots, as the converters also produce.
        /// </summary>
        public string Phn4 { get; set; }
        public string Phn4Ttl { get; set; }
        public string Phn5 { get; set; }
        public string Phn5Ttl { get; set; }

        /// <summary>
        /// Section heading used to group contacts. Converted domicile records must produce the same
        /// spelling as the defaults, e.g. "Dallas/Fort Worth".
        /// </summary>
        public string Groups { get; set; }

        /// <summary>
        /// Style key for the button of the main number. It is set only in the hotline list.
        /// </summary>
        [JsonIgnore]
        public string StyleId { get; set; }

        /// <summary>
        /// Style key for a second button. Only the HQ entry, which also carries Phn1, sets it.
        /// </summary>
        [JsonIgnore]
        public string StyleId2 { get; set; }

        /// <summary>
        /// Entries are created with this true in the built-in lists. The domicile converter copies
        /// it from the server record.
        /// </summary>
        [JsonIgnore]
        public bool Display { get; set; }

        /// <summary>
        /// sqlite-net builds objects through a public parameterless constructor when it reads rows,
        /// and Json.NET uses it when deserialising. The static builders rely on it through their
        /// object initialisers.
        /// </summary>
        public ContactListItemDto() { }

        /// <summary>
        /// Hotlines shown under other contacts. Each call builds new objects, so callers can change
        /// them freely.
        /// </summary>
        public static List<ContactListItemDto> GetStaticOtherContactList()
        {
            // The list holds six entries in display order. Five carry a number in Phone, and those
            // five hold the style keys Button_1 to Button_6 between them, the HQ entry taking two.
            // No entry sets Groups or Display, so these objects keep Groups null and Display
            // false.
            return new List<ContactListItemDto>()
            {
                new ContactListItemDto()
                {
                    // Like the other hotlines, this one puts its number in Phone, so a view
                    // reading Phone shows it.
                    Name = "Accident Hotline",
                    Phone = "(555) 010-0001",
                    StyleId = "Button_1"
                },
                new ContactListItemDto()
                {
                    Name = "ASAP Hotline",
                    Phone = "(555) 010-0002",
                    StyleId = "Button_2"
                },
                new ContactListItemDto()
                {
                    Name = "An DALVINOR-recorded voicemail that will stop the clock for crewmembers until a timely, written report can be filed. Please leave your name, employee number, date, flight number, and a brief description of the event."
                },
                new ContactListItemDto()
                {
                    Name = "Fatigue Hotline",
                    Phone = "(555) 010-0003",
                    StyleId = "Button_3"
                },
                new ContactListItemDto()
                {
                    Name = "DALVINOR HQ/Contract Admin",
                    Phone = "(555) 010-0004",
                    Phn1 = "(555) 010-0005",
                    StyleId = "Button_4",
                    StyleId2 = "Button_5"
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Hotline",
                    Phone = "(555) 010-0006",
                    StyleId = "Button_6"
                }
            };
        }

        /// <summary>
        /// Fallback national officers, used when no server list is available. Every entry has the
        /// group "National HQ", the same group the national converter sets.
        /// </summary>
        public static List<ContactListItemDto> GetDefaultNationalList()
        {
            // Phone holds the shared office number. Phn1 to Phn5 hold each officer's own numbers,
            // with all five slots filled so none is null.
            return new List<ContactListItemDto>()
            {
                new ContactListItemDto()
                {
                    // Phone and Phn1 hold the same office number here. The converters would blank
                    // such a slot, so a server copy of this officer would show the number once,
                    // while this default shows it twice. The other two entries share the same
                    // Phone but keep their own numbers in the slots.
                    Name = "President Captain Alex Morgan",
                    Phone = "(555) 010-0007",
                    Email = "President@union.example",
                    Phn1Ttl = "Office",
                    Phn1 = "(555) 010-0007",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Groups = "National HQ",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "VP First Officer Jordan Blake",
                    Phone = "(555) 010-0007",
                    Email = "VP@union.example",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0008",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0009",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Groups = "National HQ",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Sec-Treas Captain Casey Lane",
                    Phone = "(555) 010-0007",
                    Email = "Secretary-Treasurer@union.example",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0010",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Groups = "National HQ",
                    Display = true
                }
            };
        }

        /// <summary>
        /// Fallback local officers, about three per domicile, ordered by group. Group names must
        /// match what ExtractDomicileContactListData produces so that defaults and server data
        /// group alike.
        /// </summary>
        public static List<ContactListItemDto> GetDefaultDomicileList()
        {
            // Entries differ in which email field they use: officers' addresses are in Email,
            // members' personal ones in Email1. Some entries leave Email1 or Email2 unset, so
            // those are null, not empty.
            return new List<ContactListItemDto>()
            {
                new ContactListItemDto()
                {
                    // Entries come in blocks by Groups, in the order Boston, Charlotte, Chicago,
                    // Dallas/Fort Worth, Los Angeles, Miami, New York, Philadelphia, Phoenix,
                    // Saint Louis and Washington. Philadelphia has two entries and every other
                    // group three. No entry sets Phone, as with the domicile converter, so the
                    // numbers live only in the Phn slots.
                    Name = "Chairman Captain Sam Porter",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0011",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "BOS-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Boston",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair First Officer Drew Fuller",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0012",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0012",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "BOS-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Boston",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Lee Harding",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0013",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0014",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member01@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Boston",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Chris Dalton",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0015",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "CLT-Chair@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Charlotte",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chairman Captain Pat Rowe",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0016",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "CLT-Vice@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Charlotte",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Terry Shaw",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0017",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "member02@mail.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Charlotte",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman First Officer Jamie Cole",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0018",
                    Phn2Ttl = "Fax",
                    Phn2 = "(555) 010-0019",
                    Phn3Ttl = "DALVINOR Toll Free",
                    Phn3 = "(555) 010-0020",
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "ORD-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Chicago",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair First Officer Robin Hale",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0021",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "ORD-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Chicago",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Morgan Price",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0022",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member03@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Chicago",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Dana Mercer",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0023",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0024",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "DFW-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Dallas/Fort Worth",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair First Officer K Ellison",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0025",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "DFW-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Dallas/Fort Worth",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Jesse Barton",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0026",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member04@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Dallas/Fort Worth",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Quinn Foster",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0027",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0027",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "LAX-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Los Angeles",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair First Officer Riley Grant",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0028",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0028",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "LAX-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Los Angeles",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Avery Holt",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0029",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0030",
                    Phn3Ttl = "Other",
                    Phn3 = "(555) 010-0031",
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member05@mail.example",
                    Email3 = string.Empty,
                    Groups = "Los Angeles",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Cameron Voss",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0032",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0032",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "MIA-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Miami",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair Captain Taylor Brooks",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0033",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "MIA-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Miami",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Skyler Dunn",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0034",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0035",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member06@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Miami",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Reese Palmer",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0036",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0037",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "LGA-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "New York",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair CA L Parker Whitfield",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0038",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0039",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "LGA-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "New York",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Emerson Tate",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0040",
                    Phn2Ttl = "Fax",
                    Phn2 = "(555) 010-0041",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member07@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "New York",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman First Officer Rowan Ashby",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0042",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "PHL-Chair@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Philadelphia",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair Captain Finley Carver",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0043",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "PHL-Vice@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Philadelphia",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Hayden Locke",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0044",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "PHX-Chair@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Phoenix",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair Captain Blair Sutton",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0045",
                    Phn2Ttl = "Other",
                    Phn2 = "(555) 010-0046",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "PHX-Vice@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Phoenix",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Logan Pierce",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0047",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member08@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Phoenix",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Sage Whitman",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0048",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "STL-Chair@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Saint Louis",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair Captain Kendall Ross",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0049",
                    Phn2Ttl = "Home",
                    Phn2 = "(555) 010-0049",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "STL-Vice@union.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Saint Louis",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards First Officer Peyton Lowe",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0050",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member09@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Saint Louis",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Chairman Captain Harper Quill",
                    Phn1Ttl = "Cell",
                    Phn1 = "(555) 010-0051",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "DCA-Chair@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Washington",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Vice Chair First Officer Elliot Marsh",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0052",
                    Phn2Ttl = "Cell",
                    Phn2 = "(555) 010-0052",
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email = "DCA-Vice@union.example",
                    Email1 = string.Empty,
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Washington",
                    Display = true
                },
                new ContactListItemDto()
                {
                    Name = "Professional Standards Captain Corey Flint",
                    Phn1Ttl = "Home",
                    Phn1 = "(555) 010-0053",
                    Phn2Ttl = string.Empty,
                    Phn2 = string.Empty,
                    Phn3Ttl = string.Empty,
                    Phn3 = string.Empty,
                    Phn4Ttl = string.Empty,
                    Phn4 = string.Empty,
                    Phn5Ttl = string.Empty,
                    Phn5 = string.Empty,
                    Email1 = "member10@mail.example",
                    Email2 = string.Empty,
                    Email3 = string.Empty,
                    Groups = "Washington",
                    Display = true
                }
            };
        }

        /// <summary>
        /// Turns a server record into a national entry. The name is empty unless both DisplayName
        /// and Title are present, e.g. Title "President" plus DisplayName "Alex Morgan" gives
        /// "President Alex Morgan".
        /// </summary>
        public static ContactListItemDto ExtractNationalContactListData(ContactListItem contact)
        {
            // Both parts are coalesced so that the Length checks below can run on a record that
            // lacks either one. The title is used as given; only the name part is trimmed.
            string nameRaw = contact.DisplayName ?? string.Empty;
            // Suffix example: DisplayName "Officer One [12345]" ends in "]", so its last 8
            // characters " [12345]" are cut; with Title "President" the result is "President
            // Officer One". A name shorter than 8 characters that ends in "]" makes Substring
            // throw ArgumentOutOfRangeException.
            string titleRaw = contact.Title ?? string.Empty;

            // A name ending in "]" loses its last 8 characters before trimming, which drops a
            // bracketed suffix of that length.
            string name = (nameRaw.Length == 0 || titleRaw.Length == 0)
                ? string.Empty
                : titleRaw + " " + (nameRaw.EndsWith("]", StringComparison.OrdinalIgnoreCase)
                    ? nameRaw.Substring(0, nameRaw.Length - 8).Trim()
                    : nameRaw.Trim());

            // Phone is formatted here. The Phn slots are compared against the raw value, not this
            // formatted one.
            var contactDto = new ContactListItemDto()
            {
                Name = name,
                Phone = contact.Phone.ToFormattedPhoneNumber(),
                Groups = "National HQ",
                Display = true
            };

            // Shared with the domicile converter so both fill phones and emails by the same rules.
            return GetContactsPhonesEmails(contact, contactDto);
        }

        /// <summary>
        /// Turns a server record into a domicile entry. The name is built the same way as for
        /// national records, and Display comes from the server.
        /// </summary>
        public static ContactListItemDto ExtractDomicileContactListData(ContactListItem contact)
        {
            // The two converters repeat this name logic line for line, so a change to the suffix
            // rule has to be made in both places.
            string nameRaw = contact.DisplayName ?? string.Empty;
            // A DisplayName of exactly 8 characters ending in "]" is cut to nothing while the
            // title is still present, so the name becomes the title followed by a single space.
            string titleRaw = contact.Title ?? string.Empty;

            // Same rule as above: empty unless both parts exist. A trailing "]" drops the last 8
            // characters.
            string name = (nameRaw.Length == 0 || titleRaw.Length == 0)
                ? string.Empty
                : titleRaw + " " + (nameRaw.EndsWith("]", StringComparison.OrdinalIgnoreCase)
                    ? nameRaw.Substring(0, nameRaw.Length - 8).Trim()
                    : nameRaw.Trim());

            // Unlike the national converter, this one never sets Phone, so converted domicile
            // entries keep Phone null and their numbers appear only in the Phn slots. Groups is
            // left unset here and assigned once the category has been rebuilt below.
            var contactDto = new ContactListItemDto()
            {
                Name = name,
                Display = contact.Display
            };

            // Rebuilds Category as capitalised words, e.g. "SAINT LOUIS" gives "Saint Louis".
            // Slashes become spaces first, so "DALLAS/FORT WORTH" gives "Dallas Fort Worth".
            string group = string.Empty;
            // Category must not be null, since Replace is called on it directly. Split on a single
            // space keeps empty pieces, so two spaces in a row, or a slash next to a space,
            // produce an empty word in the loop below.
            string[] groupParsed = contact.Category.Replace("/", " ").Split(' ');
            // Trace for "SAINT LOUIS": group starts empty, so the first pass sets it to "Saint"
            // with no leading space. The second pass sees a non-empty group, adds a space and then
            // "Louis", giving "Saint Louis".
            foreach (string categoryStr in groupParsed)
            {
                // Each word is lower-cased, then has its first letter raised. Words are joined
                // with single spaces.
                group = string.Format("{0}{1}", group.Length > 0 ? group + " " : string.Empty, categoryStr.ToLowerInvariant().ToUppercaseFirst());
            }

            // Puts back the slash removed above so the group matches the default "Dallas/Fort
            // Worth". Category must yield at least three words here.
            if (group.StartsWith("Dallas"))
            {
                // The test is a case-sensitive prefix check that relies on the loop above having
                // already turned "DALLAS" into "Dallas". A Category of only "DALLAS" or
                // "DALLAS/FORT" gives fewer than three pieces, and indexing splitGroup[2] then
                // throws IndexOutOfRangeException.
                string[] splitGroup = group.Split(' ');
                // Keeps only the first three words, e.g. "Dallas Fort Worth" gives "Dallas/Fort
                // Worth".
                group = splitGroup[0] + "/" + splitGroup[1] + " " + splitGroup[2];
            }

            // Groups is set only after the Dallas repair, and GetContactsPhonesEmails never
            // touches it, so this is the entry's final group.
            contactDto.Groups = group;

            // Both converters end by handing off here. The national one has already set Phone and
            // Groups, this one Groups and Display, and the helper adds only phones and email.
            return GetContactsPhonesEmails(contact, contactDto);
        }

        /// <summary>
        /// Copies phone labels and numbers, then one email, into contactDto and returns that same
        /// object. Null source values become empty strings.
        /// </summary>
        private static ContactListItemDto GetContactsPhonesEmails(ContactListItem contact, ContactListItemDto contactDto)
        {
            // Each slot is coalesced but Phone is not, so a null Phone never equals a slot. When
            // both Phone and the slot are null, the comparison sees null against an empty string
            // and passes the empty string to ToFormattedPhoneNumber.
            string phone1 = contact.Phn1 ?? string.Empty;
            // Each label is copied before its number is checked and whatever the result, so the
            // five labels always mirror the server's labels with null turned into an empty string.
            contactDto.Phn1Ttl = contact.Phn1Ttl ?? string.Empty;
            // A slot equal to the raw main Phone is blanked, but its label is still copied. With
            // both empty, the comparison is equal and the slot stays empty.
            contactDto.Phn1 = contact.Phone != phone1 ? phone1.ToFormattedPhoneNumber() : string.Empty;
            // The match is plain string equality on raw values, so formatting counts. With Phone
            // written as bare digits, a slot holding the same digits with parentheses and a dash
            // is kept and formatted, while a slot with exactly the same bare digits becomes empty.
            string phone2 = contact.Phn2 ?? string.Empty;
            contactDto.Phn2Ttl = contact.Phn2Ttl ?? string.Empty;
            contactDto.Phn2 = contact.Phone != phone2 ? phone2.ToFormattedPhoneNumber() : string.Empty;
            // Only numbers that survive the comparison go through ToFormattedPhoneNumber. A
            // blanked slot is the literal empty string, not a formatted value.
            string phone3 = contact.Phn3 ?? string.Empty;
            contactDto.Phn3Ttl = contact.Phn3Ttl ?? string.Empty;
            contactDto.Phn3 = contact.Phone != phone3 ? phone3.ToFormattedPhoneNumber() : string.Empty;
            string phone4 = contact.Phn4 ?? string.Empty;
            contactDto.Phn4Ttl = contact.Phn4Ttl ?? string.Empty;
            contactDto.Phn4 = contact.Phone != phone4 ? phone4.ToFormattedPhoneNumber() : string.Empty;
            // The fifth slot ends the same five-step pattern. Nothing loops over the slots, so
            // another slot would need its own pair of properties and its own block here.
            string phone5 = contact.Phn5 ?? string.Empty;
            contactDto.Phn5Ttl = contact.Phn5Ttl ?? string.Empty;
            contactDto.Phn5 = contact.Phone != phone5 ? phone5.ToFormattedPhoneNumber() : string.Empty;

            // Only the first non-empty address is copied, in priority order. Official first, then
            // Email1, Email2 and Email3. The other email fields stay null.
            if (!string.IsNullOrEmpty(contact.OfficialEmail))
            {
                // OfficialEmail goes into Email, while each other source keeps its own property,
                // so the property that holds the address shows which source it came from. For
                // example, an empty OfficialEmail with Email1 set leaves Email null and fills
                // Email1, which a view that reads only Email will not show.
                contactDto.Email = contact.OfficialEmail;
            }
            else if (!string.IsNullOrEmpty(contact.Email1))
            {
                // IsNullOrEmpty counts a string of spaces as present, so a whitespace-only Email1
                // wins over a real Email2 and stops the chain.
                contactDto.Email1 = contact.Email1;
            }
            else if (!string.IsNullOrEmpty(contact.Email2))
            {
                // Reached only when the two earlier sources are null or empty. Whatever Email3
                // holds is then dropped.
                contactDto.Email2 = contact.Email2;
            }
            else if (!string.IsNullOrEmpty(contact.Email3))
            {
                // If this branch is not taken either, no email property is written and all four
                // stay null on the object, unlike the default lists, which mostly use empty
                // strings.
                contactDto.Email3 = contact.Email3;
            }

            // The helper returns the object it was given rather than a copy, so the converters can
            // pass its result straight back to their callers.
            return contactDto;
        }
    }
}

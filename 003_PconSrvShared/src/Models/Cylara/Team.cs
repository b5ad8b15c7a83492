/*
 * Describes a team lookup response: Root holds ok and error strings plus a list of DataItem, each
 * wrapping member ids and a TeamInfo. Team is empty and has no access modifier, so it is internal
 * to this assembly.
 */
using System.Collections.Generic;

namespace PconSrv.Shared.Models.Cylara
{
    class Team
    {
    }

    public class TeamInfo
    {
        public string? admin { get; set; }
        public string? teamName { get; set; }
        /// <summary>
        /// Elements are the memberless AddressesItem, so any address fields mapped into this list
        /// are not kept.
        /// </summary>
        public List<AddressesItem?> addresses { get; set; }
        public string? phoneNumber { get; set; }
        public string? spokenLanguage { get; set; }
        public string? tax { get; set; }
        public string? companyNumber { get; set; }
        public string? companyCountry { get; set; }
        public string? companyDescription { get; set; }

    }

    public class DataItem
    {
        public List<string> members { get; set; }
        public string? _id { get; set; }
        public TeamInfo teamInfo { get; set; }
        public string? dateTime { get; set; }
        public string? teamIcon { get; set; }
        public string? teamPicture { get; set; }
        public string? teamInitials { get; set; }
        /// <summary>
        /// An int, unlike the other identifier fields here, which are nullable strings.
        /// </summary>
        public int __v { get; set; }
    }

    public class Root
    {
        /// <summary>
        /// A string rather than a bool, so callers compare its text.
        /// </summary>
        public string? ok { get; set; }
        public string? error { get; set; }
        public List<DataItem> data { get; set; }
    }

    /// <summary>
    /// One entry of TeamInfo.addresses; no field of it is read here.
    /// </summary>
    public class AddressesItem
    {
    }
}

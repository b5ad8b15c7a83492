/*
 * Plain data holders for an outgoing email. LmEmail carries the registration it concerns, its
 * addressing and its text, plus a list of Attachment entries that each pair a display name with a
 * file path. Attachments stays null until a caller assigns a list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LmHub.Shared.Models
{
    public class LmEmail
    {
        public LmEmail() { }

        public string RegCode { get; set; }

        public int LabId { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<Attachment> Attachments { get; set; }

    }

    public class Attachment
    {
        public string Name { get; set; }
        public string FilePathName { get; set; }

        public Attachment() { }
    }
}

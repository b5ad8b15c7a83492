/*
 * Carries one company's identity, type, postal address, email, active flag and creation time
 * between layers. The full constructor fills every field but CompanyTypeName, which a caller sets
 * separately, for example from a CompanyType's Name.
 */
using System;

namespace PconSrv.Shared.Models
{
    public class CompanyDTO
    {
        public CompanyDTO() { }

        public CompanyDTO(int companyid, int companytypeid, string name, string street1, string street2, string town, string county, string postcode, string emailaddress, Boolean isactive = true)
        {
            CompanyID = companyid;
            CompanyTypeID = companytypeid;
            Name = name;
            Street1 = street1;
            Street2 = street2;
            Town = town;
            County = county;
            PostCode = postcode;
            EmailAddress = emailaddress;
            // isactive defaults to true, so a caller that omits it creates an active company.
            IsActive = isactive;
            // Only this constructor stamps the creation time; the parameterless one leaves
            // CreateDateTime at DateTime.MinValue until set.
            CreateDateTime = DateTime.UtcNow;
        }

        public int CompanyID { get; set; }
        public int CompanyTypeID { get; set; }
        public string Name { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
        public string EmailAddress { get; set; }
        public Boolean IsActive { get; set; }
        public DateTime CreateDateTime { get; set; }

        public string CompanyTypeName { get; set; }
    }
}

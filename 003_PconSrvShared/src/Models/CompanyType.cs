/*
 * Holds a company type's id, name and optional SIC code; the constructor stores its arguments
 * unchecked.
 */
namespace PconSrv.Shared.Models
{
    public class CompanyType
    {
        public CompanyType() { }
        public CompanyType(int id, string name, string sic_code)
        {
            CompanyTypeID = id;
            Name = name;
            SIC_code = sic_code;
        }

        public  int CompanyTypeID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a type without a SIC code is valid.
        /// </summary>
        public string?  SIC_code { get; set; }
    }
}

/*
 * Registration request sent by a client and read by LmRegService.ParseRegRequestJSON; fields
 * absent from the JSON stay null or 0, and both LmReg and LmRegDTO have a constructor that takes
 * it.
 */
namespace LmHub.Shared.Models
{
    public class LmRegRequest
    {      
        public string RegCode { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string RegType { get; set; }  
        public string AppBuildNo { get; set; }
        public string Edition { get; set; }
        public int LabId { get; set; }  
        public int EmailConfirmed { get; set; }  
        public int NumUsers { get; set; } 
                               

        public LmRegRequest() { }


    }
}

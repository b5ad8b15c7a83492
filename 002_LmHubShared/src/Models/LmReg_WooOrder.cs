/*
 * Registration data taken from a WooCommerce order webhook, filled by
 * LmRegService.ParseWooRegRequestJSON from the order's billing block and a text scan of the raw
 * order. The constructor's CustId 0 and one user apply until the parser overwrites them.
 */
namespace LmHub.Shared.Models
{
    // Model of data describing a LmReg registration
    public class LmReg_WooOrder
    {
        public LmReg_WooOrder()
        {
            CustId = 0;
            NumUsers = 1; // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)

        }
        public int CustId { get; set; } // Customer Id provided by WooCommerce
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public string RegType { get; set; } // T = Trial, L = Live (can be changed by direct SQL edit)        
        public string Edition { get; set; } // P for premium, S for standard
        public int NumUsers { get; set; } // Other options: 2,3,4,5,6,7,8,9,25, 10,15,20,25,50,75,100,150,200 (depends on LabManager level)
        public string ProductName { get; set; } // e.g. LabManager, TranSTAT or MivedexLab (eventually)
    }
}

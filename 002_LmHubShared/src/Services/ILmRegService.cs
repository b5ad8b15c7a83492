/*
 * Declares the registration service contract that LmRegService implements: JSON parsers for
 * webhook, request and response payloads that report through a caller-supplied ResultPack, expiry
 * calculation by registration type, an HMAC-SHA1 signer and string cleaners.
 * GetProdInfoAndNumUsers is public on the class but not part of this interface.
 */
using LmHub.Shared.Classes;
using LmHub.Shared.Models;
using System;
using System.Threading.Tasks;
namespace LmHub.Shared.Services
{
    public interface ILmRegService
    {
        public int ExpirySafetyMarginDays { get; set; }
        // Webhook methods
        Task<LmHub.Shared.Models.LmReg_WooOrder> ParseWooRegRequestJSON(string json, ResultPack res);

        Task<LmRegRequest>ParseRegRequestJSON(string json, ResultPack res);

        // New method for pmore recent version which also confirms email
        Task<LmHub.Shared.Models.LmRegDTO> ParseRegResponseJSON(string json, ResultPack res);
    
        // Expiry methods
        DateTime GetNextExpiryDateFromRegType(string regType);

        // Security methods

        string CalcHashHMACSHA1P(string key, string dataToSign);
        // used by admin to clean strings
        string CleanString(string strIn);

        // used by admin to clean strings
        string SafeString(string stringvalue);

        // used by admin to clean strings
        string CleanCompanyName(string strIn);


    }
}

/*
 * Registration outcome; no constructor sets Errors, so it stays null until assigned.
 */
using System.Collections.Generic;

namespace PconSrv.Shared.Models
{
    public class RegisterResult
    {
        public bool IsSuccessful { get; set; }

        public IEnumerable<string> Errors { get; set; }
    }
}

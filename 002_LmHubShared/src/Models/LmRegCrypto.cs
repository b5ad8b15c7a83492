/*
 * Builds a token by wrapping a data chunk in the seed on both sides and shifting every character
 * code up by a day-dependent amount k between 1 and 10.
 */
using System;
namespace LmHub.Shared.Models
{
    public class LmRegCrypto
    {
        public string token;
        public LmRegCrypto(string dataChunk, string LmRegSeed)
        {
            try
            {
                string s = LmRegSeed + dataChunk + LmRegSeed;
                DateTime dtToday = DateTime.Today;
                int i = dtToday.Day;
                // k comes from the day of the month reached by adding today's day number: on the
                // 12th, 12 days later is the 24th, so k = 24 % 10 + 1 = 5 and each character code
                // rises by 5.
                DateTime afterDate = dtToday.AddDays((double)i);
                int j = afterDate.Day;
                int k = (j % 10) + 1; // an integeger between 1 (for 10 or 20 or 30) and 10 (for 9,19,29th month)        
                token = "";
                char ch;
                int tempint;
                foreach (char c in s)
                {
                    tempint = (int)c + k;
                    ch = (Char)tempint; // but e.g. 51 (for "2") becomes "5"
                    token = token + ch.ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

namespace PconSrv.Shared.Models
{
    /// <summary>
    /// Answer of the relay's api/Login: the bearer token for later calls.
    /// </summary>
    public class LoginResult
    {
        public string token { get; set; }
    }
}

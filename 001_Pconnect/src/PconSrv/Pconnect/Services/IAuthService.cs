/*
 * Declares the authentication operations: fetching a token copy for a user, logging in, and
 * logging out.
 */
using PconSrv.Shared.Classes;
using PconSrv.Shared.Models;
using System.Threading.Tasks;

namespace PconSrv.Pconnect.Services 
{
  public  interface IAuthService
    {
        Task<ResultPack> GetCylaraAuthTokenCopy(UserModel userModel);
        Task<LoginResult> Login(LoginModel loginModel);
        Task Logout();
    }
}

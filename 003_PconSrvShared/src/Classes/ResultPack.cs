/*
 * Pairs a success flag with a message so one value can be returned; the parameterless constructor
 * starts as failure with an empty message.
 */
namespace PconSrv.Shared.Classes
{
    public class ResultPack
    {
        public ResultPack()
        {
            isOk = false;
            message = "";
        }
        public ResultPack(bool p_isok, string p_message = "")
        {
            isOk = p_isok;
            message = p_message;
        }
        public bool isOk { get; set; }
        public string message { get; set; }
    }
}

/*
 * Carries the outcome of an operation back to callers: ResultPack holds a pass/fail flag with a
 * message, and RegResultPack holds a registration result code from Sd with an optional JSON text.
 * The parse methods in LmRegService fill a ResultPack that the caller passes in rather than
 * returning one.
 */
namespace LmHub.Shared.Classes
{
    #region General classes
    public class ResultPack
    {
        /// <summary>
        /// Starts as a failure with an empty message, so a caller must set isOk to true explicitly;
        /// tag stays null until assigned.
        /// </summary>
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
        public string tag { get; set; } // used when flag says passed but there is something specific to report
    }
    #endregion

    #region RegistrationResultPack
    // used for results from registration process
    public class RegResultPack
    {
        public RegResultPack()
        {
            regResultCode = Sd.REG_REG_OK;
        }
        public RegResultPack(string p_regResultCode, string p_jsonMessage = "")
        {
            regResultCode = p_regResultCode;
            jsonMessage = p_jsonMessage;

        }
        public string regResultCode { get; set; }   //REG_OK, REG_NOTFOUND, REG_AWAITINGEMAILCONFIRMATION, REG_ALREADYEXISTS etc
        public string jsonMessage { get; set; }  //could be the text in the Html - main thing is to diagnose client errors 
        public string tag { get; set; }  //could be the text in the Html - main thing is to diagnose client errors 
    }
    #endregion

}

/*
 * Field-only data holders for a session request, a new-session response with its timeout and
 * optional Facebook uid and token, and Facebook message and error payloads; none of them carries
 * logic.
 */
namespace IxroVex.TormeraSessions
{
    public class SessionRequestData
    {
        public string username;
        public string password;
        public string tormera_kind;
        public string tormera_version;
        public string language;
        public string clientuuid;
        public string jid;
    }

    public class FacebookData
    {
        public string uid;
        public string token;
    }

    public class NewSessionResponseData
    {
        public string session_id;
        public int timeout;
        public FacebookData facebook;
    }

    public class FacebookMessageData
    {
        public string message;
        public string station_name;
    }

    public class FacebookErrorResponseData
    {
        public string description;
        public int errorno;
    }
}

/*
 * Builds authentication headers by signing a request's path and query, a Unix timestamp and a user
 * ID with HMAC-SHA1, keyed by the bytes of a hex key string. GetAuthentificationHeader sends the
 * timestamp and the user ID. It also sends an Authorization value of the form "AAI
 * <id>:<signature>" with the signature in Base64.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace IxroVex.Utils
{
    public class TormeraViewsSignature
    {
        public string AAI { get; set; }
        public string AID_UID { get; set; }
        public string URI_to_sign { get; set; }

        protected string ASK { get; set; }

        private string unixTimestamp;

        public TormeraViewsSignature(string urlRequest, string tormeraAPIId = null, string tormeraUID = null)
        {
            URI_to_sign = new Uri(urlRequest).PathAndQuery;
            ASK = "YOUR_SIGNING_KEY_HEX";

            if (string.IsNullOrEmpty(tormeraAPIId))
            {
                AAI = "YOUR_API_ID";
            }
            else
            {
                AAI = tormeraAPIId;
            }

            if (string.IsNullOrEmpty(tormeraUID))
            {
                AID_UID = "00000000-0000-0000-0000-000000000000";
            }
            else
            {
                AID_UID = tormeraUID;
            }
        }

        protected string UnixTimestamp
        {
            get
            {
                // Computed on first read and cached, so the signed timestamp and the header
                // timestamp match; an instance reused later keeps the first value. The value is
                // whole seconds since 1970 in UTC.
                return unixTimestamp ?? (unixTimestamp =
                    ((int) (DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)
                        .ToString());
            }
        }

        /// <summary>
        /// The parts are joined with no separators: path and query, then timestamp, then user ID.
        /// </summary>
        protected string GetStringToSign()
        {
            return URI_to_sign + UnixTimestamp + AID_UID;
        }

        /// <summary>
        /// Each pair of characters gives one byte, high digit first, so "1f" gives 16*1 + 15 = 31;
        /// an odd final character is ignored.
        /// </summary>
        protected byte[] UnHexlify(string hexString)
        {
            var length = hexString.Length/2;
            var byteArray = new byte[length];
            for (var i = 0; i < length; ++i)
            {
                byteArray[i] = Convert.ToByte(16*GetHexaDigitFromChar(hexString[2*i]) +
                                              GetHexaDigitFromChar(hexString[2*i + 1]));
            }
            return byteArray;
        }

        /// <summary>
        /// Only 0-9 and lowercase a-f are recognized; any other character counts as 0.
        /// </summary>
        protected byte GetHexaDigitFromChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return Convert.ToByte(c - '0');
            }
            if (c >= 'a' && c <= 'f')
            {
                return Convert.ToByte(c - 'a' + 10);
            }
            return 0;
        }

        protected string GetSignature()
        {
            var bytes = Encoding.UTF8.GetBytes(GetStringToSign());
            using (var hmac = new HMACSHA1(UnHexlify(ASK)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(bytes));
            }
        }

        protected string GetAuthorizationString()
        {
            return "AAI" + " " + AAI + ":" + GetSignature();
        }

        public WebHeaderCollection GetAuthentificationHeader()
        {
            return new WebHeaderCollection
            {
                {"X-AID-Timestamp", UnixTimestamp},
                {"X-AID-UID", AID_UID},
                {"Authorization", GetAuthorizationString()}
            };
        }
    }
}

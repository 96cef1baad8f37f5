/*
 * Reads the error code from the code field; Message still comes from ErrorBase's error.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Error
{
    [DataContract]
    public class SoHuError : ErrorBase
    {
        [DataMember]
        private int code { get; set; }

        public override int ErrorCode
        {
            get
            {
                return this.code;
            }
        }
    }
}

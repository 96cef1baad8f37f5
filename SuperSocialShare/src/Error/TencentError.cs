/*
 * Reads the code from errcode and the text from msg instead of ErrorBase's fields; the clients
 * treat a nonzero ErrorCode as a service error.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Error
{
    [DataContract]
    public class TencentError : ErrorBase
    {
        [DataMember]
        private int errcode { get; set; }
        [DataMember]
        private string msg { get; set; }

        public override int ErrorCode
        {
            get
            {
                return this.errcode;
            }
        }

        public override string Message
        {
            get
            {
                return this.msg;
            }
        }
    }
}

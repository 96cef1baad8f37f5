/*
 * Holds an error code and message, read from replies through the private error_code and error data
 * members or taken from an exception's HResult and Message; subclasses override ErrorCode or
 * Message to read other fields.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace SuperSocialShare.Error
{
    [DataContract]
    public class ErrorBase
    {
        public ErrorBase()
        {

        }

        public ErrorBase(Exception ex)
        {
            this.error_code = ex.HResult;
            this.error = ex.Message;
        }
        [DataMember]
        private int error_code { get; set; }
        [DataMember]
        private string error { get; set; }

        public virtual int ErrorCode
        {
            get { return this.error_code; }
        }

        public virtual string Message
        {
            get { return this.error; }
        }
    }
}

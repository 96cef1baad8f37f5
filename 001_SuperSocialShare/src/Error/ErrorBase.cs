/*
 * Holds a numeric error code and a message as a plain mutable pair. Both properties are virtual,
 * so subclasses can override how the values are read or stored.
 */
namespace SuperSocialShare.Error
{
    public class ErrorBase
    {
        private int m_errorCode;
        private string m_errorMessage;

        /// <summary>
        /// 错误码
        /// </summary>
        public virtual int ErrorCode
        {
            get { return m_errorCode; }
            set { m_errorCode = value; }
        }

        /// <summary>
        /// 错误消息
        /// </summary>
        public virtual string ErrorMessage
        {
            get { return m_errorMessage; }
            set { m_errorMessage = value; }
        }
    }
}

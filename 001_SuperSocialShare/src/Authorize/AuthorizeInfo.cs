/*
 * Holds the result of a successful access-token request (the token, its lifetime, the user's id,
 * the fetched profile and a date) as a data contract, so a serializer can save and restore it.
 * Each property is a plain get/set over its own backing field with no validation, so null, zero or
 * negative values are stored exactly as given.
 */
using System;
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    /// <summary>
    /// 获取access_token成功后的授权信息
    /// </summary>
    [DataContract]
    public class AuthorizeInfo
    {
        /// <summary>
        /// The first three properties are virtual, so when a subclass overrides them, reads and
        /// writes through those properties go to the subclass's storage and these three fields are
        /// left untouched.
        /// </summary>
        private string _AccessToken;
        private int _Expires;
        private string _UserID;
        private UserInfo _UserInfo;
        private DateTime _AuthorizeDate;

        /// <summary>
        /// 获取（微博叫做"accesstoken"，人人叫做“access_token”）
        /// </summary>
        [DataMember]
        public virtual string AccessToken
        {
            get { return _AccessToken; }
            set { _AccessToken = value; }
        }

        /// <summary>
        /// 过期时间(单位：秒)
        /// </summary>
        [DataMember]
        public virtual int Expires
        {
            get { return _Expires; }
            set { _Expires = value; }
        }

        /// <summary>
        /// 微博开发平台中授权用户所对应的uid
        /// </summary>
        [DataMember]
        public virtual string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        /// <summary>
        /// 授权用户信息
        /// </summary>
        [DataMember]
        public UserInfo UserInfo
        {
            get { return _UserInfo; }
            set { _UserInfo = value; }
        }

        /// <summary>
        /// 包含AccessToken信息的日期
        /// </summary>
        [DataMember]
        internal DateTime AuthorizeDate
        {
            // Internal visibility hides this from other assemblies, yet because it is marked
            // DataMember, DataContractSerializer still writes and reads it.
            get { return _AuthorizeDate; }
            set { _AuthorizeDate = value; }
        }
    }
}

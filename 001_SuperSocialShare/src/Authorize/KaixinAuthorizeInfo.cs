/*
 * Gives Kaixin authorizations their own storage for the token, lifetime and user id by overriding
 * the three virtual properties of AuthorizeInfo. UserInfo and AuthorizeDate are inherited
 * unchanged.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class KaixinAuthorizeInfo : AuthorizeInfo
    {
        #region 私有字段

        /// <summary>
        /// These fields are distinct from the base class's private fields of the same names, and
        /// because the properties are overridden, every access through an AuthorizeInfo reference
        /// to this type lands here while the base fields keep their defaults.
        /// </summary>
        private string _AccessToken;

        private int _Expires;

        private string _UserID;

        #endregion 私有字段

        #region 重写属性

        /// <summary>
        /// 获取（微博叫做"accesstoken"，人人叫做“access_token”）
        /// </summary>
        [DataMember]
        public override string AccessToken
        {
            get
            {
                return _AccessToken;
            }
            set
            {
                _AccessToken = value;
            }
        }

        /// <summary>
        /// 过期时间(单位：秒)
        /// </summary>
        [DataMember]
        public override int Expires
        {
            get
            {
                return _Expires;
            }
            set
            {
                _Expires = value;
            }
        }

        /// <summary>
        /// 微博开发平台中授权用户所对应的uid
        /// </summary>
        [DataMember]
        public override string UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                _UserID = value;
            }
        }
        

        #endregion 重写属性
    }
}

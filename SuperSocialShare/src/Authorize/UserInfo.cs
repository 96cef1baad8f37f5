/*
 * Pulls a display name out of a platform's user-profile JSON text with a regular expression rather
 * than a JSON parser. Fill picks the key by platform: nick for Tencent, screen_name for Sina, SoHu
 * and NetEase, name for Renren and KaiXin.
 */
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class UserInfo
    {
        [DataMember]
        public string UserName { get; set; }


        internal void Fill(string jsondata, SocialType type)
        {
            var pattern = string.Empty;
            switch (type)
            {
                case SocialType.Tencent:
                    // The match is the text from the quote after the key's colon up to the next
                    // quote that is followed by a comma, so {"nick":"Tom","age":3} gives Tom;
                    // matching ignores case.
                    pattern = "(?<=\"nick\"[\\s\\S]*?:[\\s\\S]*?\").*?(?=\"[\\s\\S]*?,)";
                    break;
                case SocialType.Sina:
                case SocialType.SoHu:
                case SocialType.NetEase:

                    pattern = "(?<=\"screen_name\"[\\s\\S]*?:[\\s\\S]*?\").*?(?=\"[\\s\\S]*?,)";
                    break;
                case SocialType.Renren:
                case SocialType.KaiXin:
                    pattern = "(?<=\"name\"[\\s\\S]*?:[\\s\\S]*?\").*?(?=\"[\\s\\S]*?,)";

                    break;
                default:
                    break;
            }

            // With no pattern (Base) or no match, UserName keeps whatever value it had.
            if (!string.IsNullOrEmpty(pattern))
            {
                Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
                //match username
                var mch_username = reg.Match(jsondata);
                if (mch_username.Success)
                {
                    this.UserName = mch_username.Value;
                }
            }

        }
    }
}

/*
 * Adds no members, so replies are read through error_code and error.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Error
{
    [DataContract]
    public class RenrenError : ErrorBase
    {

        public RenrenError()
        {

        }
    }

}

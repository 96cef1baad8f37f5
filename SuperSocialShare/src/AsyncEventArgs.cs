/*
 * Carries one asynchronous call's outcome: its Result, a service or transport Error, and UserData.
 */
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;

namespace SuperSocialShare
{
    public class AsyncEventArgs
    {
        public object Result { get; set; }

        public ErrorBase Error { get; set; }

        public object UserData { get; set; }
    }
}

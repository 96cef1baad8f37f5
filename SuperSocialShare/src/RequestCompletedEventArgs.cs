/*
 * Completion event for HttpWebRequester: the response text or the error, plus the caller's user
 * data.
 */
using System;

namespace SuperSocialShare
{
    internal delegate void RequestCompletedEventHandler(RequestCompletedEventArgs e);
    internal class RequestCompletedEventArgs
    {
        public string Result { get; set; }
        public Exception Error { get; set; }
        public object UserData { get; set; }
    }
}

namespace SuperSocialShare
{
    /// <summary>Represents the method that will handle the completion of a request.
    /// </summary>
    /// <param name="e">A RequestCompletedEventArgs instance</param>
    internal delegate void RequestCompletedEventHandler(RequestCompletedEventArgs e);
}

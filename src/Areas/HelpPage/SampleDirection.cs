namespace CommunityBackend.Areas.HelpPage
{
    /// <summary>
    /// Indicates whether the sample is used for request or response
    /// </summary>
    public enum SampleDirection
    {
        /// <summary>
        /// Request is the default value 0; Response follows as 1.
        /// </summary>
        Request = 0,
        Response
    }
}

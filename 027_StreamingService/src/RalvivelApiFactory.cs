namespace StreamingService
{
    /// <summary>
    /// Builds an Ralvivel API client for the device id it is given.
    /// </summary>
    public delegate global::Ralvivel.RalvivelRestApi RalvivelApiFactory(string deviceIdToUse);
}

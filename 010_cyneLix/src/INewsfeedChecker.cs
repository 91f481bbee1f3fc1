namespace cyneLix
{
    /// <summary>
    /// Checks the news feed for new campaigns; callers hold the NewsfeedChecker itself.
    /// </summary>
    public interface INewsfeedChecker
    {
    }
}

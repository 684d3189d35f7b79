namespace TrackIt.Core.Security
{
    /// <summary>
    /// Hands out the security service.
    /// </summary>
    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }
}

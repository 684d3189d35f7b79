namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Hands out the session management service.
    /// </summary>
    public static class SessionManagementFactory
    {
        public static SessionManagement GetInstance()
        {
            return new SessionManagement();
        }
    }
}

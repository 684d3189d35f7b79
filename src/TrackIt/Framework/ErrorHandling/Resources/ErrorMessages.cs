namespace TrackIt.Framework.ErrorHandling.Resources
{
    /// <summary>
    /// Messages shared by the error code classes.
    /// </summary>
    public static class ErrorMessages
    {
    }
}

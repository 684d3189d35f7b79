namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Error codes that belong to no area.
    /// </summary>
    public sealed class GeneralErrorCode : ErrorCode
    {
        [DefaultErrorMessage("An unknown error occurred with {0}.")]
        public static readonly GeneralErrorCode UnknownError = new GeneralErrorCode("General.001");

        private GeneralErrorCode(string code)
            : base(code)
        {
        }
    }
}

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Whether e-mail addresses typed in are checked, and the regular expression they must match.
    /// </summary>
    public class EmailAddressValidationConfiguration
    {
        public EmailAddressValidationConfiguration(bool isEnabled, string validationPattern)
        {
            IsEnabled = isEnabled;
            ValidationPattern = validationPattern;
        }

        public bool IsEnabled { get; private set; }

        public string ValidationPattern { get; private set; }
    }
}

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Whether work orders may go through change management.
    /// </summary>
    public class EcmConfiguration
    {
        public EcmConfiguration(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }
    }
}

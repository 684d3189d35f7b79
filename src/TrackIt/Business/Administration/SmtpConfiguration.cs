namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Where outgoing mail goes; no host name means mail cannot be sent.
    /// </summary>
    public class SmtpConfiguration
    {
        public SmtpConfiguration(string hostName)
        {
            HostName = hostName;
        }

        public string HostName { get; private set; }
    }
}

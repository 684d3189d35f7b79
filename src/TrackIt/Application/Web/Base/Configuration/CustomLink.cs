namespace TrackIt.Application.Web.Base.Configuration
{
    /// <summary>
    /// A link the settings add to the client's menu.
    /// </summary>
    public class CustomLink
    {
        public CustomLink(string url, string text)
        {
            Url = url;
            Text = text;
        }

        public string Url { get; set; }

        public string Text { get; set; }
    }
}

namespace TrackIt.Application.Web.TrackItWeb
{
    /// <summary>
    /// Ids of the labels the web desk's code names.
    /// </summary>
    public static class Label
    {
        /// <summary>
        /// The name a new knowledge base topic gets.
        /// </summary>
        public const int LBL1873 = 1873;

        /// <summary>
        /// The refusal to move a topic under a missing topic or under itself.
        /// </summary>
        public const int LBL1921 = 1921;
    }
}

namespace Support
{

    internal class ScrollBarParts
    {
        /// <summary>
        /// Base for the elements below, class 13 of VisualStyleHelper's list: 13 << 8 = 3328. Each element
        /// adds its part id.
        /// </summary>
        private const int BaseValue = 3328;
        public static readonly VisualStyleHelper ArrowButton = new VisualStyleHelper(BaseValue + 1);
    }

}

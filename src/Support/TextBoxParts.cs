namespace Support
{

    internal class TextBoxParts
    {
        /// <summary>
        /// Base for the elements below, class 4 of VisualStyleHelper's list: 4 << 8 = 1024. Each element
        /// adds its part id.
        /// </summary>
        private const int BaseValue = 1024;
        public static readonly VisualStyleHelper Edit = new VisualStyleHelper(BaseValue + 1);
    }

}

namespace Support
{

    internal class SpinParts
    {
        /// <summary>
        /// Base for the elements below, class 14 of VisualStyleHelper's list: 14 << 8 = 3584. Each element
        /// adds its part id.
        /// </summary>
        private const int BaseValue = 3584;
        public static readonly VisualStyleHelper UpHorizontal = new VisualStyleHelper(BaseValue + 3);
        public static readonly VisualStyleHelper DownHorizontal = new VisualStyleHelper(BaseValue + 4);
    }

}

namespace Support
{

    internal class ButtonParts
    {
        /// <summary>
        /// Base for the elements below, class 1 of VisualStyleHelper's list: 1 << 8 = 256. Each element
        /// adds its part id.
        /// </summary>
        private const int BaseValue = 256;
        public static readonly VisualStyleHelper PushButton = new VisualStyleHelper(BaseValue + 1);
        public static readonly VisualStyleHelper CheckBox = new VisualStyleHelper(BaseValue + 3);
    }

}

namespace Support
{

    internal class ComboBoxParts
    {
        /// <summary>
        /// Base for the elements below, class 3 of VisualStyleHelper's list: 3 << 8 = 768. Each element
        /// adds its part id.
        /// </summary>
        private const int BaseValue = 768;
        public static readonly VisualStyleHelper DropDownButton = new VisualStyleHelper(BaseValue + 1);
    }

}

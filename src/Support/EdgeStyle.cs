namespace Support
{
    /// <summary>
    /// Edge styles passed as the options of VisualStyleHelper.DrawBackground; Sunken has the
    /// value of the framework's EdgeStyle.Sunken (EDGE_SUNKEN).
    /// </summary>
    internal class EdgeStyle
    {
        public const DrawFlags Sunken = (DrawFlags)System.Windows.Forms.VisualStyles.EdgeStyle.Sunken;
    }
}

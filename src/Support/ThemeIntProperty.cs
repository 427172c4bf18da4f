namespace Support
{
    /// <summary>
    /// Metric property ids (TMT_*) of VisualStyleHelper.GetMetric.
    /// </summary>
    internal enum ThemeIntProperty
    {
    }
}

using System.Resources;

namespace RenbeTra.SmartFieldPackEditor
{
    /// <summary>
    /// Messages shipped in src/Resources.resx, which the build embeds as RenbeTra.SmartFieldPackEditor.Resources.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(Resources));

        internal static string MaxOrMinValue
        {
            get { return resourceManager.GetString("MaxOrMinValue"); }
        }
    }
}

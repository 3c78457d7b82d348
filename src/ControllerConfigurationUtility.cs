using System.IO;

namespace FreeTrial.Data
{
    /// <summary>
    /// Reads the resources that the assembly embeds.
    /// </summary>
    public class ControllerConfigurationUtility
    {
        public static Stream GetResourceStream(string name)
        {
            return typeof(ControllerConfigurationUtility).Assembly.GetManifestResourceStream(name);
        }
    }
}

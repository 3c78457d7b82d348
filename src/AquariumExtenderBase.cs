using System.Collections.Generic;
using System.Web.UI;

namespace FreeTrial.Web
{
    /// <summary>
    /// The scripts that the touch UI loads.
    /// </summary>
    public class AquariumExtenderBase
    {
        public static bool EnableCombinedScript;

        /// <summary>
        /// The touch UI script of the site, and with EnableCombinedScript the combined core script
        /// that the assembly embeds.
        /// </summary>
        public static List<ScriptReference> StandardScripts(bool touchUI)
        {
            var scripts = new List<ScriptReference>();
            if (EnableCombinedScript)
            {
                scripts.Add(new ScriptReference("touch-core.js", typeof(AquariumExtenderBase).Assembly.FullName));
            }
            if (touchUI)
            {
                scripts.Add(new ScriptReference("js/daf/touch-ui.js"));
            }
            return scripts;
        }
    }
}

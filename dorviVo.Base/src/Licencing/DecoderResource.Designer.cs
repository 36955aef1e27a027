using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace dorviVo.Base.Licencing
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class DecoderResource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal DecoderResource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("dorviVo.Base.Licencing.DecoderResource", typeof(DecoderResource).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string PublicKey
        {
            get { return ResourceManager.GetString("PublicKey", resourceCulture); }
        }
    }
}

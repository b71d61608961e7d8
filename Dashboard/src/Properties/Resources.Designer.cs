namespace Dashboard.Properties
{
    // The images that SignedInForm shows, from Resources.resx (written by hand: no designer here).
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan = new global::System.Resources.ResourceManager("Dashboard.Properties.Resources", typeof(Resources).Assembly);

        internal static global::System.Drawing.Bitmap GATEWAY_HEADER
        {
            get { return ((global::System.Drawing.Bitmap)(resourceMan.GetObject("GATEWAY_HEADER"))); }
        }

        internal static global::System.Drawing.Bitmap DesignManagerIcon
        {
            get { return ((global::System.Drawing.Bitmap)(resourceMan.GetObject("DesignManagerIcon"))); }
        }

        internal static global::System.Drawing.Bitmap SolidEdgeIcon
        {
            get { return ((global::System.Drawing.Bitmap)(resourceMan.GetObject("SolidEdgeIcon"))); }
        }
    }
}

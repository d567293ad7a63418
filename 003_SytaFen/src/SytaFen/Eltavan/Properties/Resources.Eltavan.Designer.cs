namespace SytaFen.Eltavan.Properties
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources_Eltavan
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources_Eltavan()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("SytaFen.Eltavan.Properties.Resources.Eltavan", typeof(Resources_Eltavan).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap menuAssist { get { return (Bitmap)ResourceManager.GetObject("menuAssist", resourceCulture); } }

        internal static Bitmap menuBird { get { return (Bitmap)ResourceManager.GetObject("menuBird", resourceCulture); } }

        internal static Bitmap menuBmAdd { get { return (Bitmap)ResourceManager.GetObject("menuBmAdd", resourceCulture); } }

        internal static Bitmap menuCodegen { get { return (Bitmap)ResourceManager.GetObject("menuCodegen", resourceCulture); } }

        internal static Bitmap menuComment1 { get { return (Bitmap)ResourceManager.GetObject("menuComment1", resourceCulture); } }

        internal static Bitmap menuComment2 { get { return (Bitmap)ResourceManager.GetObject("menuComment2", resourceCulture); } }

        internal static Bitmap menuConnect { get { return (Bitmap)ResourceManager.GetObject("menuConnect", resourceCulture); } }

        internal static Bitmap menuDataDiff { get { return (Bitmap)ResourceManager.GetObject("menuDataDiff", resourceCulture); } }

        internal static Bitmap menuDatagen { get { return (Bitmap)ResourceManager.GetObject("menuDatagen", resourceCulture); } }

        internal static Bitmap menuDataMover { get { return (Bitmap)ResourceManager.GetObject("menuDataMover", resourceCulture); } }

        internal static Bitmap menuDbLoad { get { return (Bitmap)ResourceManager.GetObject("menuDbLoad", resourceCulture); } }

        internal static Bitmap menuDbToXml { get { return (Bitmap)ResourceManager.GetObject("menuDbToXml", resourceCulture); } }

        internal static Bitmap menuDepend { get { return (Bitmap)ResourceManager.GetObject("menuDepend", resourceCulture); } }

        internal static Bitmap menuDiagram { get { return (Bitmap)ResourceManager.GetObject("menuDiagram", resourceCulture); } }

        internal static Bitmap menuDiff { get { return (Bitmap)ResourceManager.GetObject("menuDiff", resourceCulture); } }

        internal static Bitmap menuDisconnect { get { return (Bitmap)ResourceManager.GetObject("menuDisconnect", resourceCulture); } }

        internal static Bitmap menuDocRecent { get { return (Bitmap)ResourceManager.GetObject("menuDocRecent", resourceCulture); } }

        internal static Bitmap menuExcel { get { return (Bitmap)ResourceManager.GetObject("menuExcel", resourceCulture); } }

        internal static Bitmap menuExec { get { return (Bitmap)ResourceManager.GetObject("menuExec", resourceCulture); } }

        internal static Bitmap menuExecHist { get { return (Bitmap)ResourceManager.GetObject("menuExecHist", resourceCulture); } }

        internal static Bitmap menuExecOn { get { return (Bitmap)ResourceManager.GetObject("menuExecOn", resourceCulture); } }

        internal static Bitmap menuExecPlan { get { return (Bitmap)ResourceManager.GetObject("menuExecPlan", resourceCulture); } }

        internal static Bitmap menuExport { get { return (Bitmap)ResourceManager.GetObject("menuExport", resourceCulture); } }

        internal static Bitmap menuFormat { get { return (Bitmap)ResourceManager.GetObject("menuFormat", resourceCulture); } }

        internal static Bitmap menuIdx { get { return (Bitmap)ResourceManager.GetObject("menuIdx", resourceCulture); } }

        internal static Bitmap menuJobDiff { get { return (Bitmap)ResourceManager.GetObject("menuJobDiff", resourceCulture); } }

        internal static Bitmap menuJump { get { return (Bitmap)ResourceManager.GetObject("menuJump", resourceCulture); } }

        internal static Bitmap menuLightBubble { get { return (Bitmap)ResourceManager.GetObject("menuLightBubble", resourceCulture); } }

        internal static Bitmap menuObjectExplorer { get { return (Bitmap)ResourceManager.GetObject("menuObjectExplorer", resourceCulture); } }

        internal static Bitmap menuOptions { get { return (Bitmap)ResourceManager.GetObject("menuOptions", resourceCulture); } }

        internal static Bitmap menuProc { get { return (Bitmap)ResourceManager.GetObject("menuProc", resourceCulture); } }

        internal static Bitmap menuProcExport { get { return (Bitmap)ResourceManager.GetObject("menuProcExport", resourceCulture); } }

        internal static Bitmap menuRefresh { get { return (Bitmap)ResourceManager.GetObject("menuRefresh", resourceCulture); } }

        internal static Bitmap menuResume { get { return (Bitmap)ResourceManager.GetObject("menuResume", resourceCulture); } }

        internal static Bitmap menuSchDiff { get { return (Bitmap)ResourceManager.GetObject("menuSchDiff", resourceCulture); } }

        internal static Bitmap MenuSched { get { return (Bitmap)ResourceManager.GetObject("MenuSched", resourceCulture); } }

        internal static Bitmap menuSCSBrowser { get { return (Bitmap)ResourceManager.GetObject("menuSCSBrowser", resourceCulture); } }

        internal static Bitmap menuSCSCommit { get { return (Bitmap)ResourceManager.GetObject("menuSCSCommit", resourceCulture); } }

        internal static Bitmap menuSCSGet { get { return (Bitmap)ResourceManager.GetObject("menuSCSGet", resourceCulture); } }

        internal static Bitmap menuSCSHist { get { return (Bitmap)ResourceManager.GetObject("menuSCSHist", resourceCulture); } }

        internal static Bitmap menuSCSOpen { get { return (Bitmap)ResourceManager.GetObject("menuSCSOpen", resourceCulture); } }

        internal static Bitmap menuSearchCode { get { return (Bitmap)ResourceManager.GetObject("menuSearchCode", resourceCulture); } }

        internal static Bitmap menuSearchData { get { return (Bitmap)ResourceManager.GetObject("menuSearchData", resourceCulture); } }

        internal static Bitmap menuSearchSchema { get { return (Bitmap)ResourceManager.GetObject("menuSearchSchema", resourceCulture); } }

        internal static Bitmap menuSessMon { get { return (Bitmap)ResourceManager.GetObject("menuSessMon", resourceCulture); } }

        internal static Bitmap menuSpell { get { return (Bitmap)ResourceManager.GetObject("menuSpell", resourceCulture); } }

        internal static Bitmap menuStatReset { get { return (Bitmap)ResourceManager.GetObject("menuStatReset", resourceCulture); } }

        internal static Bitmap menuStatSA { get { return (Bitmap)ResourceManager.GetObject("menuStatSA", resourceCulture); } }

        internal static Bitmap menuStatUser { get { return (Bitmap)ResourceManager.GetObject("menuStatUser", resourceCulture); } }

        internal static Bitmap menuSuspend { get { return (Bitmap)ResourceManager.GetObject("menuSuspend", resourceCulture); } }

        internal static Bitmap menuSyntax { get { return (Bitmap)ResourceManager.GetObject("menuSyntax", resourceCulture); } }

        internal static Bitmap menuTable { get { return (Bitmap)ResourceManager.GetObject("menuTable", resourceCulture); } }

        internal static Bitmap menuUncomment { get { return (Bitmap)ResourceManager.GetObject("menuUncomment", resourceCulture); } }

        internal static Bitmap menuUnittest { get { return (Bitmap)ResourceManager.GetObject("menuUnittest", resourceCulture); } }

        internal static Bitmap menuXmlToDb { get { return (Bitmap)ResourceManager.GetObject("menuXmlToDb", resourceCulture); } }

        internal static Bitmap SA { get { return (Bitmap)ResourceManager.GetObject("SA", resourceCulture); } }
    }
}

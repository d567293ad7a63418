/*
 * Serves the embedded bitmaps of the "SytaFen.Resources.Ssms" resource set as static, strongly
 * typed properties. One ResourceManager is created on first use and shared by every property. Each
 * getter passes its own fixed key and the current Culture value to that manager, then casts the
 * returned object to Bitmap. Setting Culture changes only the lookups made after it. The class
 * holds no instance state.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using System.Reflection;
using EnvDTE;
using System.Runtime.InteropServices;


namespace SytaFen
{
    /// <summary>
    /// Static-only accessor class. Callers read properties such as Resources_Ssms.menuTable and
    /// never need an instance. The DebuggerNonUserCode attribute makes the debugger step over these
    /// getters by default.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    public class Resources_Ssms
    {

        /// <summary>
        /// Created lazily by the ResourceManager getter and then reused, so the resource lookup
        /// setup is paid at most once per successful initialization rather than on every bitmap
        /// read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Culture passed to every GetObject call. While it stays null, ResourceManager resolves
        /// resources for the thread's CurrentUICulture, so the result can differ between threads
        /// with different UI cultures.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The internal constructor stops code outside this assembly from creating instances. An
        /// instance would be useless anyway, since every member is static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_Ssms()
        {
        }

        /// <summary>
        /// Hidden from normal IntelliSense listings but public, so callers can fetch resources by
        /// key directly, including keys that have no property here.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The first read builds the manager and later reads return the cached one. Two
                // threads arriving together before it is set could each build one; the last
                // assignment is kept.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name is the manifest resource name without its ".resources" suffix.
                    // Passing this type's assembly makes it the main assembly, and
                    // culture-specific satellite assemblies are searched relative to it.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SytaFen.Resources.Ssms", typeof(Resources_Ssms).Assembly);
                    // Assigning only after construction means a constructor failure leaves the
                    // field null, so the next read tries again.
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Override for the culture used by every bitmap getter below. It applies to all callers at
        /// once, because the backing field is static.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // No validation is done. Assigning null restores the default of following
            // CurrentUICulture.
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Example of the lookup path: with Culture set to fr-FR, "CtxMenu" is looked for in the
        /// fr-FR satellite, then fr, then the neutral resources in this assembly; the first match
        /// wins.
        /// </summary>
        public static System.Drawing.Bitmap CtxMenu
        {
            get
            {
                // GetObject returns null when no resource set in the fallback chain has this key,
                // and the cast below then yields a null Bitmap instead of throwing.
                object obj = ResourceManager.GetObject("CtxMenu", resourceCulture);
                // A resource stored under this key as a non-Bitmap type would fail here with
                // InvalidCastException.
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap CtxMenuSel
        {
            get
            {
                // The key is matched exactly, because ResourceManager.IgnoreCase is false unless
                // set through the ResourceManager property. "ctxmenusel" would therefore not find
                // this entry.
                object obj = ResourceManager.GetObject("CtxMenuSel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuCodegen
        {
            get
            {
                // Every getter has the same shape: shared manager, fixed key, current culture,
                // cast. Adding an image means adding a resource entry plus a property with a
                // matching key string.
                object obj = ResourceManager.GetObject("menuCodegen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDataDiff
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDataDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDatagen
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDatagen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDbLoad
        {
            get
            {
                // Each read performs a fresh dictionary lookup through the manager. A caller that
                // draws the image repeatedly can keep the returned Bitmap rather than calling the
                // property in a loop.
                object obj = ResourceManager.GetObject("menuDbLoad", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDepend
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDepend", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDiagram
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDiagram", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuDrop
        {
            get
            {
                object obj = ResourceManager.GetObject("menuDrop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExcel
        {
            get
            {
                object obj = ResourceManager.GetObject("menuExcel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExport
        {
            get
            {
                // Key strings must stay identical to the resource entry names. Renaming this
                // property without changing its key keeps working, but changing the key alone
                // makes the getter return null.
                object obj = ResourceManager.GetObject("menuExport", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuExportTo
        {
            get
            {
                object obj = ResourceManager.GetObject("menuExportTo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuNew
        {
            get
            {
                object obj = ResourceManager.GetObject("menuNew", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProc
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProcExport
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProcExport", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProfiler
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProfiler", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuProperties
        {
            get
            {
                object obj = ResourceManager.GetObject("menuProperties", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuReference
        {
            get
            {
                object obj = ResourceManager.GetObject("menuReference", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSchDiff
        {
            get
            {
                // The culture fallback applies to each image on its own, so a satellite assembly
                // can override just this bitmap while others come from the neutral set.
                object obj = ResourceManager.GetObject("menuSchDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuScriptDDL
        {
            get
            {
                object obj = ResourceManager.GetObject("menuScriptDDL", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSBrowser
        {
            get
            {
                // Keys keep the mixed casing of the resource entries, such as the "SCS" in this
                // key, and must be written the same way here.
                object obj = ResourceManager.GetObject("menuSCSBrowser", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSCompDBtoRepo
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSCompDBtoRepo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSCompDBtoWS
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSCompDBtoWS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSDelete
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSDelete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSGet
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSGet", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSHist
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSHist", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSOpen
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSOpen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSSchedule
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSSchedule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSShowDiff
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSShowDiff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateDBfromRepo
        {
            get
            {
                // Several keys differ only in their suffix ("Repo" versus "WS", or the "from"/"To"
                // direction). A copy-paste slip between neighbouring getters would return the
                // wrong image with no error.
                object obj = ResourceManager.GetObject("menuSCSUpdateDBfromRepo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateDBfromWS
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateDBfromWS", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateRepoFromDB
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateRepoFromDB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSCSUpdateWSfromDB
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSCSUpdateWSfromDB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSearchCode
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSearchCode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuSearchData
        {
            get
            {
                object obj = ResourceManager.GetObject("menuSearchData", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuTable
        {
            get
            {
                // If the resource set itself cannot be located in any assembly of the fallback
                // chain, GetObject throws MissingManifestResourceException rather than returning
                // null.
                object obj = ResourceManager.GetObject("menuTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap menuUnittest
        {
            get
            {
                // This getter is read like the others. Its key is resolved under the same Culture
                // setting and cached manager as every property above.
                object obj = ResourceManager.GetObject("menuUnittest", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}

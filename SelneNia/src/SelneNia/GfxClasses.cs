/*
 * Strongly typed image classes over the embedded resource sets named after them (SelneNia.Gfx_*.resources), read
 * by their properties and by Core.Res.GetImage(typeof(...), key). The classes without properties are only
 * registered by Res. Keys built at run time (frames, levels, filtered states) are in the .resx beside this file.
 */
using System.Drawing;
using System.Resources;

namespace SelneNia
{
    /// <summary>
    /// GfxSet&lt;T&gt; gives each derived class its own lazily built ResourceManager, because a
    /// static field of a generic class exists once per closed type. The base name is T's full name,
    /// so Gfx_ViewDetails reads SelneNia.Gfx_ViewDetails.resources from T's assembly.
    /// </summary>
    internal abstract class GfxSet<T>
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            // Built on the first read of any property of T and kept for every later read.
            get { return resourceMan ?? (resourceMan = new ResourceManager(typeof(T).FullName, typeof(T).Assembly)); }
        }

        /// <summary>
        /// GetObject returns null for a key the set lacks, so a missing image comes back as a null
        /// Bitmap. A resource that is not a bitmap throws InvalidCastException at the cast.
        /// </summary>
        protected static Bitmap B(string key) { return (Bitmap)ResourceManager.GetObject(key); }
    }

    /// <summary>
    /// Each property reads the resource whose key matches the property name exactly, underscores
    /// and digits included.
    /// </summary>
    internal class Gfx_ViewDetails : GfxSet<Gfx_ViewDetails>
    {
        internal static Bitmap FragNess { get { return B("FragNess"); } }
        internal static Bitmap I_Caution { get { return B("I_Caution"); } }
        internal static Bitmap I_Critical { get { return B("I_Critical"); } }
        internal static Bitmap NumIndexes { get { return B("NumIndexes"); } }
        internal static Bitmap Pages1 { get { return B("Pages1"); } }
        internal static Bitmap _16_PageDensity { get { return B("_16_PageDensity"); } }
        internal static Bitmap _16_PagePerFrag { get { return B("_16_PagePerFrag"); } }
    }

    internal class Gfx_MDIFragmentExplorer : GfxSet<Gfx_MDIFragmentExplorer>
    {
        internal static Bitmap FragNess_16 { get { return B("FragNess_16"); } }
        internal static Bitmap Server { get { return B("Server"); } }
        internal static Bitmap _48_DrillIn { get { return B("_48_DrillIn"); } }
        internal static Bitmap _48_DrillUp { get { return B("_48_DrillUp"); } }
        internal static Bitmap analyze { get { return B("analyze"); } }
        internal static Bitmap analyze_with_lock { get { return B("analyze_with_lock"); } }
    }

    internal class Gfx_AnimAnalyze : GfxSet<Gfx_AnimAnalyze>
    {
        internal static Bitmap DefragInfoGet_F1 { get { return B("DefragInfoGet_F1"); } }
    }

    /// <summary>
    /// Has no named images, but deriving from GfxSet still gives it a ResourceManager over
    /// SelneNia.Gfx_AnimDefrag.resources.
    /// </summary>
    internal class Gfx_AnimDefrag : GfxSet<Gfx_AnimDefrag> { }

    internal class Gfx_Headers : GfxSet<Gfx_Headers>
    {
        internal static Bitmap header_BackgroundImage11 { get { return B("header_BackgroundImage11"); } }
    }

    /// <summary>
    /// These classes have no members and no ResourceManager; only their Type is used.
    /// </summary>
    internal class Gfx_Overlay { }
    internal class Gfx_AnimAutomate { }
    internal class Gfx_AnimEngaged { }
    internal class Gfx_AnimNotify { }
    internal class Gfx_Dashboard { }
    internal class Gfx_DynaPix { }
    internal class Gfx_Engine { }
    internal class Gfx_OptimizePlan { }
    internal class Gfx_RegisterServerWizard { }
    internal class Gfx_Policy { }
    internal class Gfx_Reports { }
}

namespace SelneNia.Properties
{
    /// <summary>Images and texts of the console read by name (SelneNia.Properties.Resources.resources).</summary>
    internal class Resources : GfxSet<Resources>
    {
        /// <summary>
        /// GetString returns null for a missing key and throws InvalidOperationException when the
        /// resource is not a string.
        /// </summary>
        private static string S(string key) { return ResourceManager.GetString(key); }

        /// <summary>
        /// analyze_with_lock here comes from SelneNia.Properties.Resources.resources, not from the
        /// image of the same name in Gfx_MDIFragmentExplorer.
        /// </summary>
        internal static Bitmap _48_message_information { get { return B("_48_message_information"); } }
        internal static Bitmap _48_message_warning { get { return B("_48_message_warning"); } }
        internal static Bitmap _48_message_error { get { return B("_48_message_error"); } }
        internal static Bitmap _48_message_QandA { get { return B("_48_message_QandA"); } }
        internal static Bitmap _16_lock { get { return B("_16_lock"); } }
        internal static Bitmap users { get { return B("users"); } }
        internal static Bitmap key { get { return B("key"); } }
        internal static Bitmap analyze_with_lock { get { return B("analyze_with_lock"); } }
        internal static Bitmap defrag_with_lock { get { return B("defrag_with_lock"); } }
        internal static string LightWeightPooling { get { return S("LightWeightPooling"); } }
        internal static string OACreateNotFound { get { return S("OACreateNotFound"); } }
        internal static string OAMethodNotFound { get { return S("OAMethodNotFound"); } }
        internal static string OAGetErrorInfoNotFoundScripting { get { return S("OAGetErrorInfoNotFoundScripting"); } }
        internal static string ScriptingError { get { return S("ScriptingError"); } }
        internal static string OAGetErrorInfoNotFoundWmiService { get { return S("OAGetErrorInfoNotFoundWmiService"); } }
        internal static string WmiServiceError { get { return S("WmiServiceError"); } }
        internal static string AutomationNotSupported { get { return S("AutomationNotSupported"); } }
    }
}

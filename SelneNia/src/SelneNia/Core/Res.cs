/*
 * Loads images from embedded resource sets through one ResourceManager per resource type and keeps
 * every loaded image in a per-type cache, so repeated requests return the same Image instance. The
 * static constructor registers all known resource types before any lookup can run, and GetImage
 * turns every failure into one logged exception. Fonts are cached by family, size and style as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;

namespace SelneNia.Core
{
  internal static class Res
  {
    public static Dictionary<Type, ResourceManager> managers = new Dictionary<Type, ResourceManager>();
    public static Dictionary<Type, Dictionary<string, Image>> cache = new Dictionary<Type, Dictionary<string, Image>>();

    private static readonly BBS.TracerX.Logger logX = BBS.TracerX.Logger.GetLogger("SelneNia.Core.Res");

    static Res()
    {
      // Each type's resources are found under its full type name in its own assembly; registering
      // a type twice does nothing because InsureManager checks both dictionaries first.
      InsureManager(typeof(SelneNia.Gfx_SDTI));
      InsureManager(typeof(SelneNia.Gfx_Overlay));
      InsureManager(typeof(SelneNia.Gfx_AnimAnalyze));
      InsureManager(typeof(SelneNia.Gfx_AnimAutomate));
      InsureManager(typeof(SelneNia.Gfx_AnimDefrag));
      InsureManager(typeof(SelneNia.Gfx_AnimEngaged));
      InsureManager(typeof(SelneNia.Gfx_AnimNotify));
      InsureManager(typeof(SelneNia.Gfx_Dashboard));
      InsureManager(typeof(SelneNia.Gfx_DynaPix));
      InsureManager(typeof(SelneNia.Gfx_Engine));
      InsureManager(typeof(SelneNia.Gfx_Headers));
      InsureManager(typeof(SelneNia.Gfx_MDIFragmentExplorer));
      InsureManager(typeof(SelneNia.Gfx_OptimizePlan));
      InsureManager(typeof(SelneNia.Gfx_Overlay));
      InsureManager(typeof(SelneNia.Gfx_RegisterServerWizard));
      InsureManager(typeof(SelneNia.Gfx_SDTI));
      InsureManager(typeof(SelneNia.Gfx_Shell));
      InsureManager(typeof(SelneNia.Gfx_Splash));
      InsureManager(typeof(SelneNia.Gfx_ViewDetails));
      InsureManager(typeof(SelneNia.Gfx_ServerBrowse));
      InsureManager(typeof(SelneNia.Gfx_Policy));
      InsureManager(typeof(SelneNia.Gfx_Reports));
    }

    public static Image GetImage(System.Type managerType, string imageName)
    {
      try
      {
        // An unregistered type throws from the dictionary indexer and lands in the catch below, as
        // does a resource that cannot be cast to Image.
        if (!cache[managerType].ContainsKey(imageName))
          cache[managerType].Add(imageName, (Image) managers[managerType].GetObject(imageName));


        // Callers share this cached instance, so disposing it would break later users of the same
        // image.
        return cache[managerType][imageName];
      }
      catch (Exception e)
      {
        string msg = "The resource manager cannot find the resource requested.  Make sure you have Insured the ResourceMgr first.";

        logX.Error(string.Format("SelneNia.Core.Res.GetImage: {0}\n{1}\n{2}\n{3}", msg, e.Message, e.StackTrace, e.Source));

        // so that the Program Loader can stop lengthy exception processing at start up, 
        // packages the chosen message. Also, ensures that any concerned caller benefits from the message
        throw new Exception(msg, e);
      }
    }

    /// <summary>
    /// ResourceManagers need to be Inured for a managerType before calls to them are valid.
    /// </summary>
    /// <param name="managerType"></param>
    private static void InsureManager(System.Type managerType)
    {
      if (!managers.ContainsKey(managerType))
        managers.Add(managerType, new ResourceManager(managerType.ToString(), managerType.Assembly));

      if (!cache.ContainsKey(managerType))
        cache.Add(managerType, new Dictionary<string, Image>());
    }

    static readonly Dictionary<string, Font> Fonts = new Dictionary<string, Font>();
    private static Font cachedSerifFont = null;

    public static Font CacheMSSerif
    {
      get
      {
        if (cachedSerifFont == null)
          cachedSerifFont = new Font("MS Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        
        return cachedSerifFont;
      }
    }

    public static Font GetFont(string family, float size, FontStyle style)
    {
      // The key joins family, size and style value, so Arial at 9 in Bold (1) becomes "Arial|9|1";
      // the key itself indexes the cache.
      string f = string.Format("{0}|{1}|{2}", family, size, (int) style);

      if (Fonts.ContainsKey(f)) return Fonts[f];

      Font newFont = new Font(family, size, style);

      // Returned fonts are shared from the cache and must not be disposed by callers.
      Fonts.Add(f, newFont);

      return newFont;
    }
  }
}

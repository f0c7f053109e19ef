/*
 * Supplies TreeView node images: severity overlays chosen by object level and fragmentation level,
 * solid colour tiles, and composite icons that add automation and inheritance badges to the right
 * of a 16-pixel base icon. Resource images come from Res.GetImage as shared cached instances,
 * while the bitmaps built here belong to the caller. The severity table fills itself on first read
 * of SeverityImageCache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using SelneNiaCore;
using static SelneNiaCore.Sql;

namespace SelneNia
{
	namespace Core
	{
		/// <summary>
		/// Grouping class for TreeView overlay images and write bit
		/// </summary>
		internal static class Gfx
		{
			/// <summary>
			/// Badges loaded once at type initialisation and drawn by GetRenderedNodeGraphic at
			/// fixed 16-pixel offsets.
			/// </summary>
			private static readonly Image auto = Res.GetImage(typeof(SelneNia.Gfx_ServerBrowse), "alarmclock");
			private static readonly Image inhr = Res.GetImage(typeof(SelneNia.Gfx_ServerBrowse), "graph_edge_directed");

			internal static Image IntelligentOverlay(string objectLevel, FragLevel fragLevel)
			{
				// The resource key is the level string, an underscore and the FragLevel name, so
				// "Table" with Critical asks for "Table_Critical".
				return Res.GetImage(Type.GetType("SelneNia.Gfx_ViewDetails"), objectLevel + "_" + fragLevel);
			}

			public static Image GetColorTile(Color whatColor, int width, int height)
			{
				Bitmap pic = new Bitmap(width, height);

				using (Graphics g = Graphics.FromImage(pic))
				{
					g.Clear(whatColor);
					using (Pen p = new Pen(Color.Black, 2))
						g.DrawRectangle(p, 0, 0, width, height);
				}

				return pic;
			}

			/// <summary>
			/// Composites icons into single image
			/// </summary>
			public static Image GetRenderedNodeGraphic(Image existing, bool isAutomated, bool isInherited)
			{
				// Each badge adds a 16-pixel column: automated and inherited gives a 48x16 image
				// with the clock at x=16 and the edge at x=32; inherited alone puts the edge at
				// x=16 in a 32x16 image.
				int width = 16;

				if (isAutomated) width += 16;
				if (isInherited) width += 16;

				Bitmap overlay = new Bitmap(width, 16);
				using (Graphics g = Graphics.FromImage(overlay))
				{
					g.DrawImage(existing, 0, 0);
					if (isAutomated) g.DrawImage(auto, 16, 0);
					if (isInherited) g.DrawImage(inhr, isAutomated ? 32: 16, 0);
				}

				return overlay;
			}

			/// <summary>
			/// Provides image size constants
			/// </summary>
			public enum ImageSize
			{
				x128,
				x48,
				x32,
				x24,
				x16
			}

			/// <summary>
			/// Selects an Image based on Level and FragLevel Enum values.
			/// </summary>
			public static class SeverityImagesCache
			{
				static Dictionary<Level, Dictionary<FragLevel, Image>> severityImageCache = new Dictionary<Level, Dictionary<FragLevel, Image>>();

				/// <summary>
				/// Call once to initialize cache objects (does not happen automatically).
				/// </summary>
				public static void InitializeComponent()
				{
					Type type = Type.GetType("SelneNia.Gfx_SDTI");

					severityImageCache.Clear();

					int size = 96;

					foreach (Level l in Enum.GetValues(typeof(Level)))
					{
						string key = Enum.GetName(typeof(Level), l).Substring(0, 1);

						foreach (FragLevel fl in Enum.GetValues(typeof(FragLevel)))
						{
							string whichKey = string.Format("{0}_{1}_{2}", key, Enum.GetName(typeof(FragLevel), (FragLevel)fl).Substring(0, 3), size);

							if (!severityImageCache.ContainsKey(l))
								severityImageCache.Add(l, new Dictionary<FragLevel, Image>());

							severityImageCache[l][fl] = Res.GetImage(type, whichKey);
						}
					}
				}

				/// <summary>
				/// Provides the only access point to the cache.
				/// </summary>
				internal static Dictionary<Level, Dictionary<FragLevel, Image>> SeverityImageCache
				{
					get
					{
						// An empty table triggers a rebuild, so assigning an empty dictionary
						// through the setter forces a reload on the next read.
						if (severityImageCache.Count == 0)
							InitializeComponent();

						return Gfx.SeverityImagesCache.severityImageCache;
					}
					set { severityImageCache = value; }
				}
			}
		}	// end Gfx class
	}		// end namespace
}			// end namespace

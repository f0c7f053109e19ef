/*
 * Renders a small pie image of how one item's indexes split across the five fragmentation levels.
 * GenerateChartEngine makes a borderless, legend-free pie engine of a given size, and
 * BuildCustomPie fills it with the counts RollupManager holds for an item and returns a bitmap.
 * The engine keeps its series between calls, so one engine can be reused for many items, one at a
 * time.
 */
using System;
using System.Drawing;
using SelneNiaCore;

namespace SelneNia.Core {
    static class Chrt {
        /// <summary>
        /// There is one colour for each series that BuildCustomPie adds, in the same order.
        /// </summary>
        private static readonly Color[] palette = new Color[5];
        static Chrt() {
            palette[0] = Color.DarkGray;
            palette[1] = Color.LightBlue;
            palette[2] = Color.LightGreen;
            palette[3] = Color.Khaki;
            palette[4] = Color.DarkSalmon;
        }


        /// <summary>
        /// This method generates a new instance of the .Net Charting chart object from engine.
        /// </summary>
        /// <returns>Chart - new instance of the .Net Charting engine</returns>
        internal static dotnetCHARTING.WinForms.Chart GenerateChartEngine(int height, int width) {

            /* GLOBAL PROPERTIES */
            dotnetCHARTING.WinForms.Chart engine = new dotnetCHARTING.WinForms.Chart();
            engine.Application = "YOUR-DOTNETCHARTING-LICENSE-KEY";
            engine.Palette = palette;
            engine.Type = dotnetCHARTING.WinForms.ChartType.Pie;

            /* Remove all borders etc */
            engine.BackColor = engine.Background.Color = engine.Background.SecondaryColor =
                engine.ChartArea.Background.Color = engine.ChartArea.Line.Color =
                engine.ChartArea.Shadow.Color = engine.ChartArea.Background.SecondaryColor = Color.Transparent;
            engine.ChartArea.InteriorLine.Width = 0;
            // The legend is hidden and the margins are zeroed so that the pie alone fills the
            // small image.
            engine.ChartArea.LegendBox.Visible = engine.LegendBox.Visible = false;

            /* Set H&W for all charts */
            engine.Height = height;
            engine.Width = width;

            /* Remove all padding in order to maximize display area */
            engine.MarginBottom = engine.MarginTop = engine.MarginLeft = engine.MarginRight = 
                engine.ChartArea.Line.Width = engine.ChartAreaSpacing = 0;

            engine.ChartArea.Padding = 1;
            engine.ShadingEffectMode = dotnetCHARTING.WinForms.ShadingEffectMode.Two;
            engine.ShadingEffect = true;
            engine.DefaultElement.Transparency = 60;

            return engine;
        }

        /// <summary>
        /// This method constructs the custom pie chart for the provided LinkedSDTIRecord.
        /// </summary>
        internal static Image BuildCustomPie(dotnetCHARTING.WinForms.Chart engine, LinkedSDTIRecord item) {
            dotnetCHARTING.WinForms.Series nAdv, nUnk, nAcc, nCau, nCrit;
            dotnetCHARTING.WinForms.Element eAdv, eUnk, eAcc, eCau, eCrit;

            // A fresh engine gets five one-element series in the fixed order Excluded, Unknown,
            // Accept, Caution, Critical. Later calls find them by index 0 to 4, so nothing else
            // may be added to the collection.
            if (0 == engine.SeriesCollection.Count) {
                dotnetCHARTING.WinForms.SeriesCollection SC = engine.SeriesCollection;

                nAdv = new dotnetCHARTING.WinForms.Series("Excluded");
                nUnk = new dotnetCHARTING.WinForms.Series("Unknown");
                nAcc = new dotnetCHARTING.WinForms.Series("Accept");
                nCau = new dotnetCHARTING.WinForms.Series("Caution");
                nCrit = new dotnetCHARTING.WinForms.Series("Critical");

                eAdv = new dotnetCHARTING.WinForms.Element("Excluded", 0);
                eUnk = new dotnetCHARTING.WinForms.Element("Unknown", 0);
                eAcc = new dotnetCHARTING.WinForms.Element("Accept", 0);
                eCau = new dotnetCHARTING.WinForms.Element("Caution", 0);
                eCrit = new dotnetCHARTING.WinForms.Element("Critical", 0);

                nAdv.Elements.Add(eAdv);
                nUnk.Elements.Add(eUnk);
                nAcc.Elements.Add(eAcc);
                nCau.Elements.Add(eCau);
                nCrit.Elements.Add(eCrit);

                SC.Add(nAdv); SC.Add(nUnk); SC.Add(nAcc); SC.Add(nCau); SC.Add(nCrit);
            }
            else {
                dotnetCHARTING.WinForms.SeriesCollection SC = engine.SeriesCollection;

                nAdv = SC[0]; nUnk = SC[1]; nAcc = SC[2]; nCau = SC[3]; nCrit = SC[4];

                eAdv = nAdv[0]; eUnk = nUnk[0]; eAcc = nAcc[0]; eCau = nCau[0]; eCrit = nCrit[0];
            }

            RollupData rollupData = RollupManager.Instance.GetRollupData(item.Id);

            // When there is no rollup data or the total is zero, the method returns null and
            // leaves the elements as the last call set them.
            if (null != rollupData && 0 < rollupData.CountTotal) {
                // A filtered level gets a zero slice, yet its ShowValue still follows the raw
                // count. For example, counts of 3 excluded, 0 unknown, 10 acceptable, 2 caution
                // and 5 critical, with the caution filter on, give slices 3, 0, 10, 0, 5, and
                // caution still has ShowValue true.
                eAdv.YValue = Cfg.IsFiltered(FragLevel.Excluded) ? 0 : rollupData.CountFiltered;
                eAdv.ShowValue = 0 < rollupData.CountFiltered;

                eUnk.YValue = Cfg.IsFiltered(FragLevel.Unknown) ? 0 : rollupData.CountUnknown;
                eUnk.ShowValue = 0 < rollupData.CountUnknown;

                eAcc.YValue = Cfg.IsFiltered(FragLevel.Acceptable) ? 0 : rollupData.CountAcceptable;
                eAcc.ShowValue = 0 < rollupData.CountAcceptable;

                eCau.YValue = Cfg.IsFiltered(FragLevel.Caution) ? 0 : rollupData.CountCaution;
                eCau.ShowValue = 0 < rollupData.CountCaution;

                eCrit.YValue = Cfg.IsFiltered(FragLevel.Critical) ? 0 : rollupData.CountCritical;
                eCrit.ShowValue = 0 < rollupData.CountCritical;
            }
            else {
                return null;
            }
            
            // The bitmap is drawn from the current element values, and the next call on the same
            // engine overwrites them.
            return engine.GetChartBitmap();
        }
    }
}

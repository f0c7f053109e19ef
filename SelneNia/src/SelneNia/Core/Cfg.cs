/*
 * Keeps per-user console settings in a static key-to-value table, backed by a registry key under
 * HKEY_CURRENT_USER, with a default for every key. The static constructor fills the defaults,
 * overlays whatever values the registry holds, then copies the repository instance and SQL
 * timeouts into CoreGlobals. Reads fall back to the default and keep it as the current value, and
 * every Set rewrites all keys to the registry at once. The filter helpers map each fragmentation
 * level to its on/off setting.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using BBS.TracerX;
using System.ServiceProcess;
using System.Windows.Forms;
using SelneNia.UI.Controls;
using SelneNia.UI.Controls.Views;
using SelneNia.UI.Screens.MDIChildren;
using SelneNiaCore;
using DevComponents.DotNetBar.Rendering;
using System.Diagnostics;

namespace SelneNia.Core {

    public sealed class Cfg {
        /// <summary>
        /// Every Key member has an entry here, so Get never misses and SaveRegistry writes every
        /// key.
        /// </summary>
        private static readonly Dictionary<Key, object> defaults = new Dictionary<Key, object>();
        /// <summary>
        /// Holds the current values: registry values read at startup, defaults taken on first read,
        /// and values given to Set. Registry values come back as the registry stored them, so a
        /// bool saved once returns as the string "False".
        /// </summary>
        private static readonly Dictionary<Key, object> settings = new Dictionary<Key, object>();
        private static readonly Logger logX = Logger.GetLogger("SelneNia.Core.Cfg");

        public enum Key {
            ViewCurrentSkin,
            ViewCurrent,
            ViewDefaultSortOrder,
            FiltUnknownFilterEnabled,
            FiltAcceptableFilterEnabled,
            FiltCautionFilterEnabled,
            FiltCriticalFilterEnabled,
            FiltAdvancedFilterEnabled,
            ThresholdHi,
            ThresholdLo,
            CurrentMDIForm,
            RepositoryInstance,
            PriorityApplication,
            PriorityScheduler,
            PriorityDefragger,
            ServicePort,
            ServicePollInterval,
            MinimizeToTray,
            CloseToTray,
            CloseToTrayWarningHidden,
            ConcurrentServerOperations,
            ConcurrentServerTimeout,
            ConcurrentDatabaseOperations,
            ConcurrentDatabaseTimeout,
            ConcurrentTableOperations,
            ConcurrentTableTimeout,
            ConcurrentIndexOperations,
            ConcurrentIndexTimeout,
            SDTIMutexTimeout,
            RecentActivityRecordCount,
            ShowIndexesInTree,
	        SQLCommandTimeout,
            SQLCommandDeleteTimeout,
            ExcludeByPageCount,
            ExcludeBySize,
            MinimumPageCount,
            MinimumKBSize,
            CautionFragmentationThreshold,
            CriticalFragmentationThreshold,
            None
        }

        static Cfg() {

            try {
                using (logX.DebugCall()) {
                    /*-------------------------- DEFAULTS ----------------------------*/
                    defaults.Add(Key.ViewCurrentSkin, eOffice2007ColorScheme.Blue);
                    // Stored as the full type name string, so GetT can resolve it with
                    // Type.GetType.
                    defaults.Add(Key.ViewCurrent, typeof(DetailedView2).ToString());
                    defaults.Add(Key.ViewDefaultSortOrder, SortOrdering.AtoZ);
                    defaults.Add(Key.FiltAdvancedFilterEnabled, false);
                    defaults.Add(Key.FiltUnknownFilterEnabled, false);
                    defaults.Add(Key.FiltAcceptableFilterEnabled, false);
                    defaults.Add(Key.FiltCautionFilterEnabled, false);
                    defaults.Add(Key.FiltCriticalFilterEnabled, false);
                    defaults.Add(Key.ThresholdHi, 60);
                    defaults.Add(Key.ThresholdLo, 30);
                    defaults.Add(Key.CurrentMDIForm, typeof(MDIFragmentationExplorer));
                    defaults.Add(Key.RepositoryInstance, string.Empty);
                    defaults.Add(Key.PriorityApplication, "Normal");
                    defaults.Add(Key.PriorityScheduler, "BelowNormal");
                    defaults.Add(Key.PriorityDefragger, "Normal");
                    defaults.Add(Key.ServicePort, 5280);
                    defaults.Add(Key.ServicePollInterval, 10);
                    defaults.Add(Key.MinimizeToTray, false);
                    defaults.Add(Key.CloseToTray, false);
                    defaults.Add(Key.CloseToTrayWarningHidden, false);
                    defaults.Add(Key.ConcurrentServerOperations, 3);
                    defaults.Add(Key.ConcurrentServerTimeout, 120);
                    defaults.Add(Key.ConcurrentDatabaseOperations, 3);
                    defaults.Add(Key.ConcurrentDatabaseTimeout, 120);
                    defaults.Add(Key.ConcurrentTableOperations, 3);
                    defaults.Add(Key.ConcurrentTableTimeout, 120);
                    defaults.Add(Key.ConcurrentIndexOperations, 3);
                    defaults.Add(Key.ConcurrentIndexTimeout, 120);
                    defaults.Add(Key.SDTIMutexTimeout, 60);
                    defaults.Add(Key.RecentActivityRecordCount, 1000);
                    defaults.Add(Key.ShowIndexesInTree, 0);
		            defaults.Add(Key.SQLCommandTimeout, 300);
                    defaults.Add(Key.SQLCommandDeleteTimeout, 0);

                    // advanced defaults:
                    defaults.Add(Key.ExcludeByPageCount, true);
                    defaults.Add(Key.ExcludeBySize, false);
                    defaults.Add(Key.MinimumPageCount, 25);
                    defaults.Add(Key.MinimumKBSize, 0);
                    defaults.Add(Key.CautionFragmentationThreshold, 30);
                    defaults.Add(Key.CriticalFragmentationThreshold, 60);                    
                }
            }
            catch (Exception ex) {
                // Rethrowing from a static constructor makes every later use of Cfg fail with a
                // TypeInitializationException, because the constructor runs only once.
                logX.Error(string.Format("SelneNia.Core.Cfg..cctor: {0}\n{1}\n{2}", ex.Message, ex.StackTrace, ex.Source));
                throw;
            }

            // This runs after all defaults are added, so registry values replace them. It also
            // runs before the CoreGlobals copies, so those copies see the user's saved values.
            LoadRegistry();
            CoreGlobals.RepositoryInstance = GetS(Key.RepositoryInstance);
            CoreGlobals.SqlCommandTimeout = GetI(Key.SQLCommandTimeout);
            CoreGlobals.SqlCommandDeleteTimeout = GetI(Key.SQLCommandDeleteTimeout);
        }

        public static void Set(Key key, object value) { SetVal(key, value); }
        public static object Get(Key key) { return GetVal(key, defaults[key]); }
        /// <summary>
        /// Parses the string form, so it works whether the value is an enum default or a name read
        /// back from the registry.
        /// </summary>
        public static object GetE(Type enumType, Key key) { return Enum.Parse(enumType, GetS(key)); }
        public static bool GetB(Key key) { return bool.Parse(GetS(key)); }
        public static string GetS(Key key) { return Get(key).ToString(); }
        /// <summary>
        /// This is a plain cast: it works for int defaults and for DWORD registry values, but a
        /// value held in any other form throws InvalidCastException.
        /// </summary>
        public static int GetI(Key key) { return (int)Get(key); }
        public static Type GetT(Key key) {
            Type type = Type.GetType(GetS(key));
            // Type.GetType returns null for a name it cannot resolve, so an unknown saved view
            // falls back to DetailedView2.
            return type ?? typeof(DetailedView2);
        }

        private static object GetVal(Key key, object def) {
            // A missing or null entry is replaced by the default and kept, so the default becomes
            // the current value and is written by the next save.
            if (!settings.ContainsKey(key) || null == settings[key]) {
                settings[key] = def;
            }
            return settings[key];
        }
        private static void SetVal(Key key, object value) {
            settings[key] = value;
            // Each Set rewrites every key, so ClearFilters writes the whole registry key five
            // times.
            SaveRegistry();
        }

        #region Fragmentation Filtering

        /// <summary>
        /// Returns true when that level's filter setting is on; levels without a setting are never
        /// filtered.
        /// </summary>
        public static bool IsFiltered(FragLevel level) {
            switch (level) {
                case FragLevel.Critical: return GetB(Key.FiltCriticalFilterEnabled);
                case FragLevel.Caution: return GetB(Key.FiltCautionFilterEnabled);
                case FragLevel.Acceptable: return GetB(Key.FiltAcceptableFilterEnabled);
                case FragLevel.Excluded: return GetB(Key.FiltAdvancedFilterEnabled);
                case FragLevel.Unknown: return GetB(Key.FiltUnknownFilterEnabled);
                default: return false;
            }
        }

        public static bool IsFilterActive() {
            return IsFiltered(FragLevel.Acceptable) || IsFiltered(FragLevel.Caution) ||
                IsFiltered(FragLevel.Critical) || IsFiltered(FragLevel.Excluded) ||
                IsFiltered(FragLevel.Unknown);
        }

        public static void ClearFilters () {
            Set(Key.FiltAcceptableFilterEnabled, false);
            Set(Key.FiltAdvancedFilterEnabled, false);
            Set(Key.FiltCautionFilterEnabled, false);
            Set(Key.FiltCriticalFilterEnabled, false);
            Set(Key.FiltUnknownFilterEnabled, false);
        }
        #endregion

        public static void SaveRegistry() {
            try {
                using (logX.DebugCall()) {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Melretro\\SelneNia\\ManagementConsole"))
                    // Walks every Key and writes the current value, or the default if none is held
                    // yet, under the enum member's name. SetValue stores ints as DWORD and other
                    // values through their string form.
                    foreach (Key value in Enum.GetValues(typeof(Key))) {
                        if (settings.ContainsKey(value)) {
                            key.SetValue(Enum.GetName(typeof(Key), value), settings[value]);
                        }
                        else if (defaults.ContainsKey(value)) {
                            key.SetValue(Enum.GetName(typeof(Key), value), defaults[value]);
                        }
                    }
                }
            }
            catch (Exception ex) {
                logX.Error("SelneNia.Core.Cfg.SaveRegistry: ", ex);
                throw;
            }
        }

        public static void LoadRegistry() {
            try {
                using (logX.DebugCall()) {
                    logX.Verbose("Opening registry");
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Melretro\\SelneNia\\ManagementConsole"))
                    // Only values whose names match a Key member are loaded, and others in the key
                    // are ignored. Values are kept as read, not converted to the default's type.
                    foreach (string sSetting in key.GetValueNames()) {
                        if (Enum.IsDefined(typeof(Key), sSetting)) {
                            settings[(Key)Enum.Parse(typeof(Key), sSetting)] = key.GetValue(sSetting);
                        }
                    }
                }
            }
            catch (Exception ex) {
                logX.Error("SelneNia.Core.Cfg.LoadRegistry:", ex);
                throw;
            }
        }
    }
}

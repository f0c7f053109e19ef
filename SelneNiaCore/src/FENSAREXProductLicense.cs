/*
 * Reads license keys from the repository database and decodes each one through FENSAREXLic. It
 * checks each key against this product id, the repository host scope, expiry and the keys already
 * loaded, then folds the list into one combined license whose server count decides how many
 * servers may be managed. The constructor normalizes the repository host into the scope string and
 * loads at once, so an instance reflects the database at the time it was built. Adds and removes
 * go through stored procedures, and the remove paths reload afterwards. Trial keys are generated
 * locally, and trial use is recorded as a registry subkey under the local machine hive.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using FENSAREX.License;
using BBS.TracerX;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.ServiceProcess;  

namespace SelneNiaCore
{
    // Settings related to FENSAREX licensing.
    public class FENSAREXProductLicense
    {

         /// <summary>
         /// One static logger shared by all instances; each database and registry path logs its
         /// failures here.
         /// </summary>
         static Logger logX = Logger.GetLogger("SelneNia.Core.FENSAREXProductLicense");
        
        

        // lic data entry as stored in repo
        public struct LicenseData
        {
            /// <summary>
            /// Being a struct, each LicenseData is copied on assignment, so CombinedLicense and
            /// entries read from Licenses are copies. Changing them does not alter the stored data.
            /// </summary>
            public LicenseState licState;
            public int licenseRepositoryID;
            public string key;
            public int numLicensedServers;
            public bool isTrial;
            public string numLicensedServersStr;
            public string typeStr;
            public string forStr;
            public string expirationDateStr;
            public string daysToExpireStr;
            public int daysToExpire;
            public bool isAboutToExpire;
            public override string ToString()
            {
                return key;
            }
            /// <summary>
            /// Needed because a freshly constructed LicenseData has licState at its zero value,
            /// which is Valid, the first enum member; Initialize sets the invalid defaults
            /// explicitly.
            /// </summary>
            public void Initialize()
            {
                licState = LicenseState.InvalidKey;
                numLicensedServers = 0;
                isTrial = true;
                licenseRepositoryID = 0;
                key = String.Empty;
                numLicensedServersStr = String.Empty;
                daysToExpireStr = String.Empty;
                expirationDateStr = String.Empty;
                forStr = String.Empty;
                typeStr = String.Empty;
                daysToExpire = 0;
                isAboutToExpire = false;
            }
        }

        #region Db Scheme

        /// <summary>
        /// The ordinals match the column order of the ViewLicenses SELECT: licenseid at 0 and
        /// licensekey at 1. LoadLicenses reads rows by these positions.
        /// </summary>
        private enum SQLLicenseColumns
        {
            ColLicenseID,
            ColLicenseKey,
            ColCreatedTM,
            ColCreatedBy
        }

        /// <summary>
        /// The repository host after CleanseScopeString, in upper case. It is also the input for
        /// trial key scope hashes and the text shown for self-installed licenses.
        /// </summary>
        private string m_scopeString;
        public string OrginalScopeString //Returns the scope the instance was opened with.  Entries will be tested against this scope. 
        {
            get { return m_scopeString; }
        }
        /// <summary>
        /// Rebuilt by LoadLicenses. IsLicenseValid also reads it to detect keys that are already
        /// registered.
        /// </summary>
        private List<LicenseData> m_Licenses;
        public List<LicenseData> Licenses { get { return m_Licenses; } }
        private LicenseData m_CombinedLicensedData;
        public LicenseData CombinedLicense { get { return m_CombinedLicensedData; } }

        int m_productID;
        Version m_productVersion;
        /// <summary>
        /// Valid is first and therefore the default value of the enum; the remaining members are
        /// error kinds reported by the validation steps.
        /// </summary>
        public enum LicenseState { Valid, InvalidKey, InvalidProductID, InvalidScope, InvalidExpired, InvalidMixedTypes, InvalidDuplicateLicense, InvalidProductVersion};
        // Licensing: SelneNiaRepository queries

        public const string ParamLicenseKey = "@licensekey";
        public const string ParamLicenseId = "@licenseid";

        /// <summary>
        /// Stored procedure names and the list query are run against SelneNiaRepository through
        /// CoreGlobals.RepositoryConnectionString.
        /// </summary>
        public string NonQueryAddLicense = "SelneNiaRepository.dbo.p_AddLicense";
        public string ViewLicenses = "SELECT licenseid, licensekey FROM SelneNiaRepository.dbo.applicationlicense";
        public string NonQueryRemoveLicense = "SelneNiaRepository.dbo.p_RemoveLicense";

        #endregion

        /// <summary>
        /// Queries the database immediately. A load failure is logged and rethrown, and new Version
        /// throws on a malformed version string, so construction can fail either way.
        /// </summary>
        public FENSAREXProductLicense(int productID, string productVersion)
        {
            m_scopeString = FENSAREXProductLicense.CleanseScopeString(CoreGlobals.RepositoryHost);
            m_productID = productID;
            m_productVersion = new Version(productVersion);
            LoadLicenses();
        }

        /// <summary>
        /// Describes the combined license's state, which comes from the first loaded license; no
        /// key text is included.
        /// </summary>
        public string GetErrorMessage()
        {
            return GetErrorMessage(CombinedLicense.licState,string.Empty);
        }
        // get an error message corresponding to the given err level
        public string GetErrorMessage(LicenseState licState, string licenseStr)
        {
            switch (licState)
            {
                case LicenseState.InvalidKey:
                    return string.Format("License {0} is invalid.", licenseStr);
                case LicenseState.InvalidExpired:
                    return string.Format("This license has expired. ");
                case LicenseState.InvalidProductID:
                    return string.Format("This license is invalid for SQL defrag manager.");
                case LicenseState.InvalidProductVersion:
                    return string.Format("This license is invalid for this version of SQL defrag manager.");
                case LicenseState.InvalidScope:
                    // The connection is only constructed, not opened, to read the data source name
                    // out of the connection string.
                    using (SqlConnection cn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                    {
                        return string.Format("This license is invalid for current repository {0}.", cn.DataSource);
                    }
                case LicenseState.InvalidDuplicateLicense:
                    return string.Format("This license has already been registered. ");
                default:
                    return string.Format("License {0} is invalid.", licenseStr);
            }
        }

        /// <summary>
        /// Each static helper builds a fresh instance, so every call queries the repository again.
        /// </summary>
        public static bool IsProductLicesnedForServerCnt(int serverCount)
        {
            FENSAREXProductLicense lic = new FENSAREXProductLicense(2200, "1.1");  
            return lic.IsLicenseGoodForServerCount(serverCount);
        }
        public static int LicenseCount()
        {
            FENSAREXProductLicense lic = new FENSAREXProductLicense(2200, "1.1");
            return lic.CombinedLicense.numLicensedServers;
        }
        public bool IsProductLicensed()
        {
            return (CombinedLicense.licState == LicenseState.Valid);
        }
        // remove all licneses from the repo.
        public void RemoveAllLicenses()
        {
            foreach (LicenseData lic in m_Licenses)
            {
                RemoveLicenseBatchMode(lic.licenseRepositoryID);
            }
            ReLoadLicenses();
        }
        // rmeove teh license with the given id from the repo
        public void RemoveLicense(int id)
        {
            try
            {
                using (Logger.CallEnder ender = logX.InfoCall())
                {
                    using (SqlConnection cn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                    {
                        cn.Open();
                        SqlParameter paramID = new SqlParameter(ParamLicenseId, id);
                        ExecuteNonQuery(cn, CommandType.StoredProcedure, this.NonQueryRemoveLicense, paramID);
                        cn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                logX.Error(string.Format("SelneNia.Core.FENSAREXProductLicense.RemoveLicense: {0}\n{1}\n{2}", exc.Message, exc.StackTrace, exc.Source));
            }
            ReLoadLicenses();
        }

        // add teh license to teh repo
        public void AddLicense(string licenseString)
        {
            LicenseState licState;
            if (!IsLicenseStringValid(licenseString, out licState))
            {
                return;
            }
            try
            {
                using (Logger.CallEnder ender = logX.InfoCall())
                {
                    using (SqlConnection cn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                    {
                        cn.Open();
                        SqlParameter param = new SqlParameter(ParamLicenseKey, licenseString);
                        ExecuteNonQuery(cn, CommandType.StoredProcedure, this.NonQueryAddLicense, param);
                        cn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                logX.Error(string.Format("SelneNia.Core.FENSAREXProductLicense.AddLicense: {0}\n{1}\n{2}", exc.Message, exc.StackTrace, exc.Source));
                throw;
        }
    }

        // sees if ther given  license string generates an hfully valid license
        public bool IsLicenseStringTrial(string licenseStr)
        {
            if (string.IsNullOrEmpty(licenseStr))
                return false;
            FENSAREXLic fensarexLic = new FENSAREXLic();
            LicErr loadErr = fensarexLic.LoadKeyString(licenseStr);
            if (loadErr != LicErr.OK)
                return false;

            LicenseState licState = IsLicenseValid(fensarexLic, licenseStr);
            if (licState != LicenseState.Valid)
                return false;

            return fensarexLic.IsTrial;
        }
        // sees if ther given  license string generates an hfully valid license
        public bool IsLicenseStringValid(string license, out LicenseState licState)
        {
            licState = LicenseState.InvalidKey;
            if (string.IsNullOrEmpty(license))
                return false;
            FENSAREXLic fensarexLic = new FENSAREXLic();
            LicErr loadErr = fensarexLic.LoadKeyString(license);
            if (loadErr != LicErr.OK)
                return false;

            if (!IsLicenseReasonable(fensarexLic))
                return  false;

            licState = IsLicenseValid(fensarexLic, license);
            if( licState != LicenseState.Valid)
                return false;

            return true;
        }
        // check to see if the expiration date and # of servers makes sense
        private bool IsLicenseReasonable(FENSAREXLic license)
        {
            if (license.IsTrial)
            {
                // a trial license
                if (license.IsPermanent)
                {
                    return false;
                }
               if (license.DaysToExpiration < 0)
                {
                    return false; 
                }
                if (license.DaysToExpiration > 90)
                {
                    return false;
                }

            }
            else
            {
               if (license.DaysToExpiration < 0)
                {
                    return false;
                }
                if (license.DaysToExpiration > 400 && license.DaysToExpiration != (int)short.MaxValue)
                {
                    return false;
                }
            }

            if (license.Limit1 < -1)
            {
                return false;
            }
            if (license.Limit1 > 500)
            {
                return false;
            }
            if (license.Limit2 < -2 || license.Limit2 > 1)  //valid range is -2,-1,0,1
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Generate a trial key.
        /// </summary>
        public string GenerateTrialLicense()
        {
            FENSAREXLic fensarexLic = new FENSAREXLic();
            fensarexLic.IsTrial = true;
            fensarexLic.KeyID = 0;
            fensarexLic.DaysToExpiration = 14;
            fensarexLic.ProductID = (short)m_productID;
            fensarexLic.SetScopeHash(m_scopeString);
            fensarexLic.Limit1 = 10;
            fensarexLic.ProductVersion = m_productVersion;
            return fensarexLic.GetKeyString(PW());
        }

        /// <summary>
        /// Creates the marker subkey if it is absent; it stays in place after this call. It needs
        /// write access to the Microsoft key under SOFTWARE. Errors are logged and rethrown, and
        /// the finally block closes every opened key.
        /// </summary>
        public void TagTrialLicenseUsed()
        {
            RegistryKey lmsoftwareKey = null;
            RegistryKey lmmicrosoftKey = null;
            RegistryKey appBootStrKey = null;

            try
            {
                using (Logger.CallEnder ender = logX.InfoCall())
                {

                    RegistryKey lmKey = Registry.LocalMachine;
                    lmsoftwareKey = lmKey.OpenSubKey("SOFTWARE");
                    lmmicrosoftKey = lmsoftwareKey.OpenSubKey("Microsoft", true);
                    // The name is the literal prefix followed by the product id and version, e.g.
                    // id 2200 and version 1.1 give the prefix plus "22001.1".
                    string subKeyStr = "IDEBT" + m_productID + m_productVersion;
                    appBootStrKey = lmmicrosoftKey.OpenSubKey(subKeyStr, true);
                    if (appBootStrKey == null)
                    {
                        appBootStrKey = lmmicrosoftKey.CreateSubKey(subKeyStr);
                    }
                }
            }
            catch (Exception exc)
            {
                logX.Error(string.Format("SelneNia.Core.FENSAREXProductLicense.TagTrialLicenseUsed: {0}\n{1}\n{2}", exc.Message, exc.StackTrace, exc.Source));
                throw;
            }
            finally
            {
                if (lmsoftwareKey != null)
                    lmsoftwareKey.Close();
                if (lmmicrosoftKey != null)
                    lmmicrosoftKey.Close();
                if (appBootStrKey != null)
                    appBootStrKey.Close();
            }
        }

        /// <summary>
        /// Starts at true and only becomes false when the lookup succeeds and the subkey is absent.
        /// Any exception, such as access denied, reports the trial as used.
        /// </summary>
        public bool HasTrialLicneseBeenUsed()
        {
            bool hasBeenUsed = true;

            RegistryKey lmsoftwareKey = null;
            RegistryKey lmmicrosoftKey = null;
            RegistryKey appBootStrKey = null;

            try
            {
                RegistryKey lmKey = Registry.LocalMachine;
                lmsoftwareKey = lmKey.OpenSubKey("SOFTWARE");
                lmmicrosoftKey = lmsoftwareKey.OpenSubKey("Microsoft", true);
                string subKeyStr = "IDEBT" + m_productID + m_productVersion;
                appBootStrKey = lmmicrosoftKey.OpenSubKey(subKeyStr, true);
                if (appBootStrKey == null)
                {
                    hasBeenUsed = false;
                }
            }
            catch
            {
                hasBeenUsed = true;
            }
            finally
            {
                if (lmsoftwareKey != null)
                    lmsoftwareKey.Close();
                if (lmmicrosoftKey != null)
                    lmmicrosoftKey.Close();
                if (appBootStrKey != null)
                    appBootStrKey.Close();
            }

            return hasBeenUsed;
        }

        /// <summary>
        /// Fails outright unless the combined state is Valid. Unlimited accepts any count;
        /// otherwise, with 5 licensed servers, a count of 5 passes and 6 fails.
        /// </summary>
        public bool IsLicenseGoodForServerCount(int serverCnt)
        {
            if (this.CombinedLicense.licState != LicenseState.Valid)
                return false;
            if (this.CombinedLicense.numLicensedServers == (int)FENSAREXLic.Unlimited)  //-1 is for unlimited servers
                return true;
            return (CombinedLicense.numLicensedServers >= serverCnt);
        }

        /// <summary>
        /// Rewrites local host aliases to the machine name and upper-cases the result, so scopes
        /// compare equally however the host was typed. Example: "(local)\SQL1" becomes
        /// "MACHINE\SQL1". Appending a backslash lets a bare "(local)" with no instance name match
        /// too. The ".\" and "localhost\" prefix tests are case-sensitive.
        /// </summary>
        private static string CleanseScopeString(string scope)
        {
            // empty in, empty out
            if (string.IsNullOrEmpty(scope))
                return string.Empty;

            // force '(local)' scopestrings over to machinename - if they are an enterprise thats ok to. 
            if ((scope.ToUpper() + @"\").StartsWith(@"(LOCAL)\"))
                return scope.ToUpper().Replace("(LOCAL)", System.Environment.MachineName).ToUpper();

            if ((scope + @"\").StartsWith(@".\"))
                return scope.Replace(".", System.Environment.MachineName).ToUpper();

            if ((scope + @"\").StartsWith(@"localhost\"))
                return scope.Replace("localhost", System.Environment.MachineName).ToUpper();

            return scope.ToUpper();
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 of the machine name concatenated with the current process id,
        /// encoded as UTF-16. The result therefore differs from one process to the next.
        /// </summary>
        private static byte[] PW()
        {
            System.Diagnostics.Process cpr = System.Diagnostics.Process.GetCurrentProcess();
            string pwStr = cpr.MachineName + cpr.Id;
            SHA1 sha1 = new SHA1Managed();
            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] pwb = sha1.ComputeHash(UE.GetBytes(pwStr));
            return pwb;
        }

        /// <summary>
        /// Enterprise keys show "Enterprise"; any other key shows this instance's normalized scope.
        /// </summary>
        private string GetLicenseScopeStr(FENSAREXLic fensarexLic)
        {
            if (fensarexLic == null)
                return string.Empty;
            if (fensarexLic.IsEnterprise)
                return "Enterprise";
            return m_scopeString; // self-installed license
        }

        private static string GetLicenseTypeStr(FENSAREXLic fensarexLic) 
        { 
            if (fensarexLic == null)
                return string.Empty;
            if (fensarexLic.IsTrial)
                return "Trial";
            return "Production";
        }

        private static string GetLicenseExpirationDateStr(FENSAREXLic fensarexLic) 
        { 
            if (fensarexLic == null)
                return string.Empty;
            if (fensarexLic.IsPermanent)
                return "None";//nonexpiring
            return fensarexLic.ExpirationDate.ToShortDateString();
        }

        private static string GetLicenseDaysToExpirationStr(FENSAREXLic fensarexLic)
        {
            if (fensarexLic == null)
                return string.Empty;
            if (fensarexLic.IsPermanent)
                return "None";//nonexpiring
            if (fensarexLic.IsExpired)
                return "License Expired";
            return fensarexLic.DaysToExpiration.ToString();
        }

        /// <summary>
        /// Limit1 holds the server count, including the special Unlimited and NotApplicable values
        /// that CountToString renders.
        /// </summary>
        private static int GetLicenseCount(FENSAREXLic fensarexLic)
        {
            if (fensarexLic == null)
                return 0;
            return fensarexLic.Limit1;
        }

        private static bool IsLicenseTrial(FENSAREXLic fensarexLic)
        {
            if (fensarexLic == null)
                return false;
            return fensarexLic.IsTrial;
        }

        /// <summary>
        /// Used after removals to pick up the database's current rows; LoadLicenses replaces the
        /// list anyway.
        /// </summary>
        public void ReLoadLicenses()
        {
            m_Licenses.Clear();
            LoadLicenses();
        }

        /// <summary>
        /// m_Licenses is replaced before rows are read. Because IsLicenseValid checks duplicates
        /// against that list, a key repeated in the table is marked InvalidDuplicateLicense from
        /// its second row on. Errors are logged and rethrown, leaving the list partly filled and
        /// the combined data unchanged.
        /// </summary>
        private void LoadLicenses()
        {
            m_Licenses = new List<LicenseData>();
            try
            {
                using (Logger.CallEnder ender = logX.InfoCall())
                {
                    using (SqlConnection cn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                    {
                        cn.Open();
                        SqlCommand cmd = new SqlCommand(ViewLicenses, cn);
                        cmd.CommandType = CommandType.Text;
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        System.Data.DataSet ds = new DataSet();
                        da.Fill(ds);
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            DataRow rw = ds.Tables[0].Rows[i];
                            int licID = (int)rw[(int)SQLLicenseColumns.ColLicenseID];
                            string  licKey = (string)rw[(int)SQLLicenseColumns.ColLicenseKey];
                            FENSAREXProductLicense.LicenseData licData1;
                            FillLicenseData(licKey, out licData1);
                            // FillLicenseData sets the id to 0, so the repository id must be
                            // assigned after it returns.
                            licData1.licenseRepositoryID = licID;
                            m_Licenses.Add(licData1);
                        }
                        cn.Close();
                    }
                }
                CombineLicenses();
            }
            catch (Exception exc)
            {
                logX.Error(string.Format("SelneNia.Core.FENSAREXProductLicense.LoadLicenses: {0}\n{1}\n{2}", exc.Message, exc.StackTrace, exc.Source));
                throw;
            }
        }
        // Can we live with this mix of licenses?  return false if no. 
        private bool CombineLicenses()
        {
            bool bFirstValid = false;
            bool bHasGoodLicense = false;
            this.m_CombinedLicensedData = new LicenseData();
            m_CombinedLicensedData.Initialize();
            foreach (LicenseData loopLic in m_Licenses)
            {
                if (!bFirstValid)
                {
                    //the first entry becomes the summary entry.
                    bHasGoodLicense = true;
                    m_CombinedLicensedData = loopLic;
                    bFirstValid = true;
                }
                else
                {
                    //combining multiple licenses ----
                    m_CombinedLicensedData.key = "Resulting Combined Licenses";

                    if (!loopLic.isTrial && loopLic.licState == LicenseState.Valid)
                    {
                        if (loopLic.numLicensedServers == (int)FENSAREXLic.Unlimited)
                        {
                            m_CombinedLicensedData.numLicensedServers = loopLic.numLicensedServers;
                            //copy the string used for UI.
                            m_CombinedLicensedData.numLicensedServersStr = FENSAREXProductLicense.CountToString(m_CombinedLicensedData.numLicensedServers); 
                        }
                        else // not unlimited
                        {
                            // Once the total is Unlimited, further finite counts are not added, so
                            // Unlimited is never turned back into a number.
                            if (m_CombinedLicensedData.numLicensedServers != (int)FENSAREXLic.Unlimited)
                            {
                                m_CombinedLicensedData.numLicensedServers += loopLic.numLicensedServers;
                                //copy the string used for UI.
                                m_CombinedLicensedData.numLicensedServersStr = FENSAREXProductLicense.CountToString(m_CombinedLicensedData.numLicensedServers);
                            }
                        }
                    }
                    
                    // Compares against the combined text, which after the first mismatch is the
                    // "Multiple" label, so every later entry also counts as differing.
                    if (m_CombinedLicensedData.expirationDateStr != loopLic.expirationDateStr)
                    {
                        if (loopLic.isAboutToExpire)
                        {
                            m_CombinedLicensedData.isAboutToExpire = true;
                        }
                        //null out if multiple dates....
                        m_CombinedLicensedData.expirationDateStr = "Multiple Expiration Dates";  
                        m_CombinedLicensedData.daysToExpireStr = "Multiple Expiration Dates"; 
                    }
                    if (m_CombinedLicensedData.forStr != loopLic.forStr)
                    {//Enterprise vs self-installed
                        m_CombinedLicensedData.forStr = string.Format("Mixed Enterprise and {0}", m_scopeString);
                    }

                }
            }
            // True only when the list was empty, since the first entry always sets bFirstValid.
            if (!bFirstValid)
            {
                //no valid licenses found... blanket over summary license data
                m_CombinedLicensedData.Initialize();
            }
            return bHasGoodLicense;
        }

    

    /// <summary>
    /// remove from repo
    /// </summary>
    /// <param name="id"></param>
        private void RemoveLicenseBatchMode(int id)
        {
            try
            {
                using (Logger.CallEnder ender = logX.InfoCall())
                {
                    using (SqlConnection cn = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                    {
                        cn.Open();
                        SqlParameter paramID = new SqlParameter(ParamLicenseId, id);
                        ExecuteNonQuery(cn, CommandType.StoredProcedure, this.NonQueryRemoveLicense, paramID);
                        cn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                logX.Error(string.Format("SelneNia.Core.FENSAREXProductLicense.RemoveLicenseBatchMode: {0}\n{1}\n{2}", exc.Message, exc.StackTrace, exc.Source));
                throw;
            }
        }

        /// <summary>
        /// An empty key returns a bare struct without calling Initialize. Otherwise the fields are
        /// filled from the decoded key even when its state is invalid, so the UI can still show its
        /// details.
        /// </summary>
        private void FillLicenseData(string licenseKey, out LicenseData licData)
        {
            licData = new LicenseData();
            if (String.IsNullOrEmpty(licenseKey))
            {
                return;
            }
            licData.Initialize();
            FENSAREXLic fensarexLic;
            licData.licState = LoadAndValidateLicense(licenseKey, out fensarexLic);
            if (fensarexLic == null)
            {
                return;
            }

            licData.isTrial = FENSAREXProductLicense.IsLicenseTrial(fensarexLic);
            licData.key = licenseKey;
            licData.numLicensedServers = FENSAREXProductLicense.GetLicenseCount(fensarexLic);
            licData.numLicensedServersStr = FENSAREXProductLicense.CountToString(licData.numLicensedServers);
            licData.licenseRepositoryID = 0;
            licData.forStr = GetLicenseScopeStr(fensarexLic);
            licData.typeStr = FENSAREXProductLicense.GetLicenseTypeStr(fensarexLic);
            licData.expirationDateStr = GetLicenseExpirationDateStr(fensarexLic);
            licData.daysToExpireStr = GetLicenseDaysToExpirationStr(fensarexLic);
            licData.daysToExpire = fensarexLic.DaysToExpiration;

            // Just figure out ourselves if it's about to expire, oh well.
            licData.isAboutToExpire = (licData.typeStr == "Production" && licData.daysToExpire <= 45)
                                        || (licData.typeStr == "Trial" && licData.daysToExpire <= 7);
        }

        /// <summary>
        /// The order of checks decides which state is reported. A key for another product with a
        /// wrong scope reports InvalidProductID, and a duplicate is only detected once it has
        /// passed the product, scope and expiry checks.
        /// </summary>
        private LicenseState IsLicenseValid(FENSAREXLic lic, string licenseKey)
        {
            if (lic == null)
                return LicenseState.InvalidKey;

            if (!IsLicenseProductIDValid(lic))
                return LicenseState.InvalidProductID;

            if (!IsLicenseScopeValid(lic))
                return LicenseState.InvalidScope;

            if (lic.IsExpired)
                return LicenseState.InvalidExpired;

            foreach (LicenseData licData in m_Licenses)
            {
                if (licData.key == licenseKey)
                {
                    return LicenseState.InvalidDuplicateLicense;
                }
            }
            return LicenseState.Valid;
        }

        /// <summary>
        /// Enterprise keys pass for any repository; other keys must hash-match this instance's
        /// normalized scope.
        /// </summary>
        private bool IsLicenseScopeValid(FENSAREXLic lic)
        {
            if (lic == null)
                return false;
            else
                return (lic.IsEnterprise || lic.CheckScopeHash(m_scopeString));
        }

        private bool IsLicenseProductIDValid(FENSAREXLic lic)
        {
            if (lic == null)
                return false;
            return (lic.ProductID == m_productID);
        }

        /// <summary>
        /// Turns the special counts into display words, e.g. the Unlimited value shows "Unlimited";
        /// any ordinary count prints as a number.
        /// </summary>
        private static string CountToString(int count)
        {
            if (count == (int)FENSAREXLic.NotApplicable)
                return "Not Applicable";
            else if (count == (int)FENSAREXLic.Unlimited)
                return "Unlimited";
            else
                return count.ToString();
        }
        /// <summary>
        /// Load and validate a license string.
        /// </summary>
        private LicenseState LoadAndValidateLicense(string license, out FENSAREXLic fensarexLic)
        {
            // A new instance is always returned through the out parameter, even when loading fails
            // and the state is InvalidKey.
            fensarexLic = new FENSAREXLic();
            LicErr loadErr = fensarexLic.LoadKeyString(license);
            if (loadErr == LicErr.OK)
            {
                return IsLicenseValid(fensarexLic, license);
            }
            else
            {
                return LicenseState.InvalidKey;
            }
        }

            // helper
        private static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            int retVal;
            using (SqlCommand cmd = new SqlCommand())
            {
                prepareCommand(cmd, connection, (SqlTransaction)null, commandType, commandText, commandParameters);
                retVal = cmd.ExecuteNonQuery();
                bool outputs = true;
                foreach (SqlParameter par in cmd.Parameters)
                {
                    if (par.Direction != ParameterDirection.Input)
                        outputs = false;
                }
                if (outputs)
                    cmd.Parameters.Clear();
                return retVal;
            }
        }
        // helper
        private static void prepareCommand(SqlCommand command, SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            command.Connection = connection;
            command.CommandText = commandText;

            if (transaction != null)
            {
                command.Transaction = transaction;
            }
            
            command.CommandType = commandType;

            if (commandParameters != null)
            {
                attachParameters(command, commandParameters);
            }

            return;
        }
        // helper
        private static void attachParameters(SqlCommand command, SqlParameter[] commandParameters)
        {
            if (commandParameters == null) return;
            foreach (SqlParameter p in commandParameters)
            {
                if (p != null)
                {
                    // Check for derived output value with no value assigned
                    if ((p.Direction == ParameterDirection.InputOutput || p.Direction == ParameterDirection.Input) && (p.Value == null))
                    {
                        p.Value = DBNull.Value;
                    }
                    command.Parameters.Add(p);
                }
            }
        }

    }
}

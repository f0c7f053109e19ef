// Stand-in for the FENSAREX.License key library (no registry serves it): the members the project calls.
// It accepts no key: LoadKeyString refuses every string and GetKeyString makes none, so the licence
// check of the program stays in force.
using System;

namespace FENSAREX.License
{
    public enum LicErr { OK, InvalidKey, NotSupported }

    public class FENSAREXLic
    {
        public const int Unlimited = -1;
        public const int NotApplicable = -2;

        public bool IsTrial { get; set; }
        public bool IsPermanent { get { return false; } }
        public bool IsEnterprise { get { return false; } }
        public bool IsExpired { get { return true; } }
        public DateTime ExpirationDate { get { return DateTime.MinValue; } }
        public int DaysToExpiration { get; set; }
        public int Limit1 { get; set; }
        public int Limit2 { get { return NotApplicable; } }
        public int KeyID { set { } }
        public short ProductID { get; set; }
        public Version ProductVersion { set { } }

        public LicErr LoadKeyString(string key) { return LicErr.InvalidKey; }
        public void SetScopeHash(string scope) { }
        public bool CheckScopeHash(string scope) { return false; }
        public string GetKeyString(byte[] password) { return string.Empty; }
    }
}

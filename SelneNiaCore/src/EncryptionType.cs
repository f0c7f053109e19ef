using System;
using System.Xml.Serialization;

namespace SelneNiaCore
{
    /// <summary>
    /// Describes the possible values for the EncryptionType.
    /// </summary>
    [Serializable]
    public enum EncryptionType
    {
        None,
        Rijndael,
        RC2,
        DES,
        TripleDES
    }
}

/*
 * Declares LoxReleaseException, an Exception subclass with the four standard constructors,
 * including the one used when the exception is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace SelneNia.Exceptions
{
  public class LoxReleaseException : Exception
  {

    #region Constructors

    public LoxReleaseException(SerializationInfo info, StreamingContext context) : base(info, context)
    {    }


    public LoxReleaseException() { }
    public LoxReleaseException(string message) : base(message) { }
    public LoxReleaseException(string message, Exception innerException) : base(message, innerException) { }

    #endregion
  }

}

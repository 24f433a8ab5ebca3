/*
 * Raised when no sender accepts a message or when sending fails.
 */
using System;

namespace SendSMS
{
  
  public class NotSendException : Exception
  {
    public NotSendException(string reason) : base(reason)
    {}
    public NotSendException(string reason, Exception e) : base(reason, e)
    {}
  }
}

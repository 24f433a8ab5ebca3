/*
 * Read-only message contract: the text and the recipient's address.
 */
namespace SendSMS
{
  public interface ISMS
  {
    string Text
    {
      get;
    }

    IAddress Address
    {
      get;
    }
  }
}

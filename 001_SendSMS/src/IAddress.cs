/*
 * Read-only view of a recipient, exposing only its phone number.
 */
namespace SendSMS
{
  public interface IAddress
  {
    string PhoneNumber
    {
      get;
    }
  }
}

/*
 * Holds a phone number set once in the constructor and only read afterwards.
 */
namespace SendSMS
{
  public class Address : IAddress
  {
    private string phoneNumber;

    public Address(string phoneNumber)
    {
      this.phoneNumber = phoneNumber;
    }

    public string PhoneNumber
    {
      get
      {
        return phoneNumber;
      }
    }
  }
}

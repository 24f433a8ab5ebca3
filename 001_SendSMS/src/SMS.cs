/*
 * Mutable message whose text and address are filled through setters after construction, and both
 * stay null until set.
 */
namespace SendSMS
{
  public class SMS : ISMS
  {
    private string text;
    private IAddress address;

    public SMS() 
    {}

    public string Text
    {
      get 
      {
        return text;
      }
      set
      {
        text = value;
      }
    }

    public IAddress Address
    {
      get
      {
        return address;
      }
      set
      {
        address = value;
      }
    }
  }
}

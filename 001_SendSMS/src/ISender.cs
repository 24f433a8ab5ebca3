/*
 * Delivery channel: init configures it, accept filters messages, send delivers.
 */
namespace SendSMS
{
  public interface ISender
  {
		void init(string config);
		void send(ISMS sms);
		bool accept(ISMS sms);
  }
}

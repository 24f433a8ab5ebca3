/*
 * Checks that SendSMS mails a message's text to the number's address over SMTP on port 25, and
 * that send throws NotSendException when no sender takes the number or the sender fails.
 */
using System;
using SendSMS;
using Xunit;

// The tests share port 25, the one SendSMS instance and the database file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SendSMSTests
{
	public class SendTests
	{
		/// <summary>
		/// Builds a message with the fixed text "Hello", which the first test expects as the mail
		/// body.
		/// </summary>
		private static SMS sms(string number)
		{
			SMS sms = new SMS();
			sms.Text = "Hello";
			sms.Address = new Address(number);
			return sms;
		}

		[Fact]
		public void sendMailsTheTextToTheNumberAtTheConfiguredDomain()
		{
			using(SmtpListener smtp = new SmtpListener())
			{
				SendSMS.SendSMS.getInstance().send(sms("0881234567"));
				SendSMS.SendSMS.getInstance().send(sms("+359887654321"));

				Assert.Equal(2, smtp.mails.Count);
				Assert.Contains("MAIL FROM: <sms@sender.example>", smtp.mails[0]);
				Assert.Contains("RCPT TO: <359881234567@sms.mtel.net>", smtp.mails[0]);
				Assert.EndsWith("\nHello\n", smtp.mails[0]);
				Assert.Contains("RCPT TO: <359887654321@sms.mtel.net>", smtp.mails[1]);
			}
		}

		[Fact]
		public void sendThrowsWhenNoSenderAcceptsTheNumber()
		{
			// The test expects no sender to take this number, so send throws without any SMTP
			// listener open.
			Assert.Throws<NotSendException>(() => SendSMS.SendSMS.getInstance().send(sms("0891234567")));
		}

		[Fact]
		public void sendThrowsWithTheCauseWhenTheSenderFails()
		{
			// No SmtpListener is open, so nothing answers on port 25 and the failure arrives as
			// the exception's InnerException.
			NotSendException e = Assert.Throws<NotSendException>(() => SendSMS.SendSMS.getInstance().send(sms("0881234567")));
			Assert.NotNull(e.InnerException);
		}
	}
}

/*
 * Delivers an SMS as an email, with the message text as the body and the normalized phone number
 * as the recipient's local part at the configured domain. init reads the server, domain, from
 * address and acceptance pattern from an XML file, replacing the field defaults, and the
 * dispatcher calls it right after construction. accept tests that pattern against the number, and
 * send builds the mail and submits it through the configured SMTP server.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Web.Mail;

namespace SendSMS
{
	public class Email2SMSSender : ISender
	{
		private string config;
		private string server = "mail.sender.example";
		private string from="sms@sender.example";
		private string domain="sms.mtel.net";
		private Regex phoneRegExp = new Regex("(\\+359)|(0)88\\d+");
	
		public Email2SMSSender()
		{
		
		}

		public void init(string config)
		{
			this.config = config;
			
			XPathDocument doc;
			using (XmlReader reader = XmlReader.Create(config, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
			{
				doc = new XPathDocument(reader);
			}
			XPathNavigator nav = doc.CreateNavigator();
			// Each lookup reads the text of the first matching element, and only that first match
			// is used.
			XPathNodeIterator it = nav.Select("/Email2SMSSender/server/text()");
			it.MoveNext();
			server = it.Current.Value;
			
			it = nav.Select("/Email2SMSSender/domain/text()");
			it.MoveNext();
			domain = it.Current.Value;
			
			it = nav.Select("/Email2SMSSender/from/text()");
			it.MoveNext();
			from = it.Current.Value;
			
			it = nav.Select("/Email2SMSSender/phone/text()");
			it.MoveNext();
			phoneRegExp = new Regex(it.Current.Value);
		}
		
		public void send(ISMS sms)
		{
			MailMessage msg = new MailMessage();
			msg.Body = sms.Text;
			msg.From = from;
			
			string number = sms.Address.PhoneNumber;
			// Example: "0881234" becomes "359881234", since only the leading zero is dropped.
			if(number.StartsWith("088"))
			{
				number = "359" + number.Substring(1);
			}
			// A leading plus is stripped, so "+359881234" becomes "359881234".
			if(number.StartsWith("+"))
			{
        number = number.Substring(1);
      }
			
			msg.To = number + "@" + domain;
			
			// SmtpServer is static on SmtpMail, so it is set again before every send.
			SmtpMail.SmtpServer = server;
			System.Console.WriteLine("(Email2SMSSender) - Sending " + msg.To + " trough " + server);
			SmtpMail.Send(msg);
			
			System.Console.WriteLine("(Email2SMSSender) - Sent " + msg.Body + " trough " + server);
		}

		public bool accept(ISMS sms)
		{
			return phoneRegExp.IsMatch(sms.Address.PhoneNumber);
		}
		
		public override String ToString()
		{
			return base.ToString() + " config=" + config + ": from=" + from + "; domain=" + domain + "; server=" + server;
		}
	}
}

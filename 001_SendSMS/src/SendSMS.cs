/*
 * Routes each message to the first sender that accepts it. A static constructor gets the config
 * file path from the SendSMS configuration section and loads the Sender elements from that XML. It
 * orders them by priority, creates each one by class name and initializes it with its own config
 * string. getInstance returns the single resulting instance. send tries the senders in that order
 * and uses only the first that accepts.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;

using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;

namespace SendSMS
{
	public class SendSMS
	{
		private static readonly SendSMS instance;

		private readonly ISender[] senders;
		
		private SendSMS(ISender[] senders)
		{
			this.senders = senders;
		}
		
		static SendSMS()
		{
			NameValueCollection args = (NameValueCollection) ConfigurationSettings.GetConfig("SendSMS");

			string config = args["config"];
			
			Console.WriteLine("Configuring from file "+config);
			
			XPathDocument doc;
			using (XmlReader reader = XmlReader.Create(config, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
			{
				doc = new XPathDocument(reader);
			}
			XPathNavigator nav = doc.CreateNavigator();
			// SortedList keys are the priority attributes parsed as int, so the lowest number comes
			// first. A repeated priority throws.
			SortedList senderList = new SortedList();
			
			XPathNodeIterator it = nav.Select("/SendSMS/Senders/Sender");
			while(it.MoveNext())
			{
				senderList.Add(Int32.Parse(it.Current.GetAttribute("priority", "")), new string[]{
						it.Current.GetAttribute("className", ""),
						it.Current.GetAttribute("config", "")});
			}
			
			ISender[] senders = new ISender[senderList.Count];
			for(int i = 0; i < senderList.Count; i++)
			{
				string className = ((string[])senderList.GetByIndex(i))[0];
				string senderConfig = ((string[])senderList.GetByIndex(i))[1];
				
				// Type.GetType resolves an unqualified name only from the calling assembly or
				// mscorlib, and the type needs a public parameterless constructor.
				Type type = Type.GetType(className);
				ConstructorInfo info = type.GetConstructor(
						BindingFlags.Instance | 
						BindingFlags.Public,
						null,
						CallingConventions.HasThis,
						Type.EmptyTypes,
						null 
				);
				ISender s = (ISender) info.Invoke(new object[0]);
				s.init(senderConfig);
				Console.WriteLine("Created sender " + s);
				senders[i] = s;
			}
			
			instance = new SendSMS(senders);
		}
		
		public static SendSMS getInstance()
		{
			return instance;
		}	

		public void send(ISMS sms)
		{
			foreach(ISender sender in senders)
			{
				if(sender.accept(sms))
				{
					try
					{
						sender.send(sms);
					}
					catch(Exception e)
					{
						// The failure is wrapped and rethrown, so later senders are not tried.
						throw new NotSendException("Sender " + sender + " failed to send to " + sms.Address.PhoneNumber, e);
					}
					return;
				}
			}
			// Reached when no sender accepts, including when none are configured.
			throw new NotSendException("No sender accepts " + sms.Address.PhoneNumber);
		}
	}
}

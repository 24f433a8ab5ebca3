/*
 * Runs a single-threaded SMTP server on a background thread that serves one client at a time.
 * Every command line before DATA is stored and answered with 250. The body lines up to the lone
 * "." are added to the same text, which then goes into mails as one entry. Dispose stops the
 * listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SendSMSTests
{
	/// <summary>
	/// A minimal SMTP server on 127.0.0.1:25 that keeps each mail's commands, headers and body
	/// as one string.
	/// </summary>
	public class SmtpListener : IDisposable
	{
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
		public readonly List<string> mails = new List<string>();

		public SmtpListener()
		{
			listener.Start();
			new Thread(serve) { IsBackground = true }.Start();
		}

		private void serve()
		{
			try
			{
				while(true)
				{
					using(TcpClient client = listener.AcceptTcpClient())
					{
						StreamReader reader = new StreamReader(client.GetStream());
						StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
						StringBuilder mail = new StringBuilder();
						bool data = false;
						string line;
						writer.WriteLine("220 localhost");
						// The loop ends when the client closes the stream. It also ends on QUIT,
						// but only outside DATA, so a body line starting with QUIT is kept.
						while((line = reader.ReadLine()) != null && (data || !line.StartsWith("QUIT")))
						{
							if(!data && line.StartsWith("DATA"))
							{
								data = true;
								writer.WriteLine("354 go on");
							}
							else if(data && line == ".")
							{
								data = false;
								// The mail is stored before replying 250. A client that waits for
								// that reply therefore sees it in mails once its send returns.
								lock(mails) mails.Add(mail.ToString());
								mail.Clear();
								writer.WriteLine("250 OK");
							}
							else
							{
								// Body lines get no reply, since SMTP answers only after the
								// terminating ".".
								mail.Append(line).Append('\n');
								if(!data) writer.WriteLine("250 OK");
							}
						}
						writer.WriteLine("221 bye");
					}
				}
			}
			catch(Exception)
			{
				// Stop ends AcceptTcpClient with an exception.
			}
		}

		public void Dispose()
		{
			listener.Stop();
		}
	}
}

/*
 * Runs as a Windows service that polls a database through ODBC and sends text messages that are
 * due. The constructor reads every setting from the application configuration. OnStart opens the
 * connection and runs one pass right away, and each timer tick then runs another. Each pass reads
 * rows, sends an SMS for every row whose due time has passed, and then deletes those rows by id.
 * All progress and errors go through show, which appends to a log file and can also pop up a
 * message box.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using SendSMS;
using System.Windows.Forms;

namespace TestWindowsService
{
	public class MyService : System.ServiceProcess.ServiceBase
	{
		private readonly System.Timers.Timer timer = new System.Timers.Timer();
		private readonly OdbcCommand selectCommand;
		private readonly OdbcCommand deleteCommand;
		private readonly OdbcConnection connection;
		private readonly String message;
		private readonly StreamWriter log;
		private readonly Boolean interactiveSend;

		public MyService()
		{
			this.ServiceName = "SendSMS daemon";

			//construct the timer
			this.timer.BeginInit();
			// The interval is in milliseconds. A missing or non-numeric CheckPeriod makes this
			// constructor throw, so the process fails before ServiceBase.Run.
			this.timer.Interval = Int32.Parse(ConfigurationSettings.AppSettings["CheckPeriod"]);
			timer.Elapsed += new ElapsedEventHandler(this.performTimerAction);
			this.timer.EndInit();

			//construct the db connection
			this.connection = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			this.selectCommand = new OdbcCommand(ConfigurationSettings.AppSettings["SelectSQL"], connection);
			this.deleteCommand = new OdbcCommand(ConfigurationSettings.AppSettings["DeleteSQL"], connection);

			//read misc configuration values
			this.message = ConfigurationSettings.AppSettings["MessageString"];
			// The file is opened for appending, so lines from earlier runs are kept, and it stays
			// open until OnStop.
			this.log = File.AppendText(ConfigurationSettings.AppSettings["LogFile"]);
			this.interactiveSend = Boolean.Parse(ConfigurationSettings.AppSettings["InteractiveSend"]);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		protected override void OnStart(string[] args)
		{
			show("Starting", false);
			this.timer.Enabled = true;
			this.connection.Open();
			try
			{
				this.check();
			}
			catch (Exception e)
			{
				show(e.ToString() + e.StackTrace, this.interactiveSend);
			}
		}

		protected override void OnStop()
		{
			this.connection.Close();
			this.timer.Enabled = false;
			show("Stopped.\n\n", false);
			// The log is closed last so that the stop line is still written.
			this.log.Close();
		}

		private void performTimerAction(object sender, ElapsedEventArgs e)
		{
			this.check();
		}

		// One pass at a time: a tick that comes while a pass still runs (a message box open, a
		// slow server) waits for it, so passes never share the reader or send a row twice.
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void check()
		{
			try
			{
				show("Reading...", false);
				IDataReader messages = selectCommand.ExecuteReader();
				ArrayList processedMessages = new ArrayList();
				try
				{
					while (messages.Read())
					{
						// Column 2 holds the due time. Rows not yet due are skipped and stay in
						// the table for a later pass.
						if (messages.GetDateTime(2).CompareTo(DateTime.Now) <= 0)
						{
							String number = messages.GetString(4);
							DateTime time = messages.GetDateTime(3);
							int id = messages.GetInt32(0);
							String name = messages.GetString(1);
							// With MessageString "Hi $NAME$ at $TIME$", name Ann and a column 3
							// time of 14:30, the text becomes "Hi Ann at " followed by that time
							// in the culture's short format.
							String messageString = message.Replace("$NAME$", name).Replace("$TIME$", time.ToShortTimeString());
							SMS sms = new SMS();
							sms.Text = messageString;
							sms.Address = new Address(number);
							try
							{
								SendSMS.SendSMS.getInstance().send(sms);
								show("Sent message '" + messageString + "' to " + number, this.interactiveSend);
							}
							catch (NotSendException e)
							{
								show("Could not send message '" + messageString + "' because of " + e, this.interactiveSend);
							}
							// The id is recorded even when sending failed with NotSendException,
							// so such rows are deleted too. Any other exception skips this line
							// and leaves the row for the next pass.
							processedMessages.Add(id);
						}
					}
				}
				finally
				{
					// The deletes use the reader's connection, so they run only after it is
					// closed. Because this is in finally, rows handled before an error are still
					// deleted.
					messages.Close();
					foreach (Object id in processedMessages)
					{
						deleteCommand.Parameters.Clear();
						// ODBC binds parameters by position, so this id fills the one placeholder
						// in DeleteSQL.
						deleteCommand.Parameters.Add("id", OdbcType.Int).Value = id;
						deleteCommand.ExecuteNonQuery();
					}
				}
				show("Read.", false);
			}
			catch (Exception e)
			{
				show(e.ToString() + e.StackTrace, this.interactiveSend);
			}
		}

		private void show(String text, Boolean interactive)
		{
			log.WriteLine(text);
			// Flushing after every line keeps the file current even if the process ends without
			// OnStop.
			log.Flush();
			if (interactive) MessageBox.Show(text, this.ServiceName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
		}

		/// <summary>
		/// The main entry point for the process
		/// </summary>
		public static void Main(string[] args)
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;

			ServicesToRun = new System.ServiceProcess.ServiceBase[] {new MyService()};

			ServiceBase.Run(ServicesToRun);
		}
	}
}

/*
 * Runs MyService against a fresh database and log file, with a local SMTP listener. It checks
 * which due rows are mailed, which rows are deleted and what gets logged, including a message that
 * fails to send and a row whose null name throws. It also checks that the installer registers the
 * same service name that MyService carries.
 */
using System;
using System.Configuration;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using TestWindowsService;
using Xunit;

namespace SendSMSTests
{
	public class ServiceTests
	{
		/// <summary>
		/// Starts and stops MyService the way mono-service does, through OnStart and OnStop.
		/// </summary>
		private class Service : MyService
		{
			public void start()
			{
				OnStart(new string[0]);
			}

			public void stop()
			{
				OnStop();
			}
		}

		/// <summary>
		/// Binds each value in turn as an unnamed parameter, because ODBC fills the "?"
		/// placeholders by position, so values must follow the order of the placeholders.
		/// </summary>
		private static void execute(OdbcConnection connection, string sql, params object[] values)
		{
			OdbcCommand command = new OdbcCommand(sql, connection);
			foreach(object value in values)
			{
				command.Parameters.AddWithValue("", value);
			}
			command.ExecuteNonQuery();
		}

		[Fact]
		public void theServiceSendsDueRowsDeletesThemAndLogs()
		{
			// Both files are removed first, so the schema is created on an empty database and the
			// log holds only this run.
			File.Delete("sms.db");
			File.Delete(ConfigurationSettings.AppSettings["LogFile"]);
			DateTime time = new DateTime(2026, 1, 2, 14, 30, 0);
			string insert = "INSERT INTO messages (id, name, due, time, phone) VALUES (?, ?, ?, ?, ?)";
			using(OdbcConnection connection = new OdbcConnection(ConfigurationSettings.AppSettings["ConnectionString"]))
			{
				connection.Open();
				execute(connection, File.ReadAllText("schema.sql"));
				// Rows 1, 2 and 4 are already due and row 3 is due a day later. Row 2's number is
				// one the test expects no sender to accept.
				execute(connection, insert, 1, "Sam", DateTime.Now.AddMinutes(-1), time, "0881234567");
				execute(connection, insert, 2, "Ann", DateTime.Now.AddMinutes(-1), time, "0891234567");
				execute(connection, insert, 3, "Tom", DateTime.Now.AddDays(1), time, "0881234567");
				// A row that fails the pass must not keep the rows sent before it from being deleted.
				execute(connection, insert, 4, DBNull.Value, DateTime.Now.AddMinutes(-1), time, "0881234567");

				Service service = new Service();
				using(SmtpListener smtp = new SmtpListener())
				{
					// The mail is asserted right after start returns, so the test relies on
					// OnStart finishing the first pass before returning. Single also requires that
					// exactly one row, Sam's, was mailed.
					service.start();
					Assert.EndsWith("\nHello Sam, see you at " + time.ToShortTimeString() + "\n", smtp.mails.Single());
				}
				// Two rows are left and the first id returned is 3, the row that was not yet due.
				// Ann's failed row is expected to be gone along with the sent one.
				Assert.Equal(3, Convert.ToInt32(new OdbcCommand("SELECT id FROM messages", connection).ExecuteScalar()));
				Assert.Equal(2, Convert.ToInt32(new OdbcCommand("SELECT COUNT(*) FROM messages", connection).ExecuteScalar()));
				service.stop();
			}
			string log = File.ReadAllText(ConfigurationSettings.AppSettings["LogFile"]);
			Assert.Contains("Sent message 'Hello Sam", log);
			Assert.Contains("Could not send message 'Hello Ann", log);
			Assert.Contains("InvalidCastException", log);
			Assert.EndsWith("Stopped.", log.TrimEnd());
		}

		[Fact]
		public void theInstallerNamesTheServiceThatRuns()
		{
			// Single fails unless ProjectInstaller holds exactly one ServiceInstaller.
			ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
			Assert.Equal(new Service().ServiceName, installer.ServiceName);
		}
	}
}

/*
 * Registers the WPF application at startup as Package's IBoardProvider, IWiredProvider,
 * ILoggerProvider and IFileManager, so code that goes through Package reaches these services here.
 * Adapters come from factory calls, loggers wrap NLog loggers, URI lookups go to FileManager, and
 * deactivation is passed on to BoardSuite.Suite.
 */
using System;
using System.Windows;
using SolvoMex.Net.Board;
using SolvoMex.Net.Dongle;

namespace ElraRia
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application, IBoardProvider, IWiredProvider, ILoggerProvider, IFileManager
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			// All four properties get this same App instance, since the class implements each
			// provider interface.
			Package.BoardProvider = this;
			Package.WiredProvider = this;
			Package.LoggerProvider = this;
			Package.FileManager = this;
		}

		protected override void OnDeactivated(EventArgs e)
		{
			BoardSuite.Suite.OnDeactivated();
		}

		public IBoardCentral GetBoardAdapter()
		{
			var factory = new BoardFactory();
			return factory.MakeBoardCentral();
		}
		/// <summary>
		/// Firmware and bootloader requests both use the same DongleFactory.MakeDongleManager call.
		/// </summary>
		public IDongleManager GetFirmwareAdapter()
		{
			return DongleFactory.MakeDongleManager();
		}

		public IDongleManager GetBootloaderAdapter()
		{
			return DongleFactory.MakeDongleManager();
		}

		public ILogger GetLogger(string name)
		{
			var logger = NLog.LogManager.GetLogger(name);
			return new Logger(logger);
		}

		public Uri GetVideoUri(string path)
		{
			return FileManager.GetVideoUri(path);
		}

		public Uri GetLocalUri(string path)
		{
			return FileManager.GetLocalUri(path);
		}

		/// <summary>
		/// Each ILogger method forwards the message to the wrapped NLog logger, with Warning mapped
		/// to NLog's Warn.
		/// </summary>
		private sealed class Logger : ILogger
		{
			private readonly NLog.Logger logger;

			public void Debug(string message)
			{
				logger.Debug(message);
			}

			public void Error(string message)
			{
				logger.Error(message);
			}

			public void Warning(string message)
			{
				logger.Warn(message);
			}

			public void Info(string message)
			{
				logger.Info(message);
			}

			public void Trace(string message)
			{
				logger.Trace(message);
			}

			public Logger(NLog.Logger logger)
			{
				this.logger = logger;
			}
		}
	}
}

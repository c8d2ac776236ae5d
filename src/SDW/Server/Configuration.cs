using System;
using System.Configuration;
using System.Diagnostics;
using RabbitMQ.Client;

namespace SDW.Server
{
	/// <summary>
	/// Class to handle configuration settings.
	/// </summary>
	public partial class Configuration : IConfigurationSectionHandler
	{
		#region private fields
		/// <summary>
		/// Static defaults shared by every instance of this class and every thread that reads them.
		/// </summary>
		private static bool envelopeTraceEnabled = false;
		private static bool persistNoAnswerStatus = false;
		private static int closeRetryMaxCount = 1800;
		private static int readRetryMaxCount = 1;
		private static int readIntervalMilliseconds = 9;
		private static int readRetryMilliseconds = 60;
		/// <summary>
		/// 60000 milliseconds is one minute.
		/// </summary>
		private static int closeRetryMilliseconds = 60000;
		private static int processorCloseWait = 300000;
		/// <summary>
		/// BooleanSwitch reads its state from the configured switch with this exact name and stays
		/// off when that entry is absent.
		/// </summary>
		private static readonly BooleanSwitch traceEnabledSwitch = new BooleanSwitch("traceEnabledSwitch", "to turn on trace");
		private static int maxConcurrentThreads = 0;
		private static int maxProcessingThreads = 512;
		private static int descriptionFieldLength = 80;
		private static readonly BooleanSwitch messageTraceSwitch = new BooleanSwitch("messageTraceSwitch", "To turn on message trace");
		private static int serviceStartDelay = 60000;
		private static int serviceStartRetryMaxCount = 3;
		private static string serviceStartRetryIntervalUnits = String.Empty;
		private static string ienSequenceFilePath = String.Empty;
		private static string rabbitMQHostName = String.Empty;
		private static int processorThreadCount = 8;
		private static int maxEncryptException = 0;
		private static ConnectionFactory factory = null;
		private static int threadCount = -1;
		private static string defaultSource = String.Empty;
		private static string rabbitMQPassword = String.Empty;
		private static string rabbitMQUsername = String.Empty;
		#endregion
	}
}

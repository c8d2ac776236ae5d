#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace FGGeneral
{
	

/// <summary>
/// Buffers log lines per device and appends them to files on one background thread. When a device's
/// file name changes, it queues the finished file for hashing, zipping and deletion on a second
/// thread. All events are raised on those worker threads, often while a queue lock or a thread
/// monitor is held, so a handler that blocks holds up logging or archiving.
/// </summary>
public class LogfileLogging
	{
		private string mFileName = "";
		private string mFilePath = "";
		public delegate void LogFileCreatedEventHandler(FGGeneral.FileLogProperties LogProp);
		public delegate void StartArchiveEventHandler(string Device, string Filename, DateTime TimeStarted);
		public delegate void StopArchiveEventHandler(string Device, string Filename, DateTime TimeStopped);
		public delegate void LogErrorEventHandler(string SubRoutine, string ErrorMessage);
		public delegate void LogArchiveEventHandler(string Logfilename, string Logfilepath);
		public delegate void UpdateLogfileEventHandler(string Device, string Filename, string MD5, string FilePath, string ArchivePath, int Status);
		public delegate void UpdateArchiveStatusOnLogfileEventHandler(string Device, string Filename, bool Archived, int Status);
		public delegate void PutLogToArchiveEventHandler(FGGeneral.FileLogProperties LogProp);
		/// <summary>
		/// Neither queue is thread safe by itself. Producers and the worker threads share them only
		/// under lock on their SyncRoot; any new access must take the same lock.
		/// </summary>
		private Queue LogQueue = new Queue();
		private Queue ArchiveQueue = new Queue();
		private FGGeneral.LogFileType mLogfileType;
		private System.Threading.Timer ArchiveTimer = null;
		System.Threading.ThreadStart ArchiveThreadStart = default(System.Threading.ThreadStart);
		System.Threading.Thread ArchiveThread = null;
		long mArchiveTimerInterval;

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PutLogToArchiveEventHandler PutLogToArchiveEvent;
		public event PutLogToArchiveEventHandler PutLogToArchive
		{
			add { PutLogToArchiveEvent += value; }
			remove { PutLogToArchiveEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private LogFileCreatedEventHandler LogFileCreatedEvent;
		public event LogFileCreatedEventHandler LogFileCreated
		{
			add { LogFileCreatedEvent += value; }
			remove { LogFileCreatedEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private UpdateLogfileEventHandler UpdateLogfileEvent;
		public event UpdateLogfileEventHandler UpdateLogfile
		{
			add { UpdateLogfileEvent += value; }
			remove { UpdateLogfileEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private UpdateArchiveStatusOnLogfileEventHandler UpdateArchiveStatusOnLogfileEvent;
		public event UpdateArchiveStatusOnLogfileEventHandler UpdateArchiveStatusOnLogfile
		{
			add { UpdateArchiveStatusOnLogfileEvent += value; }
			remove { UpdateArchiveStatusOnLogfileEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private StartArchiveEventHandler StartArchiveEvent;
		public event StartArchiveEventHandler StartArchive
		{
			add { StartArchiveEvent += value; }
			remove { StartArchiveEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private StopArchiveEventHandler StopArchiveEvent;
		public event StopArchiveEventHandler StopArchive
		{
			add { StopArchiveEvent += value; }
			remove { StopArchiveEvent -= value; }
		}

		System.Threading.Timer FileTimer = null;
		System.Threading.Thread logFileThread = null;
		System.Threading.ThreadStart logFileThreadStart = default(System.Threading.ThreadStart);

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private LogErrorEventHandler LogErrorEvent;
		public event LogErrorEventHandler LogError
		{
			add { LogErrorEvent += value; }
			remove { LogErrorEvent -= value; }
		}

		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private LogArchiveEventHandler LogArchiveEvent;
		public event LogArchiveEventHandler LogArchive
		{
			add { LogArchiveEvent += value; }
			remove { LogArchiveEvent -= value; }
		}

		public bool dontCheckNewFile = false;
		//Handle for Debug eventlog
		private System.Diagnostics.EventLog DebugLogFileEventLog = new System.Diagnostics.EventLog();

		private long CurrentSize;
		//Debugvars
		private bool debuglogFileQueueDataThread;
		private bool debugArchiveQueueDataThread;
		//Various
		private string mLogString = "";
		private int mLogFileTimerInterval;

		/// <summary>
		/// Keyed by device name, with one FileLogProperties per device describing its current file.
		/// Only newWriteLogThread adds or renames entries. Hashtable allows that single writer
		/// alongside readers such as the indexer, but the entries' fields are changed in place
		/// without any lock.
		/// </summary>
		private Hashtable LogFileCollection = new Hashtable();

		private System.Diagnostics.PerformanceCounter _LogfileQueueCount;

		/// <summary>
		/// The constructor starts two background threads at once: newWriteLogThread flushes
		/// LogQueue every LogFileTimerInterval ms, and ArchivingThread drains ArchiveQueue. Because
		/// both are background threads, they end with the process and are never joined.
		/// </summary>
		public LogfileLogging(FGGeneral.LogFileType logtype, string logstring = "", int LogFileTimerInterval = 5000)
		{
			// These two delegates double as the objects the worker loops lock with Monitor.Enter,
			// so they are set before either thread starts and must not be replaced afterwards.
			ArchiveThreadStart = new System.Threading.ThreadStart(ArchivingThread);
			logFileThreadStart = new System.Threading.ThreadStart(newWriteLogThread);
			try
			{
				mLogfileType = logtype;
				mLogString = logstring;
				mLogFileTimerInterval = LogFileTimerInterval;

				//Create eventlog for debug
				initDebugLogFileEventlog();

				//Default values for debug
				debuglogFileQueueDataThread = false;
				debugArchiveQueueDataThread = false;

				 InitLogfileQueuePerformanceCounter();


				//Creates the File writting thread
				logFileThread = new System.Threading.Thread(logFileThreadStart);
				logFileThread.IsBackground = true;
				logFileThread.Priority = System.Threading.ThreadPriority.Normal;
				// SetApartmentState must be called before Start; on a started thread it throws.
				logFileThread.SetApartmentState(System.Threading.ApartmentState.MTA);
				logFileThread.Name = "WriteTimerlog - logFileThreadStart";
				// The archive thread is built only after this. If anything from here on throws,
				// the catch below just logs, archiving never starts, and the constructor still
				// returns normally.
				logFileThread.Start();


				//Creates the Archiving thread 
				ArchiveThread = new System.Threading.Thread(ArchiveThreadStart);
				ArchiveThread.IsBackground = true;
				ArchiveThread.Priority = System.Threading.ThreadPriority.Normal;
				ArchiveThread.SetApartmentState(System.Threading.ApartmentState.MTA);
				ArchiveThread.Name = "WriteTimerlog - ArchiveThreadStart";
				ArchiveThread.Start();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in Logfile.new " + ex.Message);
				DebugLogFileEventLog.WriteEntry("Logfile - new " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Locks typeof(Queue), a lock shared by the whole process, not LogQueue.SyncRoot, so this
		/// read is not serialised with the enqueue and drain code.
		/// </summary>
		public int LogQueueCount
		{
			get
			{

				int val = default;
				try
				{
					lock (typeof(Queue))
					{
						val = LogQueue.Count;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error in QueueCount " + ex.Message);
					DebugLogFileEventLog.WriteEntry("LogQueueCount " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				}

				return val;
			}
		}

		public int ArchiveQueueCount
		{
			get
			{

				int val = default;
				try
				{
					lock (typeof(Queue))
					{
						val = ArchiveQueue.Count;
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error in ArchiveQueueCount " + ex.Message);
					DebugLogFileEventLog.WriteEntry("ArchiveQueueCount " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				}

				return val;
			}
		}
		
		public int LogfileTimerInterval
		{
			get
			{
				return mLogFileTimerInterval;
			}
			// newWriteLogThread reads the value before each sleep, so a change applies from its
			// next pause. Zero makes it poll without waiting, -1 sleeps forever, and any other
			// negative value makes Thread.Sleep throw and ends that loop through its catch.
			set
			{
				mLogFileTimerInterval = value;
			}
		}

		public long LogFileSize
		{
			get
			{

				long val = default;
				try
				{
					val = CurrentSize;
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error in LogFileSize " + ex.Message);
				}

				return val;
			}
		}

		/// <summary>
		/// The IndexerName attribute exposes the indexer to other .NET languages as
		/// getLogFileProperties. It returns the live object stored in the collection, not a copy,
		/// or null for an unknown device.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("getLogFileProperties")]
		public FGGeneral.FileLogProperties this[string Device]
		{
			get
			{
				// A null Device makes Hashtable.ContainsKey throw ArgumentNullException; it is not
				// turned into a null result.
				if (LogFileCollection.ContainsKey(Device))
				{
					return (FGGeneral.FileLogProperties)(LogFileCollection[Device]);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Only sets up the counter object. A failure here leaves _LogfileQueueCount null, which
		/// WriteLogThread would then dereference.
		/// </summary>
		public void InitLogfileQueuePerformanceCounter()
		{
			try
			{
				_LogfileQueueCount = new System.Diagnostics.PerformanceCounter();
				// No category is created here. Setting RawValue later throws if this category and
				// counter do not already exist on the machine.
				_LogfileQueueCount.CategoryName = "Evtelin Network Agent Syslog Server";
				_LogfileQueueCount.CounterName = "Log file Queue Count";
				_LogfileQueueCount.MachineName = ".";
				_LogfileQueueCount.ReadOnly = false;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in InitDBQueuePerformanceCounter " + ex.Message);
			}

		}

		
		public void initDebugLogFileEventlog()
		{
			try
			{
				// Creating an event source normally needs administrative rights. On failure the
				// error goes to LogError, but that runs inside the constructor, before any handler
				// can be attached.
				if (System.Diagnostics.EventLog.SourceExists("Neo_LogFile") == false)
					System.Diagnostics.EventLog.CreateEventSource("Neo_LogFile", "Application");
				DebugLogFileEventLog.Source = "Neo_LogFile";
				DebugLogFileEventLog.Log = "Application";
				DebugLogFileEventLog.WriteEntry("InitDebugLogFileEventLog Started " + mLogString, System.Diagnostics.EventLogEntryType.Information);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in initDebugLogFileEventLog " + ex.Message);
				if (LogErrorEvent != null)
					LogErrorEvent("initDebugLogFileEventLog ", ex.Message);
			}

		}
		// Puts log data into LogQueue
		public void PutToLogQueue(FGGeneral.LogFileQueueData LogData)
		{
			try
			{
				// A null LogData is dropped with no report. Nothing else is checked here; a bad
				// path or device surfaces only when the write thread handles the line.
				lock (LogQueue.SyncRoot)
				{
					if (Information.IsNothing(LogData) == false)
						LogQueue.Enqueue(LogData);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error when adding to Queue " + ex.Message);
				DebugLogFileEventLog.WriteEntry("PutToLogQueue " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

		}

		//Puts Files into the archive queue
		public void PutToArchiveQueue(FGGeneral.FileLogProperties FileProp)
		{
			try
			{
				// LogError handlers run while this lock is held, so a slow subscriber delays the
				// archive thread's next dequeue. The lock is re-entrant, so a handler calling
				// getArchiveQueue on the same thread does not block.
				lock (ArchiveQueue.SyncRoot)
				{
					if (Information.IsNothing(FileProp) == false)
					{
						// This informational message is raised on the LogError event, as are many
						// others in this class, so subscribers cannot tell errors from progress by
						// the event alone.
						if (LogErrorEvent != null)
							LogErrorEvent("PutToArchiveQueue", "Putting " + FileProp.Filename + " from " + FileProp.Device + " to ArchiveQueue");
						ArchiveQueue.Enqueue(FileProp);
					}
				}
			}
			catch (Exception ex)
			{
				if (LogErrorEvent != null)
					LogErrorEvent("PutToArchiveQueue", ex.Message);
			}
		}

		//Gets a copy of the current archive queue
		public List <FGGeneral.FileLogProperties> getArchiveQueue()
		{

			IEnumerator iEnum = default(IEnumerator);
			List<FGGeneral.FileLogProperties> valreturn;
			object res = RuntimeHelpers.GetObjectValue(new object());
			List<FGGeneral.FileLogProperties> List = new List<FGGeneral.FileLogProperties>();

			try
			{
				lock (ArchiveQueue.SyncRoot)
				{
					// ToArray lists items oldest first, so the result is in archiving order. The
					// list is new, but its items are the queued objects themselves, not copies.
					res = ArchiveQueue.ToArray();
					try
					{
						iEnum = ((IEnumerable)res).GetEnumerator();
						while (iEnum.MoveNext())
						{
							FGGeneral.FileLogProperties tmp = (FGGeneral.FileLogProperties)(iEnum.Current);
							List.Add(tmp);
						}
					}
					finally
					{
						if (iEnum is IDisposable)
							(iEnum as IDisposable).Dispose();
					}
					valreturn = List;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in getArchiveQueue " + ex.Message);
				// Callers get null, not an empty list, when the copy fails.
				valreturn = null;
			}
			finally
			{
				// Clearing the local does not empty the result, since valreturn still refers to
				// the same list.
				res = null;
				List = null;
			}

			return valreturn;
		}

		//Writes data to logfile function
		public void WriteLogThread()
		{
			//Log files that need to be written is taken from dataqueue and saved as textfile
			try
			{
				// The constructor starts newWriteLogThread, not this method. This one makes a
				// single pass and returns, re-arming FileTimer if one is set.
				FGGeneral.LogFileQueueData LogData = new FGGeneral.LogFileQueueData();

				int qCount;
				string qstring;
				string dstring;
				bool IsNewFile = true;

				lock (LogQueue.SyncRoot)
				{
					// The performance counter is set inside the lock, so it shows the count this
					// pass starts from. Only this method writes the counter; newWriteLogThread
					// never does.
					qCount = LogQueue.Count;
//Performancecount for queue
					_LogfileQueueCount.RawValue = qCount;
				}


				if (qCount > 0)
				{
					if (debuglogFileQueueDataThread == true)
					{
						qstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
						System.Diagnostics.Debug.WriteLine("WriteLogThread - Starttimer " + qstring + " " + mLogString);
						System.Diagnostics.Debug.WriteLine("Files in Queue " + qCount);
					}

					try
					{
						lock (LogQueue.SyncRoot)
						{
							int ctr = 1;
							for (ctr = 1; ctr <= qCount; ctr++)
							{
								//Queue has been emptied, so we leave the loop and wat untill next time
								if (LogQueue.Count > 0)
								{
									LogData = (FGGeneral.LogFileQueueData)LogQueue.Dequeue();

									//Get the first filename
									if (IsNewFile == true)
									{
										using (System.IO.FileStream fs = new System.IO.FileStream(LogData.LogFilePath + "\\" + LogData.LogfileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
										{
											if (debuglogFileQueueDataThread == true)
												System.Diagnostics.Debug.WriteLine("FileSize " + fs.Length);
											mFileName = LogData.LogfileName;

											//Checks that the logfilename and the currentlyused log filename are the same.
											IsNewFile = false;
											// mFileName was just set to LogfileName, so this
											// comparison is always equal and the else branch never
											// runs.
											if (string.CompareOrdinal(LogData.LogfileName, mFileName) == 0)
											{
												//If true it use the already opened stream
												using (StreamWriter writer = new StreamWriter(fs))
												{
													if (mLogfileType == FGGeneral.LogFileType.SnmpTrapsFile)
														writer.WriteLine(LogData.LogDate + " " + LogData.Device + " " + LogData.EventData);
													else if (mLogfileType == FGGeneral.LogFileType.ExchangeLogFile)
														writer.WriteLine(LogData.LogDate + "\t" + LogData.LogSeverityText + "\t" + LogData.Device + "\t" + LogData.EventData);
													else if (mLogfileType == FGGeneral.LogFileType.IISLogFile)
														writer.WriteLine(LogData.EventData);
												}
											}
											else
											{
												using (System.IO.StreamWriter writer = new System.IO.StreamWriter(LogData.LogFilePath + "\\" + LogData.LogfileName, true))
												{
													mFileName = LogData.LogfileName;
													IsNewFile = false;
													writer.WriteLine(LogData.LogDate + " " + LogData.EventData);
												}
											}
										}
									}

								}
								else
									break;
							}

							if (debuglogFileQueueDataThread == true)
							{
								dstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
								System.Diagnostics.Debug.WriteLine("WriteLogThread - Endtimer " + dstring + " " + mLogString);
							}
						}
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.WriteLine("Error when Writing to Logfile " + ex.Message);
						DebugLogFileEventLog.WriteEntry("WriteLogThread " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
					}
					finally
					{
					}

				}

				LogData = null;

			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error when writing data to Logfile " + ex.Message);
				DebugLogFileEventLog.WriteEntry("WriteLogThread end " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}
			finally
			{
				try
				{
					if (Information.IsNothing(FileTimer) == false)
						FileTimer.Change(mLogFileTimerInterval, mLogFileTimerInterval);
				}
				catch (Exception ex)
				{
					DebugLogFileEventLog.WriteEntry("WriteLogThread end Finally " + mLogString + " " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
				}
			}
		}

		/// <summary>
		/// Runs for the life of the object. Each pass takes every queued line at once, writes them,
		/// then sleeps mLogFileTimerInterval ms, so with the default 5000 a line waits up to about
		/// 5 s plus one write pass before reaching disk. Lines queued during a pass wait for the
		/// next one.
		/// </summary>
		public void newWriteLogThread()
		{
			//Log files that need to be written is taken from dataqueue and saved as textfile
			try
			{
				FGGeneral.LogFileQueueData LogData = new FGGeneral.LogFileQueueData();

				int qCount = 0;
				string qstring = "";
				string dstring = "";
				string stopstring = "";

				Queue LogDataFileQueue = new Queue();
				int ctr = 0;

				while (true)
				{
					// Held across the whole drain-and-write pass and released before the sleep, so
					// another thread entering on logFileThreadStart waits for a pass to finish. If
					// an exception or an abort leaves the loop, the finally block exits it if held.
					System.Threading.Monitor.Enter(logFileThreadStart);
					//lock the queue to make sure it is not destroyed
					lock (LogQueue.SyncRoot)
					{
						//Count the number of items in the queue
						qCount = LogQueue.Count;
						if (qCount > 0)
						{
							//Enter the filequeue into the result and count the number of files
							LogDataFileQueue = (Queue)(LogQueue.Clone());
							qCount = LogDataFileQueue.Count;
							//Empty the Queue for new filedata
							LogQueue.Clear();
						}
					}
					if (debuglogFileQueueDataThread == true)
						System.Diagnostics.Debug.WriteLine("Log lines in Queue " + qCount);

					//Write files to disk, first we check if there is any files at all.
					if (qCount > 0)
					{
						if (debuglogFileQueueDataThread == true)
						{
							qstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
							System.Diagnostics.Debug.WriteLine("newWriteLogThread - " + mLogString + " - Starttimer " + qstring + " " + mLogString);
							if (LogErrorEvent != null)
								LogErrorEvent("newWriteLogThread ", mLogString + " - Starttimer " + qstring + " " + mLogString);
						}

						//This point write all logs to disk in logfilequeue
						for (ctr = 1; ctr <= qCount; ctr++)
						{
							//Get the next file in the queue, this file can be empty if we loop fast enough
							if (LogDataFileQueue.Count > 0)
							{
								// Lines are handled in queue order, so a rollover is detected at
								// the first line carrying the new name, and the old file is queued
								// for archiving before that line is appended to the new one.
								LogData = (FGGeneral.LogFileQueueData)LogDataFileQueue.Dequeue();

								//Always check if device exist in Logfile collection before doing anything else. Also catch devices 
								//that have an empty name. Something could go wrong as we have data from an earlier version and 
								//those log files have unknown device. Which means we skip them.
								if (LogFileCollection != null)
									if (LogData.Device != null)
										if (LogData.Device.Length > 0)
										{

											//We Check if the logfile being written to is in the collection
											if (LogFileCollection.Contains(LogData.Device) == false)
											{
												//If not in the collection we add the filename and device to the Collection
												FGGeneral.FileLogProperties LogFilePropObj = new FGGeneral.FileLogProperties();
												LogFilePropObj.Device = LogData.Device;
												LogFilePropObj.Filename = LogData.LogfileName;
												LogFilePropObj.FilePath = LogData.LogFilePath;
												LogFilePropObj.ArchivePath = LogData.ArchiveFolder;
												LogFilePropObj.EventCount = 1;
												// Only this thread adds entries, so nothing can
												// insert the same device between the Contains check
												// and Add, where a duplicate key would throw.
												// EventCount starts at 1 for the line being handled.
												LogFileCollection.Add(LogData.Device, LogFilePropObj);
												if (LogErrorEvent != null)
													LogErrorEvent("PutToLogQueue - Add new logfile to Logfilecollection", "Device " + LogFilePropObj.Device + " " + LogFilePropObj.Filename);
											}
											//If the device filename already exist in the collection
											//we proceed to check if the filename being written to is 
											//the same, if it is we change properly in the class 
											//but if it is not, we put the currentlogfilename to the 
											//archivequeue, update the queue and also the archive queue.
											else if (LogFileCollection.Contains(LogData.Device) == true)
											{
												// A line whose file name matches the stored name for
												// its device only bumps the late-bound Eventcount.
												// Any other name is treated as a rollover of that
												// device's file.
												if (LogData.LogfileName.Equals(RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(LogFileCollection[LogData.Device], null, "filename", new object[] {}, null, null, null))) == true)
												{
													// VB late binding matches member names regardless of
													// case, so "filename", "Eventcount", "filesize" and
													// "lastwrite" resolve to the members spelt Filename,
													// EventCount, FileSize and LastWrite elsewhere, and
													// renaming those members breaks these calls only at
													// run time. The name test above uses string.Equals,
													// which is ordinal and case-sensitive, so a name
													// differing only in case counts as a rollover.
													NewLateBinding.LateSetComplex(LogFileCollection[LogData.Device], null, "Eventcount", new object[] {RuntimeHelpers.GetObjectValue(Operators.AddObject(NewLateBinding.LateGet(LogFileCollection[LogData.Device], null, "Eventcount", new object[] {}, null, null, null), 1))}, null, null, false, true);
												}
												else
												{
													// The old properties are copied field by field into
													// a new object before the collection entry is
													// changed. This has to happen first, because the
													// stored object is then renamed in place, and the
													// archive queue must receive the name, size and path
													// of the finished file. Example: when device A moves
													// from a.log to b.log, a.log is queued for archiving
													// and the entry then reads b.log with an Eventcount
													// of 1.
													FGGeneral.FileLogProperties oldprop = (FGGeneral.FileLogProperties)(LogFileCollection[LogData.Device]);
													string tmpfilename = oldprop.Filename;
													long tmpFileSize = oldprop.FileSize;
													DateTime tmpLastWrite = oldprop.LastWrite;
													long tmpEventCount = oldprop.EventCount;
													string tmpFilePath = oldprop.FilePath;
													string tmpArchiveFilename = oldprop.ArchiveFilename;
													string tmpArchievePath = oldprop.ArchivePath;
													string tmpDevice = oldprop.Device;

													FGGeneral.FileLogProperties LogFilePropObj = new FGGeneral.FileLogProperties();

													LogFilePropObj.Filename = tmpfilename;
													LogFilePropObj.FileSize = tmpFileSize;
													LogFilePropObj.LastWrite = tmpLastWrite;
													LogFilePropObj.EventCount = tmpEventCount;
													LogFilePropObj.FilePath = tmpFilePath;
													LogFilePropObj.ArchiveFilename = tmpArchiveFilename;
													LogFilePropObj.ArchivePath = tmpArchievePath;
													LogFilePropObj.Device = tmpDevice;

													//Change filename to new one
													//We update our logfile collection
													NewLateBinding.LateSetComplex(LogFileCollection[LogData.Device], null, "Filename", new object[] {LogData.LogfileName}, null, null, false, true);
													// Only Filename and Eventcount change on rollover.
													// FileSize and LastWrite keep the old file's values
													// until SaveLogdata appends this line, and FilePath
													// and ArchivePath stay as first recorded for the
													// device.
													NewLateBinding.LateSetComplex(LogFileCollection[LogData.Device], null, "Eventcount", new object[] {1}, null, null, false, true);

													//Update logfile updates the whole collection wiht new values for teh device
													if (LogFileCreatedEvent != null)
														LogFileCreatedEvent((FGGeneral.FileLogProperties)(LogFileCollection[LogData.Device]));

													// The rolled-over file is queued only when the
													// incoming line asks for it. Otherwise the old file
													// stays where it is, with no hash and no zip.
													if (LogData.PutToArchive)
													{
														// This takes ArchiveQueue.SyncRoot while the
														// logFileThreadStart monitor is held. The archive
														// thread never takes that monitor, so the two
														// threads cannot wait on each other in a cycle.
														PutToArchiveQueue(LogFilePropObj);
														if (LogErrorEvent != null)
															LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile " + tmpfilename + " Taken to archiving");
													}
													else
													{
														if (LogErrorEvent != null)
															LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile " + tmpfilename + " Is not Taken to archiving");
													}
													if (LogErrorEvent != null)
														LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile Changed from " + tmpfilename + " to " + LogData.LogfileName);
													if (LogErrorEvent != null)
														LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile Size " + tmpFileSize);
													if (LogErrorEvent != null)
														LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile Event count " + tmpEventCount);
													if (LogErrorEvent != null)
														LogErrorEvent("PutToLogQueue " + LogData.Device, "Logfile LastWrite " + tmpLastWrite);
												}

											}
										}
										else
										{
											if (LogErrorEvent != null)
												LogErrorEvent("PutToLogQueue", "Logdata.device.length > 0");
										}
								// This runs for every dequeued line, including lines with a null
								// or empty Device that skipped the collection bookkeeping. Such
								// lines are still appended to their file.
								if (SaveLogdata(LogData) == false)
								{
									if (LogErrorEvent != null)
										LogErrorEvent("newWriteLogThread", mLogString + " error writing data to disk ");
								}
							}
						}

						// Dropping the local is harmless: a later pass reads it only after cloning
						// a fresh queue into it.
						LogDataFileQueue = null;




						if (debuglogFileQueueDataThread == true)
						{
							dstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
							System.Diagnostics.Debug.WriteLine("newWriteLogThread - " + mLogString + " - Endtimer " + dstring + " " + mLogString);
							if (LogErrorEvent != null)
								LogErrorEvent("newWriteLogThread ", mLogString + " - Endtimer " + dstring + " " + mLogString);
						}
					}

					System.Threading.Monitor.Exit(logFileThreadStart);
					//Wait the configured amount of seconds

					System.Threading.Thread.Sleep(mLogFileTimerInterval);
					stopstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
					if (debuglogFileQueueDataThread == true)
						System.Diagnostics.Debug.WriteLine("LogFileThread afters Sleep " + mLogString + " - ThreadEndtimer " + stopstring + " " + mLogString);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in newWriteLogThread - " + mLogString + " - End " + ex.Message);
				if (Information.IsNothing(FileTimer) == false)
				{
					FileTimer.Change(5000, 5000);
					System.Diagnostics.Debug.WriteLine("Starting FileTimer Again - " + mLogString);
				}
				// Without a FileTimer a new write thread takes over, unless this one is being ended.
				else if (!(ex is System.Threading.ThreadAbortException))
				{
					// The replacement runs on the same delegate and monitor. It starts before the
					// finally below releases the monitor, so its first pass waits until this
					// thread has let go.
					logFileThread = new System.Threading.Thread(logFileThreadStart);
					logFileThread.IsBackground = true;
					logFileThread.Name = "WriteTimerlog - logFileThreadStart";
					logFileThread.Start();
				}
			}

			finally
			{
				if (Information.IsNothing(FileTimer) == false)
				{
					FileTimer.Change(5000, 5000);
					System.Diagnostics.Debug.WriteLine("Starting FileTimer Again - " + mLogString);
				}
				if (System.Threading.Monitor.IsEntered(logFileThreadStart)) System.Threading.Monitor.Exit(logFileThreadStart);
			}
		}

		/// <summary>
		/// Archives one file per pass: ArchiveFileQueueCount is 0 or 1, so the inner loop runs at
		/// most once. With the 5 s pause after each file and the 5 s sleep between passes, each
		/// file takes at least 10 s; a backlog of 30 files needs at least 300 s.
		/// </summary>
		public void ArchivingThread()
		{
			Queue ArchivingFileQueue = new Queue();
			FGGeneral.FileLogProperties FileLogPropData = new FGGeneral.FileLogProperties(); 
			//Writes the datafrom the archivequeue as zipfiles to the defined folder

			try
			{
				int ArchiveCount = 0;
				int ArchiveFileQueueCount = 0;
				string ThreadStartTimer = "";
				string ThreadEndTimer = "";
				string SleepStopstring = "";

				while (true)
				{
					// Same pattern as the write thread: the monitor is held for one archive pass,
					// including the 5 second pause after each zip, and the finally block exits it
					// if held.
					System.Threading.Monitor.Enter(ArchiveThreadStart);
					//lock the queue to make sure it is not destroyed
					lock (ArchiveQueue.SyncRoot)
					{
						//Count the number of items in the queue
						ArchiveCount = ArchiveQueue.Count;
						if (ArchiveCount > 0)
						{
							//Take the next file from the archive queue
							ArchivingFileQueue = new Queue();
							// Only the head item is taken; the rest stay in ArchiveQueue for later
							// passes and remain visible to getArchiveQueue.
							ArchivingFileQueue.Enqueue(ArchiveQueue.Dequeue());
							ArchiveFileQueueCount = ArchivingFileQueue.Count;
						}
					}
					if (debugArchiveQueueDataThread == true)
						System.Diagnostics.Debug.WriteLine("ArchivingThread Log lines in Queue " + ArchiveCount);

					//Write files to disk, first we check if there is any files at all.
					if (ArchiveFileQueueCount > 0)
					{

						for (int ctr = 1; ctr <= ArchiveFileQueueCount; ctr++)
						{
							//Get the next file in the queue, this file can be empty if we loop fast enough
							if (ArchivingFileQueue.Count > 0)
							{
								FileLogPropData = (FGGeneral.FileLogProperties)(ArchivingFileQueue.Dequeue());

								//Debug message to see the time it start to archive the logfile
								if (debugArchiveQueueDataThread == true)
								{
									ThreadStartTimer = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
									System.Diagnostics.Debug.WriteLine("ArchivingThread - " + mLogString + " - Starttimer " + ThreadStartTimer + " " + mLogString);
									if (LogErrorEvent != null)
										LogErrorEvent("ArchivingThread ", mLogString + " - Starttimer " + ThreadStartTimer + " " + mLogString);
								}

								//Raises event for showing the device is currently archiving a logfile
								if (StartArchiveEvent != null)
									StartArchiveEvent(FileLogPropData.Device, FileLogPropData.Filename, DateTime.Now);

								//Computes the md5 hash for the file, stopwatch is used for debug only to measure the need for performance upgrade of the md5 hashing
								var sw2 = new Stopwatch();
								// The hash is taken before zipping, from the file still in
								// FilePath. A missing file leaves md5 empty; UpdateLogfile still
								// fires with status 1 and that empty value, and Zipit then returns
								// false.
								sw2.Start();
								//md5 is computed
								string md5 = "";
								//if the file does not exist md5 hash is not performed
								if (System.IO.File.Exists(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename))
									md5 = ComputeMD5(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename);
								//dat stops the debug stopwatch.
								sw2.Stop();
								if (debugArchiveQueueDataThread == true)
								{
									System.Diagnostics.Debug.WriteLine("ArchivingThread - " + mLogString + " - File MD5 took " + sw2.ElapsedMilliseconds + " ms");
									if (LogErrorEvent != null)
										LogErrorEvent("ArchivingThread ", "ArchivingThread - " + mLogString + " - File MD5 took " + sw2.ElapsedMilliseconds + " ms");
								}
								//Raises an update logfile event with the computed md5, filename and paths. The status is 1
								if (UpdateLogfileEvent != null)
									UpdateLogfileEvent(FileLogPropData.Device, FileLogPropData.Filename, md5, FileLogPropData.FilePath, FileLogPropData.ArchivePath, 1);

								// The zip name is the archive path plus the log file name, and
								// Zipit appends ".zip". Example: an ArchivePath of D:\arc and a
								// Filename of a.log give D:\arc\a.log.zip.
								if (Zipit(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename, FileLogPropData.Filename, FileLogPropData.ArchivePath + "\\" + FileLogPropData.Filename))
								{


									//If the zipping is successful a LogError event reports the archiving, an UpdateArchiveStatusOnLogfile event is raised with the status archived, and a stop archive event is raised.
									if (LogErrorEvent != null)
										LogErrorEvent("ArchivingThread", "Archived " + FileLogPropData.Filename + " to " + FileLogPropData.ArchivePath);
									// Status 3 marks a successful archive and status 2 marks a
									// failed one; status 1 was sent above once the hash was
									// computed.
									if (UpdateArchiveStatusOnLogfileEvent != null)
										UpdateArchiveStatusOnLogfileEvent(FileLogPropData.Device, FileLogPropData.Filename, true, 3);
									if (StopArchiveEvent != null)
										StopArchiveEvent(FileLogPropData.Device, FileLogPropData.Filename, DateTime.Now);


									//Remove the file that has been successfully zipped.
									if (System.IO.File.Exists(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename))
									{
										// The delete runs after status 3 and StopArchive have been
										// raised, so a failed delete leaves the source in place
										// while it is already reported as archived.
										try
										{
											var teststopwatch = new Stopwatch();
											teststopwatch.Start();
											// StartFileCheck waits until the file can be opened
											// with FileShare.None, so the delete is not tried
											// while a writer still has it open. It gives up after
											// 10 attempts and the delete is attempted anyway; a
											// failure there is only reported through LogError.
											StartFileCheck(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename);
											teststopwatch.Stop();
											System.Diagnostics.Debug.WriteLine("Filecheck lasted " + teststopwatch.Elapsed);

											// File.Delete raises no error if the file has gone
											// meanwhile.
											System.IO.File.Delete(FileLogPropData.FilePath + "\\" + FileLogPropData.Filename);
										}
										catch (Exception ex)
										{
											if (LogErrorEvent != null)
												LogErrorEvent("ArchivingThread - Delete logfile : " + FileLogPropData.Device + " - " + FileLogPropData.FilePath + "\\" + FileLogPropData.Filename, ex.Message);
										}
									}


								}
								else
								{
									//If the zipping was a failure, the update archive status on log file is set to fail, a LogError event is raised withthe information of the failed zip and a passed stop archive event.
									if (LogErrorEvent != null)
										LogErrorEvent("ArchivingThread", "Failed to Zip the file");
									if (UpdateArchiveStatusOnLogfileEvent != null)
										UpdateArchiveStatusOnLogfileEvent(FileLogPropData.Device, FileLogPropData.Filename, false, 2);
									if (StopArchiveEvent != null)
										StopArchiveEvent(FileLogPropData.Device, FileLogPropData.Filename, DateTime.Now);
								}






								if (debugArchiveQueueDataThread == true)
								{
									ThreadEndTimer = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
									System.Diagnostics.Debug.WriteLine("ArchivingThread - " + mLogString + " - Endtimer " + ThreadEndTimer + " " + mLogString);
									if (LogErrorEvent != null)
										LogErrorEvent("ArchivingThread ", mLogString + " - Endtimer " + ThreadEndTimer + " " + mLogString);
								}
								//The sleeper is between each zip's
								System.Threading.Thread.Sleep(5000);
							}
						}
						ArchivingFileQueue = null;
					}
					// Reset here because it is only assigned when the queue held items; otherwise
					// an empty pass would enter the loop with the previous count.
					ArchiveFileQueueCount = 0;

					System.Threading.Monitor.Exit(ArchiveThreadStart);
					System.Threading.Thread.Sleep(5000);
					SleepStopstring = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss.fff");
					if (debugArchiveQueueDataThread == true)
						System.Diagnostics.Debug.WriteLine("ArchivingThread afters Sleep " + mLogString + " - ThreadEndtimer " + SleepStopstring + " " + mLogString);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in ArchivingThread - " + mLogString + " - End " + ex.Message);
				if (LogErrorEvent != null)
					LogErrorEvent("Error in ArchivingThread", mLogString + " - End " + ex.Message);
				// No replacement thread is started here. Unless ArchiveTimer is set, an exception
				// that leaves the loop ends archiving for this object, while PutToArchiveQueue
				// keeps accepting items.
				if (Information.IsNothing(ArchiveTimer) == false)
				{
					ArchiveTimer.Change(5000, 5000);
					System.Diagnostics.Debug.WriteLine("Starting FileTimer Again - " + mLogString);
				}
			}
			finally
			{
				if (Information.IsNothing(ArchiveTimer) == false)
				{
					ArchiveTimer.Change(5000, 5000);
					System.Diagnostics.Debug.WriteLine("Starting FileTimer Again - " + mLogString);
				}
				if (System.Threading.Monitor.IsEntered(ArchiveThreadStart)) System.Threading.Monitor.Exit(ArchiveThreadStart);
				ArchivingFileQueue = null;
				FileLogPropData = null;
			}
		}

		/// <summary>
		/// Polls for exclusive access to the file: it opens with FileShare.None, retrying every 5 s
		/// for up to 10 attempts, which is about 45 s in total. It returns quietly either way, so
		/// callers cannot tell whether the file became free.
		/// </summary>
		public void StartFileCheck(string Filename)
		{
			int i = 0;
			while (true)
			{
				try
				{
					i += 1;
					// The exclusive open is only a probe; the stream is closed at once when the
					// using block is left.
					using (System.IO.FileStream File = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))

					{
						System.Diagnostics.Debug.WriteLine("!!!!!!!!!!!!!!!!!!!!! " + Filename + " Will be put to process queue");
						if (LogErrorEvent != null)
							LogErrorEvent("StartFileCheck", "!!!!!!!!!!!!!!!!!!!!! " + Filename + " Will be put to process queue. File has been checked " + i + " Time's");
						break;
					}

				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error in StartCheck " + ex.Message);
				}
				System.Diagnostics.Debug.WriteLine("Trying to check file again, checked : " + i + " Time/s");
				if (LogErrorEvent != null)
					LogErrorEvent("StartFileCheck", "Trying to check file again, checked : " + i + " Time/s");
				// The count is checked after the report, so the tenth failure is reported before
				// returning, and no sleep follows the last attempt: 10 attempts with 9 pauses of 5
				// s.
				if (i == 10)
					return;
				System.Threading.Thread.Sleep(5000);
			}
		}

		/// <summary>
		/// Appends one line to LogFilePath\LogfileName, creating the file if it does not exist. The
		/// FileShare.ReadWrite setting lets other readers and writers keep the file open. It
		/// returns false on null input or on any I/O error, and never throws.
		/// </summary>
		public bool SaveLogdata(FGGeneral.LogFileQueueData Logdata)
		{
			try
			{
				if (Information.IsNothing(Logdata))
					return false;

				try
				{
					// The folder must already exist: FileMode.Append creates a missing file but
					// not its directory, and that failure returns false.
					string logfilePath = Logdata.LogFilePath + "\\" + Logdata.LogfileName;
					using (System.IO.FileStream fs = new System.IO.FileStream(logfilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))

					{
						using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs))

						{

							//Writes to disk
							if (Information.IsNothing(Logdata.FileType))
								writer.WriteLine(Logdata.LogDate + " " + Logdata.Device + " " + Logdata.EventData);
							else if (Logdata.FileType == FGGeneral.LogFileType.SnmpTrapsFile || Logdata.FileType == FGGeneral.LogFileType.SYSLOG)
//Writes SNmp Traps and syslog messages
								writer.WriteLine(Logdata.LogDate + " " + Logdata.Device + " " + Logdata.EventData);
							else if (Logdata.FileType == FGGeneral.LogFileType.IISLogFile)
//Writes IIS messages
								writer.WriteLine(Logdata.EventData);
							else if (Logdata.FileType == FGGeneral.LogFileType.ExchangeLogFile)
//Writes Exchange messages
								writer.WriteLine(Logdata.LogDate + "\t" + Logdata.LogSeverityText + "\t" + Logdata.Device + "\t" + Logdata.EventData);


							// Only devices already in LogFileCollection are updated; this method
							// never adds one.
							if (Information.IsNothing(Logdata.Device) == false)
								if (Logdata.Device.Length > 0)
									if (LogFileCollection.Contains(Logdata.Device))
									{
										// fs.Length is read before the writer is flushed on
										// dispose, so the stored size can lag behind the bytes of
										// this line.
										NewLateBinding.LateSetComplex(LogFileCollection[Logdata.Device], null, "filesize", new object[] {fs.Length}, null, null, false, true);
										// LastWrite is the local time of this append, not the file
										// system's timestamp.
										NewLateBinding.LateSetComplex(LogFileCollection[Logdata.Device], null, "lastwrite", new object[] {DateTime.Now}, null, null, false, true);
									}
						}
					}

					// Reached only after both using blocks have disposed. Dispose flushes the
					// writer, so a disk error during that flush is thrown before this return and
					// comes back as false.
					return true;

				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine("Error in SaveLogData - End" + ex.Message);
					return false;
				}
				finally
				{
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Error in SaveLogdata " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Zips FilePath as the single entry ZipFilename into ZipPath + ".zip", replacing any
		/// existing archive of that name. It returns false if the source is missing or anything
		/// throws. It does not delete the source.
		/// </summary>
		public bool Zipit(string FilePath, string ZipFilename, string ZipPath)
		{
			try
			{
				if (System.IO.File.Exists(FilePath))
				{
					int buffer = 8096;
					Console.WriteLine(FilePath);
//Zip exist? delete it and create new one
					if (System.IO.File.Exists(ZipPath + ".zip"))
					{
						Console.WriteLine("ZIP File already exist " + ZipPath + ".zip");
						if (LogErrorEvent != null)
							LogErrorEvent("ZipIt", "Archive Error - Zip fil eksisterer allerede " + ZipPath + ".zip" + " - sletter arkivet");
						System.IO.File.Delete(ZipPath + ".zip");
					}
					if (System.IO.File.Exists(ZipPath + ".zip") == false)
					{
						if (LogErrorEvent != null)
							LogErrorEvent("ZipIt", "Putting " + FilePath + " To Zip Archive : " + ZipPath + ".zip");
						// The zip stream owns the file it wraps; the using declaration closes both
						// when an exception leaves this block part-way through.
						using ICSharpCode.SharpZipLib.Zip.ZipOutputStream oZipOutputStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(ZipPath + ".zip"));
						// SharpZipLib levels run from 0, stored, to 9, smallest.
						oZipOutputStream.SetLevel(5);
						using (System.IO.FileStream oFileStream = System.IO.File.OpenRead(FilePath))
						{
							// Reads are at most 8096 bytes. A smaller file gets a buffer one byte
							// longer than itself, so a 100-byte file uses a 101-byte buffer and is
							// read in one call, then a zero-length read ends the loop. An empty
							// file gets a 1-byte buffer.
							byte[] MyByteArray;
							//The buffer is the size of the file, at most the buffer size
							if (oFileStream.Length > buffer)
								MyByteArray = new byte[buffer];
							else
								MyByteArray = new byte[(int)(oFileStream.Length) + 1];
							int bytesRead;

							ICSharpCode.SharpZipLib.Zip.ZipEntry oZipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(ZipFilename);
							// The entry holds only the bare file name, so the archive stores no
							// folder path.
							oZipOutputStream.PutNextEntry(oZipEntry);

							do
							{
								bytesRead = oFileStream.Read(MyByteArray, 0, MyByteArray.Length);
								oZipOutputStream.Write(MyByteArray, 0, bytesRead);
							} while (!(bytesRead <= 0));

							Console.WriteLine("Adding file : to zip " + FilePath);
							// Finish writes the zip's central directory, without which the archive
							// cannot be opened. Close also closes the FileStream from File.Create,
							// so the file is complete on disk before true is returned.
							oZipOutputStream.Finish();



							oZipOutputStream.Close();


						}


					}
				}
				else
				{
					if (LogErrorEvent != null)
						LogErrorEvent("ZipIt", "Archive Error - Source fil eksisterer ikke " + FilePath + " Zip arkivering afsluttet");
					return false;
				}


				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error in Zipit " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns the MD5 of the file as 32 lowercase hex characters, or an empty string on any
		/// error. FileMode.Open with the default sharing fails while another process holds the file
		/// open for writing.
		/// </summary>
		public string ComputeMD5(string Filename)
		{
			try
			{
				string hashstr = "";
				//file stream for your file
				using (System.IO.FileStream file = new System.IO.FileStream(Filename, System.IO.FileMode.Open))
				{
					System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
					// The result is read back from md5.Hash rather than from the return value;
					// both hold the same bytes once ComputeHash has run.
					md5.ComputeHash(file);
					//string of "hash"
					//MD5 hash is a 32 character string that you can store in the database and use for comparison when required
					hashstr = BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
				}
				return hashstr;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error in ComputeMD5 " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Same result as ComputeMD5, but the whole file is read into memory first, so memory use
		/// grows with the size of the file.
		/// </summary>
		public string ComputeMD5New(string Filename)
		{
			// Hashes the contents of the file and returns
			// the value thereof as a string type.
			try
			{
				System.Security.Cryptography.MD5 md5CryptRead = new System.Security.Cryptography.MD5CryptoServiceProvider();

				// File.ReadAllBytes fails for files of 2 GB or more; that failure, like any other,
				// returns an empty string.
				md5CryptRead.ComputeHash(System.IO.File.ReadAllBytes(Filename));

				return BitConverter.ToString(md5CryptRead.Hash).Replace("-", "").ToLower();

			}
			catch (Exception ex)
			{
				Console.WriteLine("Error in ComputeMD5 " + ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Returns the SHA-256 as Base64, which is 44 characters, not hex like the MD5 methods. It
		/// returns an empty string on error. If hashing throws, FileCheck is not closed.
		/// </summary>
		public string ComputeSHA256(string Filename)
		{
			try
			{
				// FileShare.Read lets other readers in, but the open fails while another handle
				// has write access, which SaveLogdata holds during each append.
				System.IO.FileStream FileCheck = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 8192);
				System.Security.Cryptography.SHA256 sha256 = new System.Security.Cryptography.SHA256Managed();
				sha256.ComputeHash(FileCheck);
				FileCheck.Close();
				return Convert.ToBase64String(sha256.Hash);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error in ComputeMD5 " + ex.Message);
				return "";
			}
		}
	}
}

#pragma warning restore 1591

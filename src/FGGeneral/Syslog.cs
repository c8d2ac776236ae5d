using System;
using System.Runtime.Serialization;
using System.Text;

namespace FGGeneral
{
    /// <summary>
    /// One received syslog datagram. Facility and Severity come from its leading &lt;PRI&gt;;
    /// ToString gives the message text after it.
    /// </summary>
    [DataContract]
    public class SyslogPacket
    {
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public string IPAddress { get; set; }
        [DataMember] public byte[] Data { get; set; }
        [DataMember] public int Facility { get; set; }
        [DataMember] public int Severity { get; set; }

        /// <summary>
        /// ReceivedData must not be null: GetString throws on null here, while ToString substitutes
        /// an empty array.
        /// </summary>
        public SyslogPacket(DateTime ReceivedDate, string SenderAddress, byte[] ReceivedData, bool ParsePriority)
        {
            Date = ReceivedDate;
            IPAddress = SenderAddress;
            Data = ReceivedData;
            int pri;
            string text = Encoding.UTF8.GetString(Data);
            int close = text.IndexOf('>');
            // Needs at least one character between '<' and '>'. With "<>", a non-number, or
            // ParsePriority false, Facility and Severity stay 0.
            if (ParsePriority && text.StartsWith("<") && close > 1 && int.TryParse(text.Substring(1, close - 1), out pri))
            {
                // With "<34>", pri is 34, so Facility is 34 / 8 = 4 and Severity is 34 % 8 = 2.
                Facility = pri / 8;
                Severity = pri % 8;
            }
        }

        public override string ToString()
        {
            // Trailing NUL characters are dropped, such as the zero byte of a buffer one longer
            // than the message.
            string text = Encoding.UTF8.GetString(Data ?? new byte[0]).TrimEnd('\0');
            int close = text.IndexOf('>');
            // Unlike the constructor, this does not check that the bracketed part is a number, so
            // "<ab>x" returns "x".
            return text.StartsWith("<") && close > 1 ? text.Substring(close + 1) : text;
        }
    }

    public enum LogFileType
    {
        SYSLOG,
        SnmpTrapsFile,
        IISLogFile,
        ExchangeLogFile
    }

    /// <summary>
    /// One line waiting in LogfileLogging's queue for its file.
    /// </summary>
    public class LogFileQueueData
    {
        public string Device { get; set; }
        public string LogFilePath { get; set; }
        public string LogfileName { get; set; }
        public string LogDate { get; set; }
        public string LogSeverityText { get; set; }
        public string EventData { get; set; }
        public LogFileType? FileType { get; set; }
        public bool PutToArchive { get; set; }
        public string ArchiveFolder { get; set; }
    }

    /// <summary>
    /// The file a device is currently logged to; LogfileLogging also sets these members late-bound.
    /// </summary>
    public class FileLogProperties
    {
        public string Device { get; set; }
        public string Filename { get; set; }
        public string FilePath { get; set; }
        public string ArchivePath { get; set; }
        public string ArchiveFilename { get; set; }
        public long FileSize { get; set; }
        public long EventCount { get; set; }
        public DateTime LastWrite { get; set; }
    }

    [global::Microsoft.VisualBasic.CompilerServices.StandardModule]
    public sealed class mdSyslogFunctions
    {
        /// <summary>
        /// ToUniversalTime treats Kind Unspecified as local time and returns a Utc value unchanged.
        /// </summary>
        public static DateTime DateTimeToUtc(DateTime LocalTime)
        {
            return LocalTime.ToUniversalTime();
        }
    }
}

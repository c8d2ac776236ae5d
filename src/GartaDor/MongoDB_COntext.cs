/*
 * Stores incoming syslog packets in MongoDB, and keeps a second, field-by-field copy of events
 * that come from one firewall source. The constructor reads a connection string from application
 * settings and resolves a database and two collections, syslog and Firepower. InsertSyslog writes
 * each packet to syslog. When the packet's source address text matches a fixed literal, it also
 * passes the packet's text through ParseFirepowerEvent and writes the result to Firepower.
 * Exceptions inside the try blocks become debug output only, and InsertSyslog always returns null.
 */
using System;
using System.Diagnostics;
using FGGeneral;
using Microsoft.VisualBasic;
using MongoDB.Bson;
using MongoDB.Driver;

namespace GartaDor
{
    public class MongoDB_COntext
    {
        private string _Server;
        private string _Username;
        private string _Password;
        private int _ServerPort;

        private MongoClient _MongoClient;
        private IMongoCollection<BsonDocument> _syslogCollection;
        private IMongoCollection<BsonDocument> _FirepowerCollection;
        private IMongoDatabase _MongoDatabase;
        private MongoDatabaseSettings _MongoDatabaseSettings;
        private string _ConnectionString;

        /// <summary>
        /// Server and database come from the MongoDBConnectionString setting (the database is the
        /// connection string's path), so the constructor arguments do not affect which server or
        /// database is used. Construction failures, an empty setting included, are only written to
        /// debug output, which leaves the collection fields null. InsertSyslog checks those fields
        /// before use.
        /// </summary>
        public MongoDB_COntext(string Server, string Username, string Password, string Database)
        {
            // This read sits outside the try block, so an exception from the configuration system
            // itself reaches the caller instead of being logged.
            _ConnectionString = System.Configuration.ConfigurationManager.AppSettings["MongoDBConnectionString"];

            try
            {
                _MongoClient = new MongoClient(_ConnectionString);
                // The connection string is parsed a second time only to take its path as the
                // database name; for example, a string ending in /logs selects the database logs.
                _MongoDatabase = _MongoClient.GetDatabase(MongoUrl.Create(_ConnectionString).DatabaseName);

                _syslogCollection = _MongoDatabase.GetCollection<BsonDocument>("syslog");
                _FirepowerCollection = _MongoDatabase.GetCollection<BsonDocument>("Firepower");
            }
            catch (Exception ex)
            {
                // Only the message is logged. If the failure comes after the client is created,
                // _MongoClient stays set while the collection fields remain null.
                Debug.WriteLine("Error in New " + ex.Message);
            }
        }

        public object getDatabaseInfo()
        {
            try
            {
                BsonDocument cmdBuildInfo = new BsonDocument("buildinfo", 1);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public object Query(string CollectionName)
        {
            try
            {
                if (_MongoClient != null)
                {
                    if (_MongoDatabase != null)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Each packet produces one syslog document. Source is the address text, Date is the
        /// packet's own date, UTC comes from the local clock at insert time, and Event holds the
        /// packet's full text.
        /// </summary>
        public object InsertSyslog(SyslogPacket Syslog)
        {
            try
            {
                if (_syslogCollection != null)
                {
                    BsonDocument doc = new BsonDocument();
                    doc.Add("Source", Syslog.IPAddress.ToString());
                    doc.Add("Date", Syslog.Date);
                    // The value comes from DateTime.Now rather than Syslog.Date, so it records
                    // when the row was written, not when the event occurred.
                    doc.Add("UTC", mdSyslogFunctions.DateTimeToUtc(DateTime.Now));
                    doc.Add("Severity", Syslog.Severity);
                    doc.Add("Facility", Syslog.Facility);
                    doc.Add("Event", Syslog.ToString());
                    // If this insert throws, control jumps straight to the catch, so the Firepower
                    // insert below is skipped for that packet.
                    _syslogCollection.InsertOne(doc);
                }

                if (_FirepowerCollection != null)
                {
                    // Firepower
                    if ((Syslog.IPAddress ?? "") == "192.168.45.45")
                    {
                        // The parser receives the same text that was stored as Event above.
                        _FirepowerCollection.InsertOne(ParseFirepowerEvent(Syslog, Syslog.ToString()));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from either insert or from parsing ends here with an empty debug
                // line, and the packet is not retried.
                Debug.WriteLine("");
            }

            return null;
        }

        /// <summary>
        /// Returns the filled document only when the whole parse completes. An empty or null event
        /// text, or any exception, yields null, because b is assigned only after the loop finishes.
        /// </summary>
        private BsonDocument ParseFirepowerEvent(SyslogPacket Syslog, string inEvent)
        {
            BsonDocument b = null;
            BsonDocument EventDoc = new BsonDocument();

            try
            {
                if (!string.IsNullOrEmpty(inEvent))
                {
                    EventDoc.Add("Source", Syslog.IPAddress.ToString());
                    EventDoc.Add("Date", Syslog.Date);
                    EventDoc.Add("UTC", mdSyslogFunctions.DateTimeToUtc(DateTime.Now));

                    // Everything before the first occurrence of "Protocol" is dropped. If the text
                    // has no "Protocol", IndexOf returns -1 and Remove throws
                    // ArgumentOutOfRangeException, so the method returns null.
                    int inx = inEvent.IndexOf("Protocol");
                    inEvent = inEvent.Remove(0, inx);
                    // Segments are cut on comma followed by space; for example, "Protocol: TCP,
                    // SrcPort: 443, Policy: Default Access" gives three segments.
                    string[] tmpEvents = Strings.Split(inEvent, ", ");
                    // BsonDocument.Add rejects a repeated field name by default. A label that
                    // appears twice in one event therefore throws, and the catch makes the whole
                    // result null.
                    foreach (string evt in tmpEvents)
                    {
                        // The first word is the label with its colon. A segment needs at least one
                        // more word to be considered.
                        string[] tmpEventString = Strings.Split(Strings.Trim(evt), " ");
                        if (tmpEventString.Length > 1)
                        {
                            // Labels use one of two extraction styles. Cases using
                            // tmpEventString[1] keep only the first word after the label, so
                            // "SrcPort: 443" stores "443". Cases using Replace or Remove keep the
                            // whole rest of the segment, so "Policy: Default Access" stores
                            // "Default Access".
                            switch (tmpEventString[0])
                            {
                                case "Protocol:":
                                    EventDoc.Add("Protocol", tmpEventString[1]);
                                    break;
                                case "SrcIP:":
                                    EventDoc.Add("SrcIP", tmpEventString[1]);
                                    break;
                                case "DstIP:":
                                    EventDoc.Add("DstIP", tmpEventString[1]);
                                    break;
                                case "SrcPort:":
                                    EventDoc.Add("SrcPort", tmpEventString[1]);
                                    break;
                                case "DstPort:":
                                    EventDoc.Add("DstPort", tmpEventString[1]);
                                    break;
                                case "TCPFlags:":
                                    EventDoc.Add("TCPFlags", tmpEventString[1]);
                                    break;
                                case "IngressInterface:":
                                    EventDoc.Add("IngressInterface", tmpEventString[1]);
                                    break;
                                case "EgressInterface:":
                                    EventDoc.Add("EgressInterface", tmpEventString[1]);
                                    break;
                                case "DE:":
                                    EventDoc.Add("DE", evt.Replace("DE: ", ""));
                                    break;
                                case "Policy:":
                                    EventDoc.Add("Policy", evt.Replace("Policy: ", ""));
                                    break;
                                case "ConnectType:":
                                    EventDoc.Add("ConnectType", tmpEventString[1]);
                                    break;
                                case "AccessControlRuleName:":
                                    // The stored key is spelled AccessControlRulename here;
                                    // likewise Username and InitiatorPacket below differ from
                                    // their labels, and queries against Firepower must use the
                                    // stored spellings.
                                    EventDoc.Add("AccessControlRulename", tmpEventString[1]);
                                    break;
                                case "AccessControlRuleAction:":
                                    EventDoc.Add("AccessControlRuleAction", tmpEventString[1]);
                                    break;
                                case "UserName:":
                                    EventDoc.Add("Username", evt.Replace("UserName: ", ""));
                                    break;
                                case "InitiatorPackets:":
                                    EventDoc.Add("InitiatorPacket", tmpEventString[1]);
                                    break;
                                case "ResponderPackets:":
                                    EventDoc.Add("ResponderPackets", tmpEventString[1]);
                                    break;
                                case "InitiatorBytes:":
                                    EventDoc.Add("InitiatorBytes", tmpEventString[1]);
                                    break;
                                case "ResponderBytes:":
                                    EventDoc.Add("ResponderBytes", tmpEventString[1]);
                                    break;
                                case "NAPPolicy:":
                                    // Eleven characters is the length of "NAPPolicy: " (nine
                                    // letters, colon, space), so the whole remaining value is
                                    // kept. The same count also fits "UserAgent: " further down.
                                    EventDoc.Add("NAPPolicy", evt.Remove(0, 11));
                                    break;
                                case "DNSResponseType:":
                                    EventDoc.Add("DNSResponseType", evt.Replace("DNSResponseType: ", ""));
                                    break;
                                case "Sinkhole:":
                                    EventDoc.Add("Sinkhole", evt.Replace("Sinkhole: ", ""));
                                    break;
                                case "URLCategory:":
                                    EventDoc.Add("URLCategory", evt.Replace("URLCategory: ", ""));
                                    break;
                                case "URLReputation:":
                                    EventDoc.Add("URLReputation", evt.Replace("URLReputation: ", ""));
                                    break;
                                case "ICMPType:":
                                    EventDoc.Add("ICMPType", tmpEventString[1]);
                                    break;
                                case "ICMPCode:":
                                    EventDoc.Add("ICMPCode", tmpEventString[1]);
                                    break;
                                case "Client:":
                                    EventDoc.Add("Client", tmpEventString[1]);
                                    break;
                                case "ApplicationProtocol:":
                                    EventDoc.Add("ApplicationProtocol", evt.Replace("ApplicationProtocol: ", ""));
                                    break;
                                case "WebApplication:":
                                    EventDoc.Add("WebApplication", evt.Replace("WebApplication: ", ""));
                                    break;
                                case "UserAgent:":
                                    EventDoc.Add("UserAgent", evt.Remove(0, 11));
                                    break;
                                case "DNSQuery:":
                                    EventDoc.Add("DNSQuery", tmpEventString[1]);
                                    break;
                                case "ClientVersion:":
                                    EventDoc.Add("ClientVersion", tmpEventString[1]);
                                    break;
                                case "HTTPResponse:":
                                    EventDoc.Add("HTTPResponse", tmpEventString[1]);
                                    break;
                                case "DNSRecordType:":
                                    EventDoc.Add("DNSRecordType", evt.Replace("DNSRecordType: ", ""));
                                    break;
                                case "AccessControlRuleReason:":
                                    EventDoc.Add("AccessControlRuleReason", tmpEventString[1]);
                                    break;
                                case "URL:":
                                    EventDoc.Add("URL", evt.Replace("URL: ", ""));
                                    break;
                                case "DNS_TTL:":
                                    EventDoc.Add("DNS_TTL", tmpEventString[1]);
                                    break;
                                case "ReferencedHost:":
                                    EventDoc.Add("ReferencedHost", tmpEventString[1]);
                                    break;

                                case "HTTPReferer:":
                                    EventDoc.Add("HTTPReferer", tmpEventString[1]);
                                    break;

                                case "IPSCount:":
                                    EventDoc.Add("IPSCount", tmpEventString[1]);
                                    break;

                                // Segments whose first word is "like" are dropped without any
                                // debug output.
                                case "like":
                                    break;

                                // Labels not listed in this switch never reach the document; only
                                // an empty debug line is written.
                                default:
                                    Debug.WriteLine("");
                                    break;
                            }
                        }
                        else
                        {
                            // A single-word segment, such as a label with no value, is skipped.
                            Debug.WriteLine("");
                        }
                    }
                    // Assigning b only after the loop ensures that a partly filled document is
                    // never returned when a later segment throws.
                    b = EventDoc;
                }
            }
            catch (Exception)
            {
                Debug.WriteLine("");
            }

            return b;
        }
    }
}

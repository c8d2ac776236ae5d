/*
 * Creates, removes and reads Cisco IP SLA monitor rows over SNMP, and fetches a few Cisco and LLDP
 * tables from starting OIDs. setSNMP_IPSLA_Monitor asks getNextIPSLAIndex for a free row index and
 * stages one SNMP_Data_Value per column under that index. It sends them in one SNMPSetArray call,
 * then sets the row status to 1 and saves the running config. clearSNMP_IPSLA_Monitor removes a
 * row by index, and readLatestIPSLA_MonitorValue reads its result through SNMPGet, which opens and
 * disposes its own Snmp session on each call. Each public method catches its own exceptions and
 * reports failure through its return value instead of throwing.
 */
using FGGeneral;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Org.Snmp.Snmp_pp;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace NSSnmpInfo
{
    public partial class SNMP_Info
    {
        #region IP Sla Monitoring
        /// <summary>
        /// Status is true, and IPSLAIndex holds the new row, only when both the bulk set and the
        /// activating set succeed. Otherwise StatusText carries the device's text, or a fixed
        /// message if an exception was caught. The chosen index is written back into
        /// IPSLA_Monitor.rttMonCtrlAdminIndex, so the caller's object is changed. The read
        /// community is used for the index walk and the config save, and the write community for
        /// the sets.
        /// </summary>
        public SNMP_IPSLAData setSNMP_IPSLA_Monitor(string ipaddress, string readcommunity, string writecommunity, int Version, SNMP_rttMonitor IPSLA_Monitor)
        {
            SNMP_IPSLAData functionReturnValue = default(SNMP_IPSLAData);
            SNMP_IPSLAData retVal = new SNMP_IPSLAData();

            try
            {
                SNMP_Data snmpData = new SNMP_Data();
                var snmpValues = new ArrayList();
                SNMP_Data_Value myData;

                // The index comes from a walk of the existing rows. A result of 0 or -1 means no
                // free index was found or the walk failed, and then no columns are staged.
                int nextIndex = getNextIPSLAIndex(ipaddress, readcommunity, Version);
                if (nextIndex > 0)
                {
                    IPSLA_Monitor.rttMonCtrlAdminIndex = nextIndex;

                    // Each protocol branch writes a different set of columns. ICMP echo sends the
                    // OID target address and the request size. UDP echo sends the string target
                    // address instead of the OID one. UDP jitter adds the target port and control
                    // enable. Any other protocol value stages nothing.
                    if (IPSLA_Monitor.rttMonEchoAdminProtocol == IPSLA_RTT_Monitor_Protocols.ipIcmpEcho)
                    {
                        // The row-status column is written first with 5, createAndWait in the
                        // SNMPv2 RowStatus convention, so the row is created without being active.
                        // It is switched to 1 only after the bulk set succeeds.
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.9." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, 5);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.4." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminRttType);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminProtocol);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.3." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtStr, IPSLA_Monitor.rttMonCtrlAdminTag);
                        snmpValues.Add(myData);
                        // The source address is optional. It is sent only when it is non-null and
                        // non-empty; otherwise the column is left out of the set.
                        if (!Information.IsNothing(IPSLA_Monitor.rttMonEchoAdminSourceAddress))
                            if (IPSLA_Monitor.rttMonEchoAdminSourceAddress.Length > 0)
                            {
                                myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtOID, IPSLA_Monitor.rttMonEchoAdminSourceAddress);
                                snmpValues.Add(myData);
                            }
                        // The target is sent as a dtOID value, unlike the UDP echo branch, which
                        // uses a string column.
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.2." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtOID, IPSLA_Monitor.rttMonEchoAdminTartgetAddress);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminFrequency);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.3." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminPktDataRequestSize);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.2." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtUint, IPSLA_Monitor.rttMonScheduleAdminRttStartTime);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonScheduleAdminRttLife);
                        snmpValues.Add(myData);
                        // Column 1.1.10 is set to 1 here and in the jitter branch, but not in the
                        // UDP echo branch.
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.10." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, 1);
                        snmpValues.Add(myData);
                    }
                    else if (IPSLA_Monitor.rttMonEchoAdminProtocol == IPSLA_RTT_Monitor_Protocols.udpEcho)
                    {
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.9." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, 5);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.4." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminRttType);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminProtocol);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.3." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtStr, IPSLA_Monitor.rttMonCtrlAdminTag);
                        snmpValues.Add(myData);
                        // UDP echo sends its target as the dtStr column 2.1.11 instead of the
                        // dtOID column 2.1.2 that the other two branches use.
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.11." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtStr, IPSLA_Monitor.rttMonEchoAdminTartgetAddressString);
                        snmpValues.Add(myData);
                        if (!Information.IsNothing(IPSLA_Monitor.rttMonEchoAdminSourceAddress))
                            if (IPSLA_Monitor.rttMonEchoAdminSourceAddress.Length > 0)
                            {
                                myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtOID, IPSLA_Monitor.rttMonEchoAdminSourceAddress);
                                snmpValues.Add(myData);
                            }
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminFrequency);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.2." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtUint, IPSLA_Monitor.rttMonScheduleAdminRttStartTime);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonScheduleAdminRttLife);
                        snmpValues.Add(myData);
                    }
                    else if (IPSLA_Monitor.rttMonEchoAdminProtocol == IPSLA_RTT_Monitor_Protocols.udpJitter)
                    {
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.9." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, 5);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.4." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminRttType);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminProtocol);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.3." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtStr, IPSLA_Monitor.rttMonCtrlAdminTag);
                        snmpValues.Add(myData);
                        if (!Information.IsNothing(IPSLA_Monitor.rttMonEchoAdminSourceAddress))
                            if (IPSLA_Monitor.rttMonEchoAdminSourceAddress.Length > 0)
                            {
                                myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtOID, IPSLA_Monitor.rttMonEchoAdminSourceAddress);
                                snmpValues.Add(myData);
                            }
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.2." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtOID, IPSLA_Monitor.rttMonEchoAdminTartgetAddress);
                        snmpValues.Add(myData);
                        // Only the jitter branch sends the target port and the control-enable
                        // column, both as integers.
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.5." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminTargetPort);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.2.1.8." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonEchoAdminControlEnable);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.6." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonCtrlAdminFrequency);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.2." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtUint, IPSLA_Monitor.rttMonScheduleAdminRttStartTime);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.5.1.1." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, IPSLA_Monitor.rttMonScheduleAdminRttLife);
                        snmpValues.Add(myData);
                        myData = new SNMP_Data_Value("1.3.6.1.4.1.9.9.42.1.2.1.1.10." + IPSLA_Monitor.rttMonCtrlAdminIndex, SNMP_DataType.dtInt, 1);
                        snmpValues.Add(myData);
                    }
                }

                // All staged columns go out in one SNMPSetArray call. The row is activated only if
                // that call reports success.
                snmpData = SNMPSetArray(ipaddress, writecommunity, Version, snmpValues);
                if (snmpData.Status)
                {
                    // Activation is a separate set to the row-status column, sent only after the
                    // device accepted the column values.
                    SNMP_Data response = SNMPSet(ipaddress, writecommunity, Version, "1.3.6.1.4.1.9.9.42.1.2.1.1.9." + IPSLA_Monitor.rttMonCtrlAdminIndex, 1, SNMP_DataType.dtInt);
                    if (response.Status)
                    {
                        // The running config is saved only after activation succeeded. Its result
                        // is not checked, so Status reflects only the two sets.
                        CiscoSaveRunningConfig(ipaddress, readcommunity, writecommunity, Version);
                        retVal.Status = true;
                        retVal.IPSLAIndex = IPSLA_Monitor.rttMonCtrlAdminIndex;
                    }
                    else
                    {
                        retVal.Status = false;
                        retVal.StatusText = response.StatusText;
                    }
                }
                else
                {
                    // A failed bulk set passes the device's status and text straight through, and
                    // the row is not activated.
                    retVal.Status = snmpData.Status;
                    retVal.StatusText = snmpData.StatusText;
                }

                functionReturnValue = retVal;
            }
            catch (Exception ex)
            {
                // Any exception, including one raised inside the index lookup or the set helpers,
                // ends here with a fixed StatusText. The exception message goes only to the debug
                // output.
                Debug.WriteLine("Error in setSNMP_IPSLA_Monitor " + ex.Message);
                retVal.Status = false;
                retVal.StatusText = "Failed to Add IP SLA Monitor";
                functionReturnValue = retVal;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Returns the lowest unused row index from 1 to 255, or 1 when the walk finds no rows, or
        /// -1 on any exception. For example, existing rows 1, 2 and 4 give 3. If every index from 1
        /// to 255 is taken, the loop ends and the default 0 is returned.
        /// </summary>
        public int getNextIPSLAIndex(string ipaddress, string readCommunity, int version)
        {
            int functionReturnValue = default;
            try
            {
                SNMPWalkCollection snmpWalkCollection;
                var ipslaIndexes = new SortedList();
                string[] oidArray = null;

                // Walks column 1.1.2 of the admin table. Each returned OID ends in its row index,
                // so an OID ending in ...1.1.2.7 gives 7.
                snmpWalkCollection = WalkSubTree(ipaddress, readCommunity, version, "1.3.6.1.4.1.9.9.42.1.2.1.1.2");
                if (snmpWalkCollection.Count > 0)
                    foreach (SNMP_Walk_Data snmp_Data in snmpWalkCollection)
                    {
                        oidArray = snmp_Data.OID.Split('.');
                        // The last arc is used as both key and value. SortedList.Add throws on a
                        // duplicate key, and Conversions.ToInteger throws on a non-numeric arc;
                        // either case lands in the catch and yields -1.
                        ipslaIndexes.Add(Conversions.ToInteger(oidArray[oidArray.Length - 1]), Conversions.ToInteger(oidArray[oidArray.Length - 1]));
                    }
                else
                {
                    functionReturnValue = 1;
                    return functionReturnValue;
                }

                // A linear scan over 1 to 255. Device indexes above 255 are stored in the list but
                // never change the result.
                int i = 1;
                do
                {
                    if (!ipslaIndexes.Contains(i))
                    {
                        functionReturnValue = i;
                        return functionReturnValue;
                    }

                    i += 1;
                }
                while (i <= 255);
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in getNextIPSLAIndex " + ex.Message);
                functionReturnValue = -1;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Tears down a monitor. It first writes 3 to the column at 9.1.10. It then sets the row
        /// status to 2, notInService, and finally to 6, destroy. True means the device took the
        /// destroy set; the results of the other sets are not checked.
        /// </summary>
        public bool clearSNMP_IPSLA_Monitor(string ipaddress, string readCommunity, string writeCommunity, int version, int monitorIndex)
        {
            bool functionReturnValue = false;
            try
            {
                // The three sets are sent in this order whatever the earlier ones returned, and
                // only an exception stops the sequence.
                SNMPSet(ipaddress, writeCommunity, version, "1.3.6.1.4.1.9.9.42.1.2.9.1.10." + monitorIndex, 3, SNMP_DataType.dtInt);
                SNMPSet(ipaddress, writeCommunity, version, "1.3.6.1.4.1.9.9.42.1.2.1.1.9." + monitorIndex, 2, SNMP_DataType.dtInt);
                SNMP_Data response = SNMPSet(ipaddress, writeCommunity, version, "1.3.6.1.4.1.9.9.42.1.2.1.1.9." + monitorIndex, 6, SNMP_DataType.dtInt);
                // The config is saved even when the destroy set failed, and the save does not
                // change the return value.
                CiscoSaveRunningConfig(ipaddress, readCommunity, writeCommunity, version);
                functionReturnValue = response.Status;
            }
            catch (Exception exc)
            {
                Debug.WriteLine("Error in ClearSNMP_IPSLA " + exc.Message);
                functionReturnValue = false;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Performs a single GET on a new Snmp session and returns the first varbind's value as
        /// text. On any exception it returns an empty string, so callers cannot tell an empty value
        /// from a failure. Timeout is passed to CTarget as is, with 5000 as the default.
        /// </summary>
        public string SNMPGet(string ipaddress, string readcommunity, int version, string OID, int Timeout = 5000)
        {
            string functionReturnValue = "";
            Snmp snmp = null;

            try
            {
                snmp = new Snmp(false);
                var udpAddr = new UdpAddress(ipaddress);
                SnmpVersion eVersion = default(SnmpVersion);
                // Only 1 and 2 map to a version. Any other number leaves eVersion at the enum's
                // default value.
                if (version == 1)
                    eVersion = SnmpVersion.Ver1;
                else if (version == 2)
                    eVersion = SnmpVersion.Ver2;
                var target = new CTarget(udpAddr, eVersion, readcommunity, "", 3, Timeout);
                var oid = new Oid(OID);
                var vb = new Vb(oid);
                var pdu = new Pdu(PduType.Get, oid);
                // Invoke the SNMP GET
                var result = snmp.Invoke(pdu, target);
                // Parse results
                var v = result.Vbs[0];
                // Only Vbs[0] is read, since the PDU carries a single OID.
                var value = v.Value;
                string response = value.ToString();

                // The session is disposed here on success and in the catch on failure. That is why
                // snmp is declared outside the try and null-checked there.
                snmp.Dispose();
                snmp = null;
                oid = null;
                vb = null;
                pdu = null;
                result = null;
                v = null;
                value = null;

                functionReturnValue = response;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in SNMPGet " + ex.Message);
                snmp?.Dispose();
                functionReturnValue = "";
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Reads the monitor's latest result once: the sense column first and then the completion
        /// value. Polling again is up to the caller.
        /// </summary>
        public SNMP_Data readLatestIPSLA_MonitorValue(string ipaddress, string readcommunity, int version, int MonitorIndex)
        {
            SNMP_Data functionReturnValue = default(SNMP_Data);
            SNMP_Data retVal = new SNMP_Data();

            try
            {
                string responseLossed, response;

                while (true)
                {
                    // Column 10.1.2 is treated as a sense code. Only the exact string "1" counts
                    // as a good result. Anything else, including the empty string SNMPGet returns
                    // on failure, is reported as lost.
                    responseLossed = SNMPGet(ipaddress, readcommunity, version, "1.3.6.1.4.1.9.9.42.1.2.10.1.2." + MonitorIndex);
                    // The completion value is read whatever the sense code is, so both branches
                    // can return it.
                    response = SNMPGet(ipaddress, readcommunity, version, "1.3.6.1.4.1.9.9.42.1.2.10.1.1." + MonitorIndex);
                    if (responseLossed == "1")
                    {
                        retVal.OID = "1.3.6.1.4.1.9.9.42.1.2.10.1.1." + MonitorIndex;
                        retVal.Status = true;
                        retVal.StatusText = "ok";
                        retVal.Value = response;
                        // DataLoss is all-or-nothing: 0 for a good sense code and 100 otherwise.
                        retVal.DataLoss = 0;
                        Debug.WriteLine("Value " + retVal.Value);
                    }
                    else
                    {
                        retVal.OID = "1.3.6.1.4.1.9.9.42.1.2.10.1.1." + MonitorIndex;
                        retVal.Status = false;
                        // On loss, the raw sense string becomes StatusText, and the completion
                        // value is still returned in Value for inspection.
                        retVal.StatusText = responseLossed;
                        retVal.Value = response;
                        retVal.DataLoss = 100;
                        Debug.WriteLine("Value Lost " + retVal.Value);
                    }
                    functionReturnValue = retVal;
                    break;

                    // Not reached: the loop ends after its first pass, so no call waits here.
                    System.Threading.Thread.Sleep(60000);
                }
            }
            catch (Exception exc)
            {
                Debug.WriteLine("Error in readLatestIPSLA_MonitorValue " + exc.Message);
                // Only the exception path sets DataType. The normal paths leave it as the new
                // SNMP_Data had it.
                retVal.DataType = "integer";
                retVal.OID = "1.3.6.1.4.1.9.9.42.1.2.10.1.1." + MonitorIndex;
                retVal.Status = false;
                retVal.StatusText = exc.Message;
                retVal.Value = null;
                functionReturnValue = retVal;
            }

            return functionReturnValue;
        }
        #endregion
        #region Cisco table queries
        /// <summary>
        /// Starts from two columns at once; getCiscoVlanTrunkStatus and
        /// getCiscoVlanMemberShipUntagged each use one of these OIDs alone. The result is whatever
        /// SNMPGetNextArray builds, or null if anything throws.
        /// </summary>
        public ArrayList getCiscoPortSecurityStatus(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                // Each entry gives only an OID and a type tag, with a null value; the list is what
                // SNMPGetNextArray receives.
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.46.1.6.1.1.14", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.68.1.2.2.1.1", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Same single start OID as the second entry of getCiscoPortSecurityStatus. An exception
        /// gives null instead of a list.
        /// </summary>
        public ArrayList getCiscoVlanMemberShipUntagged(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.68.1.2.2.1.1", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Passes two sibling column OIDs of one CDP table together in a single SNMPGetNextArray
        /// call.
        /// </summary>
        public ArrayList getCiscoCDPCache(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.23.1.2.1.1.3", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.23.1.2.1.1.4", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Uses a shorter prefix that both column OIDs of getCiscoCDPCache lie under, tagged dtInt
        /// like them.
        /// </summary>
        public ArrayList getCiscoAllCDPEntries(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.23.1.2", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// The only queries outside the Cisco enterprise arc are this one and
        /// getCiscoLocalLLDPEntries, and both tag their start OID as dtStr.
        /// </summary>
        public ArrayList getCiscoRemoteLLDPEntries(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.0.8802.1.1.2.1.4", SNMP_DataType.dtStr, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Its start OID is a prefix of the one used by getCiscoRemoteLLDPEntries, so it starts
        /// higher in the same tree.
        /// </summary>
        public ArrayList getCiscoLocalLLDPEntries(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.0.8802.1", SNMP_DataType.dtStr, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        /// <summary>
        /// Same single start OID as the first entry of getCiscoPortSecurityStatus. Any exception
        /// gives null.
        /// </summary>
        public ArrayList getCiscoVlanTrunkStatus(string ip, string community, int version)
        {
            ArrayList functionReturnValue = default;

            try
            {
                SNMP_Data_Value snmpInitialValues;
                var SnmpValues = new ArrayList();
                snmpInitialValues = new SNMP_Data_Value("1.3.6.1.4.1.9.9.46.1.6.1.1.14", SNMP_DataType.dtInt, null);
                SnmpValues.Add(snmpInitialValues);

                functionReturnValue = SNMPGetNextArray(ip, community, version, SnmpValues);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                functionReturnValue = null;
            }

            return functionReturnValue;
        }
        #endregion
    }
}

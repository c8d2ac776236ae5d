using FGGeneral;
using Microsoft.VisualBasic.CompilerServices;
using Org.Snmp.Snmp_pp;
using System;
using System.Collections;
using System.Collections.Generic;

namespace NSSnmpInfo
{
    public partial class SNMP_Info
    {
        public delegate void ReturnErrorEventHandler(string SubRoutine, string Message);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReturnErrorEventHandler ReturnErrorEvent;
        /// <summary>
        /// Walk2 and the two ToWalkData methods report errors here instead of throwing. With no
        /// handler attached, those errors go unreported.
        /// </summary>
        public event ReturnErrorEventHandler ReturnError
        {
            add { ReturnErrorEvent += value; }
            remove { ReturnErrorEvent -= value; }
        }

        /// <summary>
        /// Sends one GetNext request for all the given OIDs, with timeout and retry as SNMPGetArray.
        /// The list holds the returned Vb array; errors are thrown to the caller.
        /// </summary>
        public ArrayList SNMPGetNextArray(string ipaddress, string community, int version, ArrayList snmpValues, int timeout = 3000, int retry = 3)
        {
            var snmpvbs = new List<Vb>();
            // Every element must be an SNMP_Data_Value. Any other type throws InvalidCastException
            // straight to the caller, since this method catches nothing.
            foreach (SNMP_Data_Value item in snmpValues)
                snmpvbs.Add(new Vb(new Oid(item.OID)));
            // Only version 2 selects SNMPv2c, and every other number, 3 included, sends SNMPv1.
            // The one community serves as both read and write community.
            var target = new CTarget(new UdpAddress(ipaddress), version == 2 ? SnmpVersion.Ver2 : SnmpVersion.Ver1, community, community, retry, timeout);
            var snmpobj = new Snmp(false);
            try
            {
                var result = new ArrayList();
                // The list always holds exactly one element, the Vb array of the single response,
                // which SNMPGetNextArrayToWalkData iterates as Vb[].
                result.Add(snmpobj.Invoke(new Pdu(PduType.GetNext, snmpvbs.ToArray()), target).Vbs);
                return result;
            }
            finally
            {
                snmpobj.Dispose();
            }
        }

        /// <summary>
        /// Converts the variables of a response as WalkSubTree2 does: numbers and addresses as text,
        /// octet strings also as raw bytes in Raw.
        /// </summary>
        public List<SNMP_Walk_Data> SNMPValToWalkData(Vb[] Vbs)
        {
            var walkData = new List<SNMP_Walk_Data>();
            foreach (Vb vb_ in Vbs)
            {
                var data = vb_.Value;
                var sNMP_Walk_Data = new SNMP_Walk_Data();
                // A syntax not listed below leaves outputData null and Raw unset, yet the entry is
                // still added with its OID and type name.
                object outputData = null;
                switch (data.SmiSyntax)
                {
                    // Read as Int64 so unsigned 32-bit values stay positive. For example, a
                    // counter at 4294967295 keeps that value.
                    case SmiSyntax.SNMP_SYNTAX_CNTR32: outputData = ((Counter32)data).ValueAsInt64; break;
                    case SmiSyntax.SNMP_SYNTAX_CNTR64: outputData = ((Counter64)data).ValueAsInt64; break;
                    case SmiSyntax.SNMP_SYNTAX_GAUGE32: outputData = ((Gauge32)data).ValueAsInt64; break;
                    // Ticks come out as the plain count of hundredths of a second, not the text
                    // that convertSysuptimeToStr gives.
                    case SmiSyntax.SNMP_SYNTAX_TICKS: outputData = ((TimeTicks)data).ValueAsInt64; break;
                    case SmiSyntax.SNMP_SYNTAX_INT32: outputData = ((SnmpInt32)data).Value; break;
                    case SmiSyntax.SNMP_SYNTAX_IPADDR:
                    case SmiSyntax.SNMP_SYNTAX_OID: outputData = data.ToString(); break;
                    case SmiSyntax.SNMP_SYNTAX_OCTETS:
                        outputData = data.ToString();
                        sNMP_Walk_Data.Raw = ((OctetStr)data).Bytes;
                        break;
                }
                sNMP_Walk_Data.OID = vb_.Oid.ToString();
                sNMP_Walk_Data.DataType = data.SmiSyntax.ToString();
                sNMP_Walk_Data.Value = Conversions.ToString(outputData);
                walkData.Add(sNMP_Walk_Data);
            }
            return walkData;
        }

        /// <summary>
        /// The default walk: GetNext from OID on to the end of the agent's view (endOfMibView, or
        /// noSuchName from a version-1 agent), not only its subtree as WalkSubTree2 does. Other
        /// errors are reported through ReturnError and give what was collected, or null.
        /// </summary>
        public List<SNMP_Walk_Data> Walk2(string ip, string community, string OID, int version, int Timeout, int port = 161)
        {
            var walkData = new List<SNMP_Walk_Data>();
            // These are static, so they apply to every target later built without its own timeout
            // and retries. They must be set before the target below is built.
            SnmpTarget.DefaultTimeout = Timeout;
            SnmpTarget.DefaultRetries = 2;
            var snmp = new Snmp(false);
            try
            {
                // Here version 3 selects SNMPv3, unlike the other methods, and the community is
                // still passed as both read and write community.
                SnmpVersion snmpVer = version == 2 ? SnmpVersion.Ver2 : version == 3 ? SnmpVersion.Ver3 : SnmpVersion.Ver1;
                var target = new CTarget(new UdpAddress(ip, port), snmpVer, community, community);
                var pdu = new Pdu(PduType.GetNext, new Oid(OID));
                while (true)
                {
                    // The request carries one OID, so only the first varbind of each response is
                    // read.
                    Vb vb = snmp.Invoke(pdu, target)[0];
                    if (vb.Value.SmiSyntax == SmiSyntax.SNMP_SYNTAX_ENDOFMIBVIEW)
                        break;
                    walkData.AddRange(SNMPValToWalkData(new Vb[] { vb }));
                    // Each new request carries the varbind just received, so the next GetNext
                    // continues after that OID.
                    pdu = pdu.Clone(vb);
                }
            }
            catch (SnmpException ex) when (ex.ErrorStatus == 2 && walkData.Count > 0)
            {
            }
            catch (Exception ex)
            {
                ReturnErrorEvent?.Invoke("Walk2", "Walk Error : " + ex.Message);
                if (walkData.Count == 0)
                    walkData = null;
            }
            finally
            {
                snmp.Dispose();
            }
            return walkData;
        }

        /// <summary>
        /// hrProcessorLoad, the one-minute load in percent of each processor.
        /// </summary>
        public SNMPWalkCollection getHostRessources_CPU_OIDS(string IPAddress, string readcommunity, int version)
        {
            return WalkSubTree(IPAddress, readcommunity, version, "1.3.6.1.2.1.25.3.3.1.2");
        }

        /// <summary>
        /// hrSWRunPerfMem, the memory of each running process in KB.
        /// </summary>
        public SNMPWalkCollection getHostRessourcesMemForProc(string IPAddress, string readcommunity, int version)
        {
            return WalkSubTree(IPAddress, readcommunity, version, "1.3.6.1.2.1.25.5.1.1.2");
        }

        /// <summary>
        /// Has a Cisco device copy its running configuration to the startup configuration
        /// (writeMem, OLD-CISCO-SYS-MIB).
        /// </summary>
        public bool CiscoSaveRunningConfig(string ipaddress, string readcommunity, string writecommunity, int version)
        {
            return SNMPSet(ipaddress, writecommunity, version, "1.3.6.1.4.1.9.2.1.54.0", 1, SNMP_DataType.dtInt).Status;
        }
    }
}

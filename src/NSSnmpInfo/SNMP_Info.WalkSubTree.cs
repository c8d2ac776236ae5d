/*
 * Retrieves SNMP data with GetNext requests. One method passes a single fixed OID to
 * SNMPGetNextArray. Two methods walk an OID subtree themselves through an Org.Snmp.Snmp_pp
 * session. A walk sends GetNext for the root OID, turns the value of the first returned varbind
 * into text according to its SMI syntax, and stores the OID, syntax name and value as an
 * SNMP_Walk_Data record. It then clones the request with the returned varbind to ask for the next
 * object, and stops on an end-of-MIB-view value, on a returned OID outside the root subtree, or
 * when the previously stored OID matches the root. Both walk methods assign the static SnmpTarget
 * timeout and retry defaults, so each call overwrites the values left by the other, and on failure
 * a walk returns what it gathered so far, or null when nothing was gathered.
 */
#pragma warning disable IDE1006
#pragma warning disable CS8604
#pragma warning disable CS8625
using FGGeneral;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Org.Snmp.Snmp_pp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NSSnmpInfo
{

    public partial class SNMP_Info
    {
        /// <summary>
        /// Sends one request for a single OID through SNMPGetNextArray and returns its ArrayList as
        /// is; any exception is swallowed and becomes a null result, so callers must test for null
        /// rather than catch.
        /// </summary>
        public ArrayList getCiscoWLANConfig(string ip, string community, int version)
        {
            ArrayList collectWLANConfig;
            try
            {
                // Only the OID matters for the request, so the value slot carries the null SNMP
                // type and no content.
                SNMP_Data_Value data = new SNMP_Data_Value("1.3.6.1.4.1.9.9.512.1.1.1", SNMP_DataType.sNMPNull, null);
                var dataCollection = new ArrayList();
                dataCollection.Add(data);
                // The list holds exactly one entry, so the result is whatever SNMPGetNextArray
                // yields for that single OID.
                collectWLANConfig = this.SNMPGetNextArray(ip, community, version, dataCollection);
                Debug.WriteLine("");
            }
            catch (Exception ex)
            {
                // SetProjectError and ClearProjectError record the exception in the Visual Basic
                // runtime's Err state and clear it again at once, so nothing stays set after the
                // handler; the same pair appears in every catch below.
                ProjectData.SetProjectError(ex);
                collectWLANConfig = null;
                ProjectData.ClearProjectError();
            }

            return collectWLANConfig;
        }

        /// <summary>
        /// Walks the subtree under OIDSubTree on the agent at ip, using UdpAddress without an
        /// explicit port, and returns one record per returned OID inside that subtree. Octet
        /// strings that hold control bytes come back as colon-separated hex, and every other
        /// handled syntax becomes its integer or ToString text. Returns null if nothing was
        /// collected before an error.
        /// </summary>
        public SNMPWalkCollection WalkSubTree(string ip, string community, int version, string OIDSubTree)
        {
            // The checked context makes integer overflow in the index and length arithmetic below
            // throw instead of wrapping; such an exception lands in the inner catch like any
            // other.
            checked
            {
                SNMPWalkCollection collectWalk;
                try
                {
                    Oid lastReceivedOid = null;
                    var walkData = new SNMPWalkCollection();

                    // These are static defaults on SnmpTarget, so they are process-wide: 5000 and
                    // 2 apply to this walk and to any other target until WalkSubTree2 assigns its
                    // own Timeout.
                    SnmpTarget.DefaultTimeout = 5000;
                    SnmpTarget.DefaultRetries = 2;

                    var firstLoop = true;

                    // The session is created before the inner try so that the finally below can
                    // dispose it; if construction itself throws, the outer catches handle it and
                    // there is nothing to dispose.
                    var snmp = new Snmp(false);
                    try
                    {
                        var addr = new UdpAddress(ip);
                        SnmpVersion snmpVer = default;
                        // Only 1, 2 and 3 map to a protocol version; any other number leaves
                        // snmpVer at the enum's default value.
                        if (version == 1) snmpVer = SnmpVersion.Ver1;
                        else if (version == 2) snmpVer = SnmpVersion.Ver2;
                        else if (version == 3) snmpVer = SnmpVersion.Ver3;
                        // The same community string is passed for both community arguments of the
                        // target.
                        var target = new CTarget(addr, snmpVer, community, community);
                        var rootOid = new Oid(OIDSubTree);
                        var vb = new Vb(rootOid);
                        // GetNext on the root asks for the object that follows it, so the first
                        // record is the first OID after the root rather than the root itself.
                        var pdu = new Pdu(PduType.GetNext, vb);

                        // Each pass sends one request and handles one response, so a large subtree
                        // costs one round trip per object; the loop ends only through the break
                        // statements below or an exception.
                        while (true)
                        {
                            var result = snmp.Invoke(pdu, target);
                            if (firstLoop)
                            {
                                // Only the first varbind of each response is read; the request
                                // carries one varbind.
                                var vb_ = result.Vbs[0];
                                var data = vb_.Value;
                                object outputData = null;
                                switch (data.SmiSyntax)
                                {
                                    // Counter, gauge and tick values are widened through
                                    // ValueAsInt64; if a cast fails, the exception is swallowed
                                    // and outputData stays null for that record.
                                    case SmiSyntax.SNMP_SYNTAX_CNTR32:
                                        try
                                        {
                                            var r = (Counter32)data;
                                            outputData = r.ValueAsInt64;
                                        }
                                        catch (Exception ex)
                                        {
                                            ProjectData.SetProjectError(ex);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_CNTR64:
                                        try
                                        {
                                            var r = (Counter64)data;
                                            outputData = r.ValueAsInt64;
                                        }
                                        catch (Exception ex2)
                                        {
                                            ProjectData.SetProjectError(ex2);
                                            Debug.WriteLine(ex2.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_GAUGE32:
                                        try
                                        {
                                            var r = (Gauge32)data;
                                            outputData = r.ValueAsInt64;
                                        }
                                        catch (Exception ex3)
                                        {
                                            ProjectData.SetProjectError(ex3);
                                            Debug.WriteLine(ex3.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_INT32:
                                        try
                                        {
                                            var r = (SnmpInt32)data;
                                            outputData = r.Value;
                                        }
                                        catch (Exception ex4)
                                        {
                                            ProjectData.SetProjectError(ex4);
                                            Debug.WriteLine(ex4.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_IPADDR:
                                        try
                                        {
                                            var r = (IpAddress)data;
                                            outputData = r.ToString();
                                        }
                                        catch (Exception ex5)
                                        {
                                            ProjectData.SetProjectError(ex5);
                                            Debug.WriteLine(ex5.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_OCTETS:
                                        try
                                        {
                                            var r = (OctetStr)data;


                                            // Получение OID объекта данных - это OID, используемый для входа в данную точку
                                            var result_OID = vb_.Oid.ToString();

                                            if (result_OID.StartsWith("1.3.6.1.4.1.9.9.42.1.2.2"))
                                                Debug.WriteLine("");


                                            // Общее решение
                                            var bytes = r.Bytes;
                                            // The scan below sets isWindowsASCII when it finds a
                                            // byte under 32 that is not 10 or 13, and then the
                                            // bytes are printed as hex instead of text. An empty
                                            // byte array never enters the loop, so the flag stays
                                            // false and ToString is used. Bytes of 128 and above
                                            // never set the flag.
                                            var isWindowsASCII = false;
                                            var i = 0;
                                            var lastIndex = bytes.Length - 1;
                                            i = 0;
                                            while (i <= lastIndex)
                                            {
                                                var b = bytes[i];
                                                // Tab (9) and NUL (0) also set the flag, since only
                                                // 10 and 13 are exempt below 32; the first such byte
                                                // ends the scan.
                                                if (b < 32 && b != 10 && b != 13)
                                                // 0x20 - пробел, 0x0A - Продолжить (перевод строки),
                                                // 0x0D - Возврат каретки (возврат в начальную позицию строки).
                                                {
                                                    isWindowsASCII = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    isWindowsASCII = false;
                                                }

                                                i++;
                                            }

                                            // Worked example: the bytes 0x00, 0x1A and 0xFF give
                                            // "00", "1A" and "FF", which are joined as
                                            // "00:1A:FF:", and the trailing colon is then cut to
                                            // leave "00:1A:FF".
                                            if (isWindowsASCII)
                                            {
                                                Debug.WriteLine("String " + r.ToString());

                                                var output2 = r.Bytes;
                                                for (i = 0; i <= output2.Length - 1; i++)
                                                {
                                                    var b = output2[i];
                                                    var strtmp = Conversion.Hex(b);
                                                    // Conversion.Hex writes values below 16 with one
                                                    // digit, for example 0x05 as "5", so the zero pad
                                                    // keeps every byte two characters wide.
                                                    if (strtmp.Length != 2)
                                                        // byte or char represent as two hex digits
                                                        strtmp = "0" + strtmp;
                                                    // outputData starts as null, and concatenating null
                                                    // with a string in C# yields just the string, so the
                                                    // first byte needs no special case.
                                                    outputData = outputData + strtmp + ":";
                                                }

                                                // Dropping the last character removes the colon left
                                                // after the final byte.
                                                if (Strings.Len(outputData) > 0)
                                                    outputData = Strings.Left(Conversions.ToString(outputData),
                                                        Strings.Len(outputData) - 1);

                                                Debug.WriteLine("outStr " + outputData);
                                            }
                                            else
                                            {
                                                // Bytes without control characters are taken as text
                                                // through OctetStr's own ToString.
                                                outputData = r.ToString();
                                            }
                                        }
                                        catch (Exception ex6)
                                        {
                                            ProjectData.SetProjectError(ex6);
                                            Debug.WriteLine(ex6.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;
                                    case SmiSyntax.SNMP_SYNTAX_TICKS:
                                        try
                                        {
                                            var r = (TimeTicks)data;
                                            outputData = r.ValueAsInt64;
                                        }
                                        catch (Exception ex7)
                                        {
                                            ProjectData.SetProjectError(ex7);
                                            Debug.WriteLine(ex7.Message);
                                            ProjectData.ClearProjectError();
                                        }

                                        break;
                                    case SmiSyntax.SNMP_SYNTAX_OID:
                                        try
                                        {
                                            var r = (Oid)data;
                                            outputData = r.ToString();
                                        }
                                        catch (Exception ex8)
                                        {
                                            ProjectData.SetProjectError(ex8);
                                            Debug.WriteLine(ex8.Message);
                                            ProjectData.ClearProjectError();
                                        }
                                        break;

                                    // These syntaxes, and any syntax without a case such as
                                    // end-of-MIB-view, leave outputData null.
                                    case SmiSyntax.SNMP_SYNTAX_BITS:
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_NULL:
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_OPAQUE:
                                        break;

                                    case SmiSyntax.SNMP_SYNTAX_NSAPADDR:
                                        break;
                                }

                                // Every converted value is brought to string form here before it
                                // is stored in the record.
                                outputData = Conversions.ToString(outputData);
                                // The walk stops when the OID stored on the previous pass equals
                                // the root OID, compared as case-sensitive text; on the first pass
                                // lastReceivedOid is null, so this check is skipped.
                                if (!Information.IsNothing(lastReceivedOid) &&
                                    Operators.CompareString(rootOid.ToString(), lastReceivedOid.ToString(), false) == 0)
                                {

                                    // Завершить операцию (это просто круг, как другие точки возвращения.)
                                    break;
                                }

                                // The record is built before the end checks, but it is only added
                                // to walkData once all of them pass.
                                var sNMP_Walk_Data = new SNMP_Walk_Data();
                                sNMP_Walk_Data.OID = vb_.Oid.ToString();
                                sNMP_Walk_Data.DataType = data.SmiSyntax.ToString();
                                sNMP_Walk_Data.Value = outputData;

                                Debug.WriteLine((Conversions.ToString("OID : " + vb_.Oid.ToString() + " SMI Syntax : " + data.SmiSyntax.ToString()+" Value : ") + outputData));
                                // An end-of-MIB-view value means the agent has no further objects;
                                // its record is dropped and the walk ends.
                                if (data.SmiSyntax == SmiSyntax.SNMP_SYNTAX_ENDOFMIBVIEW)

                                {

                                    // Завершить операцию (это просто круг, как другие точки возвращения.)
                                    break;
                                }


                                // vb is replaced by the first varbind of the response, read
                                // through the Pdu indexer, so that the next request continues from
                                // the OID just received.
                                vb = result[0];
                                var nextOid = vb.Oid;
                                // This prefix test keeps the walk inside the subtree. With root
                                // 1.3.6.1.2.1.1, a returned 1.3.6.1.2.1.2.1.0 fails it, so its
                                // record is discarded and the walk ends.
                                if (!nextOid.StartsWith(rootOid))
                                {

                                    // Завершить операцию (это просто круг, как другие точки возвращения.)

                                    break;
                                }

                                walkData.Add(sNMP_Walk_Data);
                                // Only records inside the subtree are kept. lastReceivedOid feeds
                                // the root-equality check on the next pass, and cloning the
                                // request with vb asks for the successor of this OID.
                                lastReceivedOid = nextOid;
                            }
                            
                            // many informations / Много информации
                            pdu = pdu.Clone(vb);
                        }
                        
                        // Reached only after a break; the collected records are returned, and the
                        // finally still disposes the session.
                        collectWalk = walkData;
                        return collectWalk;
                    }
                    catch (Exception ex9)
                    {
                        // Any failure during the walk lands here, including an SnmpException from
                        // Invoke, because catch Exception also matches it. The outer SnmpException
                        // handler therefore sees only errors raised outside this try, such as from
                        // Dispose.
                        ProjectData.SetProjectError(ex9);
                        Debug.WriteLine(ex9.Message);
                        if (!Information.IsNothing(ex9.InnerException)) Debug.WriteLine(ex9.InnerException.Message);
                        // Partial results take priority over null: records gathered before the
                        // error are returned, so a caller cannot tell a truncated walk from a
                        // complete one.
                        if (walkData.Count > 0)
                        {
                            collectWalk = walkData;
                            ProjectData.ClearProjectError();
                            return collectWalk;
                        }
                        // With nothing collected, null is the failure signal.
                        collectWalk = null;
                        ProjectData.ClearProjectError();
                        return collectWalk;
                    }
                    finally
                    {
                        // Disposal runs on every exit from the inner try, including the returns
                        // above.
                        snmp.Dispose();
                    }
                }
                catch (SnmpException ex10)
                {
                    // An SnmpException raised outside the inner try ends up here; its numeric
                    // error status, error index and message are printed to the console, and the
                    // result is null.
                    ProjectData.SetProjectError(ex10);
                    var ex = ex10;
                    Console.WriteLine("SnmpException:\r\nstatus : " + (int)ex.ErrorStatus +
                                      "\r\n" + "index  : " +
                                      ex.ErrorIndex + "\r\n" + "message: " +
                                      ex.Message);
                    collectWalk = null;
                    ProjectData.ClearProjectError();
                }
                catch (Exception ex11)
                {
                    // Any other exception from setup or disposal is written to the console in
                    // full, and the result is null.
                    ProjectData.SetProjectError(ex11);
                    var ex = ex11;
                    Console.WriteLine(ex);
                    collectWalk = null;
                    ProjectData.ClearProjectError();
                }

                // Reached only after one of the outer catches, so the value returned here is
                // always null.
                return collectWalk;
            }
        }

        /// <summary>
        /// Walks the subtree like WalkSubTree but returns a typed list, takes the timeout value and
        /// a UDP port (161 unless given) from the caller, and reports walk errors through
        /// ReturnErrorEvent. Octet strings are kept both as ToString text and as their raw bytes.
        /// </summary>
        public List<SNMP_Walk_Data> WalkSubTree2(string ip, string community, int version, string OIDSubTree,
            int Timeout, int port = 161)
        {
            checked
            {
                Oid lastReceivedOid = null;
                var walkData = new List<SNMP_Walk_Data>();

                List<SNMP_Walk_Data> collectWalk;
                try
                {
                    // Timeout replaces the static default process-wide, as does the fixed retry
                    // count of 2, so both affect any other target until the next assignment.
                    SnmpTarget.DefaultTimeout = Timeout;
                    SnmpTarget.DefaultRetries = 2;

                    // The session is created before the inner try so that the finally can dispose
                    // it.
                    var snmp = new Snmp(false);
                    try
                    {
                        // port is 161 unless the caller passes another value.
                        var addr = new UdpAddress(ip, port);
                        SnmpVersion snmpVer = default;
                        // Version numbers other than 1, 2 or 3 leave snmpVer at the enum's default
                        // value.
                        if (version == 1) snmpVer = SnmpVersion.Ver1;
                        else if (version == 2) snmpVer = SnmpVersion.Ver2;
                        else if (version == 3) snmpVer = SnmpVersion.Ver3;
                        var target = new CTarget(addr, snmpVer, community, community);
                        var rootOid = new Oid(OIDSubTree);
                        var vb = new Vb(rootOid);
                        var pdu = new Pdu(PduType.GetNext, vb);

                        // As in WalkSubTree, each pass makes one round trip, and the loop ends
                        // only through break or an exception.
                        while (true)
                        {
                            var result = snmp.Invoke(pdu, target);
                            // Only the first varbind of each response is converted and stored; the
                            // request carries a single varbind.
                            var vb_ = result.Vbs[0];
                            var data = vb_.Value;
                            object outputData = null;
                            // rawData is set only for octet strings, so Raw stays null for every
                            // other syntax.
                            byte[] rawData = null;
                            switch (data.SmiSyntax)
                            {
                                // Numeric syntaxes become Int64 or int values; a failed cast is
                                // swallowed and leaves outputData null.
                                case SmiSyntax.SNMP_SYNTAX_CNTR32:
                                    
                                    try
                                    {
                                        var r = (Counter32)data;
                                        outputData = r.ValueAsInt64;
                                    }
                                    catch (Exception ex)
                                    {
                                        ProjectData.SetProjectError(ex);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;

                                case SmiSyntax.SNMP_SYNTAX_CNTR64:
                                    try
                                    {
                                        var r = (Counter64)data;
                                        outputData = r.ValueAsInt64;
                                    }
                                    catch (Exception ex2)
                                    {
                                        ProjectData.SetProjectError(ex2);
                                        Debug.WriteLine(ex2.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;

                                case SmiSyntax.SNMP_SYNTAX_GAUGE32:
                                    try
                                    {
                                        var r = (Gauge32)data;
                                        outputData = r.ValueAsInt64;
                                    }
                                    catch (Exception ex3)
                                    {
                                        ProjectData.SetProjectError(ex3);
                                        Debug.WriteLine(ex3.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;

                                case SmiSyntax.SNMP_SYNTAX_INT32:
                                    try
                                    {
                                        var r = (SnmpInt32)data;
                                        outputData = r.Value;
                                    }
                                    catch (Exception ex4)
                                    {
                                        ProjectData.SetProjectError(ex4);
                                        Debug.WriteLine(ex4.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;

                                case SmiSyntax.SNMP_SYNTAX_IPADDR:
                                    try
                                    {
                                        var r = (IpAddress)data;
                                        outputData = r.ToString();
                                    }
                                    catch (Exception ex5)
                                    {
                                        ProjectData.SetProjectError(ex5);
                                        Debug.WriteLine(ex5.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;

                                case SmiSyntax.SNMP_SYNTAX_OCTETS:
                                    try
                                    {
                                        var r = (OctetStr)data;
                                        outputData = r.ToString();
                                        // Both the ToString text and the original bytes are kept,
                                        // so callers can decode binary octet strings themselves;
                                        // no hex conversion happens in this method.
                                        rawData = r.Bytes;
                                    }
                                    catch (Exception ex6)
                                    {
                                        ProjectData.SetProjectError(ex6);
                                        Debug.WriteLine(ex6.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;
                                case SmiSyntax.SNMP_SYNTAX_TICKS:
                                    try
                                    {
                                        var r = (TimeTicks)data;
                                        outputData = r.ValueAsInt64;
                                    }
                                    catch (Exception ex7)
                                    {
                                        ProjectData.SetProjectError(ex7);
                                        Debug.WriteLine(ex7.Message);
                                        ProjectData.ClearProjectError();
                                    }

                                    break;
                                case SmiSyntax.SNMP_SYNTAX_OID:
                                    try
                                    {
                                        var r = (Oid)data;
                                        outputData = r.ToString();
                                    }
                                    catch (Exception ex8)
                                    {
                                        ProjectData.SetProjectError(ex8);
                                        Debug.WriteLine(ex8.Message);
                                        ProjectData.ClearProjectError();
                                    }
                                    break;
                                // These cases only write empty debug lines; outputData stays null
                                // for them and for syntaxes without a case.
                                case SmiSyntax.SNMP_SYNTAX_BITS:
                                    Debug.WriteLine("");
                                    break;
                                case SmiSyntax.SNMP_SYNTAX_ENDOFMIBVIEW:
                                    Debug.WriteLine("");
                                    break;
                                case SmiSyntax.SNMP_SYNTAX_NOSUCHINSTANCE:
                                    Debug.WriteLine("");
                                    break;
                                case SmiSyntax.SNMP_SYNTAX_OPAQUE:
                                    Debug.WriteLine("");
                                    break;
                            }
                            
                            // The value is brought to string form before it is stored.
                            outputData = Conversions.ToString(outputData);
                            // The same root-equality stop as in WalkSubTree, skipped on the first
                            // pass while lastReceivedOid is null.
                            if (!Information.IsNothing(lastReceivedOid) && Operators.CompareString(rootOid.ToString(), lastReceivedOid.ToString(), false) == 0) break;

                            var sNMP_Walk_Data = new SNMP_Walk_Data();
                            sNMP_Walk_Data.OID = vb_.Oid.ToString();
                            sNMP_Walk_Data.DataType = data.SmiSyntax.ToString();
                            sNMP_Walk_Data.Value = outputData;

                            // Raw is assigned only here, so records for non-octet syntaxes carry
                            // null.
                            sNMP_Walk_Data.Raw = rawData;
                            // End of MIB view ends the walk without storing that record.
                            if (data.SmiSyntax == SmiSyntax.SNMP_SYNTAX_ENDOFMIBVIEW) break;
                            vb = result[0];
                            var nextOid = vb.Oid;
                            // A returned OID outside the root subtree ends the walk, and its
                            // record is discarded.
                            if (!nextOid.StartsWith(rootOid)) break;
                            walkData.Add(sNMP_Walk_Data);
                            // The stored OID feeds the next root-equality check, and the cloned
                            // request asks for the successor of the OID just received.
                            lastReceivedOid = nextOid;

                            // " many informations / Много информации
                            pdu = pdu.Clone(vb);
                        }


                        // Reached after a break; the complete list is returned, and the finally
                        // still disposes the session.
                        collectWalk = walkData;
                        return collectWalk;
                    }
                    catch (Exception ex9)
                    {
                        ProjectData.SetProjectError(ex9);
                        Debug.WriteLine(ex9.Message);
                        // The handler is copied to a local first, so a subscriber removed between
                        // the null check and the call cannot cause a NullReferenceException; it
                        // receives the method name and the message.
                        var handler = this.ReturnErrorEvent;
                        if (handler != null) handler("WalkSubTree2", "Walk Error : " + ex9.Message ) ;
                        if (!Information.IsNothing(ex9.InnerException))
                            Debug.WriteLine(ex9.InnerException.Message);
                        // Records collected before the error are returned. To the caller, a
                        // partial list looks the same as a full one apart from the event raised
                        // above.
                        if (walkData.Count > 0)
                        {
                            collectWalk = walkData;
                            ProjectData.ClearProjectError();
                            return collectWalk;
                        }
                        // null signals that the walk failed before storing any record.
                        collectWalk = null;
                        ProjectData.ClearProjectError();
                        return collectWalk;
                    }
                    finally
                    {
                        // Disposal runs on every exit from the inner try, including the returns.
                        snmp.Dispose();
                    }
                }
                catch (SnmpException ex10)
                {
                    // Unlike in WalkSubTree, an SnmpException raised outside the inner try is
                    // swallowed without output and yields null.
                    ProjectData.SetProjectError(ex10);
                    collectWalk = null;
                    ProjectData.ClearProjectError();
                }
                catch (Exception ex11)
                {
                    // Any other setup or disposal exception is printed to the console and yields
                    // null.
                    ProjectData.SetProjectError(ex11);
                    var ex = ex11;
                    Console.WriteLine(ex);
                    collectWalk = null;
                    ProjectData.ClearProjectError();
                }

                // Reached only from the outer catches, so the value returned here is always null.
                return collectWalk;
            }
        }
    }
}

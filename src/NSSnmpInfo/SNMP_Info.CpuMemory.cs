/*
 * Reads CPU load and memory figures from network devices and Windows hosts over SNMP, returning
 * each as a long, plus one method that returns three storage values as an SNMP_Data. The Cisco
 * methods build a single SNMPv1 Get themselves with the Snmp library. The WLC and Windows methods
 * go through shared helpers such as SNMPGet and the getHostRessources walks. The storage method
 * uses SNMPGetArray. Every method shares the class-level _GlobalTimeout, _GlobalRetries and
 * ReturnErrorEvent, and turns failures into Debug output, the event and a 0 (or a false Status)
 * rather than letting exceptions escape.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Org.Snmp.Snmp_pp;
using static FGGeneral.Modul_SNMP;
using static FGGeneral.Modul_Utils;

namespace NSSnmpInfo
{
    public partial class SNMP_Info
    {
        // Hent CiscoCPU5Min SNMP
        public long getSNMPCiscoCPU5Min(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            // Stays 0 unless the read succeeds, and every failure path falls through to the final
            // return, so callers cannot tell a failed read from a genuine zero reading.
            long functionReturnValue = default;
            try
            {
                // These are static defaults on SnmpTarget, so each call rewrites them process-wide
                // for every target built afterwards. They are assigned before the CTarget below is
                // constructed.
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                // Declared outside the inner try so the inner catch can still dispose it when
                // Invoke or the value cast throws.
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    // The version is fixed to SNMPv1 here whatever the caller uses elsewhere, and
                    // both community strings are handed to the target.
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    var oid = new Oid("1.3.6.1.4.1.9.9.109.1.1.1.1.5.1");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    // Sends the Get to the agent and returns the response PDU. A timeout or
                    // transport failure throws and lands in the inner catch, giving a 0 result.
                    Pdu result = sn.Invoke(pdu, target);

                    // Only the first varbind is read, which matches the single OID placed in the
                    // request.
                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    // The cast assumes the agent answered with a Gauge32. Any other syntax throws
                    // InvalidCastException before the Dispose below, so the catch disposes the
                    // session and the method returns 0.
                    var count = (Gauge32)syn;
                    // On success the session is disposed here and nulled at once, so the catch
                    // never disposes it a second time.
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    // ValueAsInt64 hands the gauge over as a long, so the method's return type
                    // needs no narrowing.
                    functionReturnValue = count.ValueAsInt64;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    // SetProjectError and ClearProjectError bracket the handler, so the VB Err
                    // state holds this exception only while it is being handled and is reset
                    // afterwards.
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoCPU5Min - SNMP" + IPAddress + " " + ex.Message);
                    // Raised only when something has subscribed. The handler gets a context string
                    // naming the method and host, plus the exception message.
                    ReturnErrorEvent?.Invoke("getSNMPCiscoCPU5Min - SNMP " + IPAddress, ex.Message);
                    // Still non-null only when Invoke or the cast threw before the success-path
                    // Dispose ran.
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                // Catches what escapes the inner handler, such as an exception thrown by a
                // ReturnErrorEvent subscriber, as well as failures from setting the static
                // defaults.
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoCPU5Min - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoCPU5Min - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            // Reached only after a caught error, so the value returned here is 0.
            return functionReturnValue;
        }

        // Hent getSNMPCiscoOldCPU5Min SNMP
        public long getSNMPCiscoOldCPU5Min(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            long functionReturnValue = default;
            try
            {
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    // Same flow as getSNMPCiscoCPU5Min, but this OID is a scalar instance ending
                    // in .0.
                    var oid = new Oid("1.3.6.1.4.1.9.2.1.58.0");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    Pdu result = sn.Invoke(pdu, target);

                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    // Expects SnmpInt32 here rather than Gauge32. A Gauge32 or any other reply
                    // type throws in the cast and yields 0.
                    var count = (SnmpInt32)syn;
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    // The signed 32-bit value is widened to long, so a negative reading is passed
                    // through unchanged.
                    functionReturnValue = count.Value;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoOldCPU5Min - SNMP" + IPAddress + " " + ex.Message);
                    ReturnErrorEvent?.Invoke("getSNMPCiscoOldCPU5Min - SNMP " + IPAddress, ex.Message);
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoOldCPU5Min - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoOldCPU5Min - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            // Only failure paths arrive here, returning 0.
            return functionReturnValue;
        }

        // Hent getSNMPCiscoWLC_CPU SNMP
        public long getSNMPCiscoWLC_CPU(string IPAddress, string readcommunity, int version)
        {
            long functionReturnValue = default;
            try
            {
                // SNMPGet returns the reply as text, using a fixed 5000 timeout and the caller's
                // version unchanged.
                string data = SNMPGet(IPAddress, readcommunity, version, "1.3.6.1.4.1.14179.1.1.5.1", 5000);
                // An empty, error or non-numeric reply skips the conversion and returns 0 without
                // raising ReturnErrorEvent. Only exceptions reach the event. For example, a reply
                // of "37" becomes 37.
                if (Versioned.IsNumeric(data))
                {
                    functionReturnValue = Conversions.ToLong(data);
                    return functionReturnValue;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoWLC_CPU - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoWLC_CPU - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent getSNMPCiscoWLC_TotalMem SNMP
        public long getSNMPCiscoWLC_TotalMem(string IPAddress, string readcommunity, int version)
        {
            long functionReturnValue = default;
            try
            {
                // Same pattern as getSNMPCiscoWLC_CPU with a different OID. A non-numeric reply
                // gives 0 silently.
                string data = SNMPGet(IPAddress, readcommunity, version, "1.3.6.1.4.1.14179.1.1.5.2", 5000);
                if (Versioned.IsNumeric(data))
                {
                    functionReturnValue = Conversions.ToLong(data);
                    return functionReturnValue;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoWLC_TotalMem - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoWLC_TotalMem - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent getSNMPCiscoWLC_FreeMem SNMP
        public long getSNMPCiscoWLC_FreeMem(string IPAddress, string readcommunity, int version)
        {
            long functionReturnValue = default;
            try
            {
                // Same pattern again, with no retry and a fixed 5000 timeout.
                string data = SNMPGet(IPAddress, readcommunity, version, "1.3.6.1.4.1.14179.1.1.5.3", 5000);
                if (Versioned.IsNumeric(data))
                {
                    functionReturnValue = Conversions.ToLong(data);
                    return functionReturnValue;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoWLC_FreeMem - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoWLC_FreeMem - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent Windows CPU 1 Minut.
        public long getSNMPWindowsCPU1Min(string IPAddress, string readcommunity, string writecommunity, int version)
        {
            // No default is set, because both the try and the catch assign it.
            long functionReturnValue;
            try
            {
                // Each row's Value is one reading from the helper's walk. The average below
                // assumes every Value is numeric.
                var ProcessorDataCollection = getHostRessources_CPU_OIDS(IPAddress, readcommunity, version);
                long gcpu = 0L;
                foreach (FGGeneral.SNMP_Walk_Data sw in ProcessorDataCollection)
                    gcpu = Conversions.ToLong(Operators.AddObject(gcpu, sw.Value));
                // Averages and rounds with Math.Round, which rounds halves to even. For example,
                // 10, 25 and 40 give 75 / 3 = 25, while 10 and 15 give 12.5, which rounds to 12.
                // An empty collection gives 0.0 / 0, which is NaN. The checked cast then throws
                // OverflowException, and the catch returns 0.
                gcpu = checked((long)(Math.Round((double)gcpu / ProcessorDataCollection.Count)));

                functionReturnValue = gcpu;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPWindowsCPU1Min - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPWindowsCPU1Min - Generel " + IPAddress, ex.Message);
                // Any failure in the walk, the sum or the average reports through the event and
                // returns 0.
                functionReturnValue = 0L;
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent MemUsed SNMP
        public long getSNMPCiscoMemUsed(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            long functionReturnValue = default;
            try
            {
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    var oid = new Oid("1.3.6.1.4.1.9.9.48.1.1.1.5.1");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    Pdu result = sn.Invoke(pdu, target);

                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    var count = (Gauge32)syn;
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    functionReturnValue = count.ValueAsInt64;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoMemUsed - SNMP" + ex.Message);
                    ReturnErrorEvent?.Invoke("getSNMPCiscoMemUsed - SNMP " + IPAddress, ex.Message);
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoMemUsed - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoMemUsed - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent getSNMPCiscoOldMemFree SNMP
        public long getSNMPCiscoOldMemFree(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            long functionReturnValue = default;
            try
            {
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    var oid = new Oid("1.3.6.1.4.1.9.2.1.8.0");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    Pdu result = sn.Invoke(pdu, target);

                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    var count = (SnmpInt32)syn;
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    functionReturnValue = count.Value;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoOldMemFree - SNMP" + ex.Message);
                    ReturnErrorEvent?.Invoke("getSNMPCiscoOldMemFree - SNMP " + IPAddress, ex.Message);
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoOldMemFree - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoOldMemFree - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent getSNMPCiscoOldMemTotal SNMP
        public long getSNMPCiscoOldMemTotal(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            long functionReturnValue = default;
            try
            {
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    var oid = new Oid("1.3.6.1.4.1.9.3.6.6.0");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    Pdu result = sn.Invoke(pdu, target);

                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    var count = (SnmpInt32)syn;
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    functionReturnValue = count.Value;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoOldMemTotal - SNMP" + ex.Message);
                    ReturnErrorEvent?.Invoke("getSNMPCiscoOldMemTotal - SNMP " + IPAddress, ex.Message);
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoOldMemTotal - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoOldMemTotal - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent Windows MemUsed.
        public long getSNMPWindowsMemUsed(string IPAddress, string readcommunity, string writecommunity, int Version)
        {
            long functionReturnValue;
            try
            {
                long mtotal = 0L;
                // Rows come from the helper's walk, and only their numeric Values are summed.
                var hrStorageTable = getHostRessourcesMemForProc(IPAddress, readcommunity, Version);
                foreach (FGGeneral.SNMP_Walk_Data st in hrStorageTable)
                {
                    // st = SNMPWalk data
                    if (Versioned.IsNumeric(st.Value))
                    {
                        // st.Value = currently read value from the lineitem
                        mtotal = checked(mtotal + Conversions.ToLong(st.Value));
                    }

                    else
                    Debug.WriteLine(Operators.ConcatenateObject("Not Numeric ", st.Value));
                }

                // Scales the sum by 1024. For example, rows 2048 and 1024 give 3072, which becomes
                // 3,145,728. Both this multiplication and the sum above are checked, so an
                // overflow throws and the method returns 0.
                functionReturnValue = checked(mtotal * 1024L);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPWindowsMemUsed - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPWindowsMemUsed - Generel " + IPAddress, ex.Message);
                // A failed walk, overflow or conversion gives 0 rather than a partial total.
                functionReturnValue = 0L;
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent Windows MemTotal.
        public long getSNMPWindowsMemTotal(string IPAddress, string readcommunity, string writecommunity, int Version)
        {
            long functionReturnValue;
            try
            {
                // Assigned on every branch of the block below, so no default is needed.
                long mtotal;
                {
                    // First attempt uses a 5000 timeout. A numeric reply such as 8388608 becomes
                    // 8,589,934,592 after scaling by 1024.
                    var memorySize = SNMPGet(IPAddress, readcommunity, Version, "1.3.6.1.2.1.25.2.2.0", 5000);
                    if (Versioned.IsNumeric(memorySize))
                        mtotal = checked(Conversions.ToLong(memorySize) * 1024L);
                    else
                    {
                        // Retried once with a 10000 timeout, and only when the first reply is not
                        // numeric. If the retry is still not numeric, the total is 0.
                        memorySize = SNMPGet(IPAddress, readcommunity, Version, "1.3.6.1.2.1.25.2.2.0", 10000);
                        if (Versioned.IsNumeric(memorySize))
                            mtotal = checked(Conversions.ToLong(memorySize) * 1024L);
                        else
                            mtotal = 0L;
                    }
                }
                // An overflow in either checked multiplication throws instead, and the catch
                // returns 0.
                functionReturnValue = mtotal;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPWindowsMemTotal - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPWindowsMemTotal - Generel " + IPAddress, ex.Message);
                functionReturnValue = 0L;
                ProjectData.ClearProjectError();
            }

            return functionReturnValue;
        }

        // Hent MemFree
        public long getSNMPCiscoMemFree(string IPAddress, string readcommunity, string writecommunity, string OID)
        {
            // As in the other Cisco readers, this stays 0 unless the Gauge32 read below succeeds.
            long functionReturnValue = default;
            try
            {
                SnmpTarget.DefaultTimeout = _GlobalTimeout;
                SnmpTarget.DefaultRetries = _GlobalRetries;
                Snmp sn = null;
                try
                {
                    sn = new Snmp(false);
                    var addr = new UdpAddress(IPAddress);
                    var ver = SnmpVersion.SNMPv1;
                    var target = new CTarget(addr, ver, readcommunity, writecommunity);
                    // Same single-OID v1 Get as getSNMPCiscoMemUsed, differing only in the
                    // next-to-last arc of the OID.
                    var oid = new Oid("1.3.6.1.4.1.9.9.48.1.1.1.6.1");
                    var vb = new Vb(oid);
                    var pdu = new Pdu(PduType.Get, oid);

                    Pdu result = sn.Invoke(pdu, target);

                    Vb v = result.Vbs[0];
                    SnmpSyntax syn = v.Value;
                    // A reply that is not Gauge32 throws here, and the catch disposes the session
                    // and leaves 0.
                    var count = (Gauge32)syn;
                    sn.Dispose();
                    sn = null;
                    oid = null;
                    vb = null;
                    pdu = null;
                    result = null;
                    v = null;
                    syn = null;

                    functionReturnValue = count.ValueAsInt64;
                    return functionReturnValue;
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Debug.WriteLine(IPAddress + " Error in getSNMPCiscoMemFree - SNMP" + ex.Message);
                    ReturnErrorEvent?.Invoke("getSNMPCiscoMemFree - SNMP " + IPAddress, ex.Message);
                    if (!(sn is null))
                    {
                        sn.Dispose();
                        sn = null;
                    }

                    ProjectData.ClearProjectError();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getSNMPCiscoMemFree - Generel " + IPAddress + " " + ex.Message);
                ReturnErrorEvent?.Invoke("Error in getSNMPCiscoMemFree - Generel " + IPAddress, ex.Message);
                ProjectData.ClearProjectError();
            }

            // Reached only after a caught error, returning 0.
            return functionReturnValue;
        }

        // GetUsed StorageSize etc.
        public FGGeneral.SNMP_Data getHostRessourcesStorageUsed(string ipaddress, string community, string version, int StorageIndex)
        {
            FGGeneral.SNMP_Data functionReturnValue;
            // Created before the try so both the no-data branch and the catch can fill it in and
            // return it.
            var resdata = new FGGeneral.SNMP_Data();
            try
            {
                var oids = new ArrayList();
                // The index is appended to three OIDs that differ only in the arc before it. For
                // example, StorageIndex 3 gives OIDs ending ".4.3", ".5.3" and ".6.3". Each
                // request item carries Counter32 and a null value.
                var requestdata = new FGGeneral.SNMP_Data_Value("1.3.6.1.2.1.25.2.3.1.4." + Conversions.ToString(StorageIndex), FGGeneral.SNMP_DataType.Counter32, null);
                oids.Add(requestdata);
                requestdata = new FGGeneral.SNMP_Data_Value("1.3.6.1.2.1.25.2.3.1.5." + Conversions.ToString(StorageIndex), FGGeneral.SNMP_DataType.Counter32, null);
                oids.Add(requestdata);
                requestdata = new FGGeneral.SNMP_Data_Value("1.3.6.1.2.1.25.2.3.1.6." + Conversions.ToString(StorageIndex), FGGeneral.SNMP_DataType.Counter32, null);
                oids.Add(requestdata);
                // The version text goes through ToInteger, so non-numeric text throws and ends in
                // the catch branch. The 10000 and 3 are the helper's last two arguments.
                var returdata = SNMPGetArray(ipaddress, community, Conversions.ToInteger(version), oids, 10000, 3);
                // A null result means nothing came back, and this is reported as "No data" with
                // Status false.
                if (returdata is object)
                {
                    if (returdata.Status)
                    {
                        var returvalue = new ArrayList();
                        // Assumes Value is a Vb array holding at least three entries in request
                        // order. A shorter array or a different type throws, and the catch fills
                        // resdata.
                        var data = (Vb[])returdata.Value;
                        // The three values are stored as strings in request order, so entries 0, 1
                        // and 2 match the ".4", ".5" and ".6" OIDs.
                        returvalue.Add(data[0].Value.ToString());
                        returvalue.Add(data[1].Value.ToString());
                        returvalue.Add(data[2].Value.ToString());
                        // OID holds the storage index as text, not a full OID, on this success
                        // path and in the branches below that build resdata.
                        resdata.OID = Conversions.ToString(StorageIndex);
                        resdata.Value = returvalue;
                        resdata.StatusText = "OK";
                        resdata.Status = true;
                        functionReturnValue = resdata;
                        return functionReturnValue;
                    }

                    else
                    {
                        // A failed result is returned unchanged, so its OID and StatusText come
                        // from SNMPGetArray rather than from StorageIndex.
                        functionReturnValue = returdata;
                        return functionReturnValue;
                    }
                }

                else
                {
                    resdata.OID = Conversions.ToString(StorageIndex);
                    resdata.StatusText = "No data";
                    resdata.Status = false;
                    functionReturnValue = resdata;
                }
            }
            catch (Exception ex)
            {
                // Any exception yields Status false and a StatusText carrying the message. Unlike
                // the long-returning methods, this one does not raise ReturnErrorEvent.
                ProjectData.SetProjectError(ex);
                Debug.WriteLine("Error in getHostRessourcesStorageUsed " + ex.Message);
                resdata.OID = Conversions.ToString(StorageIndex);
                resdata.StatusText = "Error in getHostRessourvesStorageUsed " + ex.Message;
                resdata.Status = false;
                functionReturnValue = resdata;
                ProjectData.ClearProjectError();
            }
            // Holds either resdata or the helper's own failure result, depending on the branch
            // taken above.
            return functionReturnValue;
        }
    }
}

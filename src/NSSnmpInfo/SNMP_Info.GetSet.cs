using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Org.Snmp.Snmp_pp;

namespace NSSnmpInfo
{
	public partial class SNMP_Info
	{
		/// <summary>
		/// Gets set values : IPRoute Table: 
		///Object that describes the IP Address, Network Masked, Cost Of Dinging out to this network,. etc. 
		///in a route
		///1.3.6.1.2.1.4.21
		/// </summary>
		/// <returns>Walk Data Array</returns>
		/// <remarks></remarks>
		public FGGeneral.SNMPWalkCollection getSNMPipRoute (string ipaddress, string community, int version)
		{

			try {
				// Returns null on any exception, which lets callers tell a failed walk apart from
				// an empty one.
				return WalkSubTree (ipaddress, community, version, "1.3.6.1.2.1.4.21");
			} catch (Exception ex) {
				// Debug.WriteLine is compiled only into debug builds, so in a release build this
				// failure shows only as the null result.
				Debug.WriteLine("Error in getSNMPipRoute " + ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Gets set values : ipNetToMediaTable: 
		/// Object that describes the relation ship between interface and it's MAC address and .
		///1.3.6.1.2.1.4.22
		/// </summary>
		/// <returns>Walk Data Array</returns>
		/// <remarks></remarks>
		public FGGeneral.SNMPWalkCollection getSNMPipNetToMediaTable (string ipaddress, string community, int version)
		{

			try {
				// Returns null on any exception, which lets callers tell a failed walk apart from
				// an empty one.
				return WalkSubTree (ipaddress, community, version, "1.3.6.1.2.1.4.22");
			} catch (Exception ex) {
				Debug.WriteLine("Error in getSNMPipNetToMediaTable " + ex.Message);
				return null;
			}
		}
		/// <summary>
		/// Converts a sysUpTime value in ticks to a readable string
		/// </summary>
		/// <returns>Uptime text, or nothing on error</returns>
		/// <remarks></remarks>
		public string convertSysuptimeToStr (long Sysuptime)
		{
			try {
				// sysUpTime counts hundredths of a second, so 8640000 ticks is one day. The text
				// layout comes from TimeTicks.ToString.
				TimeTicks newTimeT = new TimeTicks(Sysuptime);
				return newTimeT.ToString();
			} catch (Exception ex) {
				Debug.WriteLine("Error in convertSysuptimeToStr " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Write-Object that is used to Write SNMP value on device with write access
		///1.3.6.1.2.1.1.6.0
		///Sys Location OID
		/// </summary>
		/// <returns>FGGenral Data</returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data WriteSNMPLocation (string IPAddress, string readCommunity, string WriteCommunity, 
			string Value)
		{
			// Declared outside the try so the catch can dispose it. It stays null when the
			// constructor throws, hence the null-conditional Dispose.
			Snmp snmpobj = null;
			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(IPAddress);

				// These single-object writes always use SNMPv1, whatever the device supports.
				SnmpVersion snmpVer = SnmpVersion.Ver1;

				// The read and write communities are both handed to the target. The set request
				// uses the write community.
				CTarget tgt1v1 = new CTarget(addr1, snmpVer, readCommunity, WriteCommunity);

				Oid queryOID = new Oid("1.3.6.1.2.1.1.6.0");
				OctetStr SysNameVal = new OctetStr(Value);

				Vb vb = new Vb(queryOID, SysNameVal);
				Pdu pdu1 = new Pdu(PduType.SetRequest, vb);

				// The response is not inspected, so success here means only that Invoke did not
				// throw.
				Pdu resp1 = snmpobj.Invoke(pdu1, tgt1v1);
				snmpobj.Dispose();

				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				tempData.StatusText = "SNMP Set Succesfully";
				tempData.Status = true;
				return tempData;
			} catch (Exception ex) {
				Debug.WriteLine("Error in WriteSNMPLocation " + ex.Message);
				snmpobj?.Dispose();
				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				// The exception message is appended so the caller sees why the set failed. Status
				// false marks the failure.
				tempData.StatusText = "SNMP Failed to set value on device " + ex.Message;
				tempData.Status = false;
				return tempData;
			} 
		}
		/// <summary>
		/// Write- Object that is used to Write SNMP value on device with write access
		///1.3.6.1.2.1.1.4.0
		///Sys Contact OID
		/// </summary>
		/// <returns>FGGenral Data</returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data WriteSNMPContact (string IPAddress, string readCommunity, string WriteCommunity, string Value)
		{ 

			// The same steps as WriteSNMPLocation. Only the OID differs.
			Snmp snmpobj = null;
			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(IPAddress);

				SnmpVersion snmpVer = SnmpVersion.Ver1;
				CTarget tgt1v1 = new CTarget(addr1, snmpVer, readCommunity, WriteCommunity);

				Oid queryOID = new Oid("1.3.6.1.2.1.1.4.0");
				OctetStr SysNameVal = new OctetStr(Value);

				Vb vb = new Vb(queryOID, SysNameVal);
				Pdu pdu1 = new Pdu(PduType.SetRequest, vb);
				Pdu resp1 = snmpobj.Invoke(pdu1, tgt1v1);
				snmpobj.Dispose();

				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				tempData.StatusText = "SNMP Set Succesfully";
				tempData.Status = true;
				return tempData;
			} catch (Exception ex) {
				Debug.WriteLine("Error in WriteSNMPcontact " + ex.Message);
				snmpobj?.Dispose();
				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				tempData.StatusText = "SNMP Failed to set value on device " + ex.Message;
				tempData.Status = false;
				return tempData;
			} 
		}
		/// <summary>
		/// Write- Object that is used to Write SNMP value on device with write access
		///1.3.6.1.2.1.1.5.0
		///Sys Name OID
		/// </summary>
		/// <returns>FGGenral Data</returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data WriteSNMPSysName (string IPAddress, string readCommunity, string WriteCommunity, 
			string Value)
		{
			// The same steps as WriteSNMPLocation. Only the OID differs.
			Snmp snmpobj = null;
			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(IPAddress);

				SnmpVersion snmpVer = SnmpVersion.Ver1;

				CTarget tgt1v1 = new CTarget(addr1, snmpVer, readCommunity, WriteCommunity);

				Oid queryOID = new Oid("1.3.6.1.2.1.1.5.0");
				OctetStr SysNameVal = new OctetStr(Value);

				Vb vb = new Vb(queryOID, SysNameVal);
				Pdu pdu1 = new Pdu(PduType.SetRequest, vb);
				Pdu resp1 = snmpobj.Invoke(pdu1, tgt1v1);
				snmpobj.Dispose();

				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				tempData.StatusText = "SNMP Set Succesfully";
				tempData.Status = true;
				return tempData;
			} catch (Exception ex) {
				Debug.WriteLine("Error in WriteSNMPSysName " + ex.Message);
				snmpobj?.Dispose();
				FGGeneral.SNMP_Data tempData = new FGGeneral.SNMP_Data();
				tempData.StatusText = "SNMP Failed to set value on device " + ex.Message;
				tempData.Status = false;
				return tempData;
			} 
		}


		/// <summary>
		/// Write-SNMP Set Request on device.
		/// This class doesn't check if the device has  write access or not
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="writecommunity"></param>
		/// <param name="version"></param>
		/// <param name="OID"></param>
		/// <param name="Value"></param>
		/// <param name="snmpValue"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data SNMPSet (string ipaddress, string writecommunity, int version, string OID, object Value, 
			FGGeneral.SNMP_DataType snmpValue)
		{
			// Created before the try so the catch fills in and returns this same object.
			FGGeneral.SNMP_Data outData = new FGGeneral.SNMP_Data();
			Snmp snmpobj = null;

			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(ipaddress);

				// Any version other than 1 or 2 falls back to SNMPv1.
				SnmpVersion snmpVer = SnmpVersion.Ver1;

				if (version == 1) {
					snmpVer = SnmpVersion.Ver1;
				} else if (version == 2) {
					snmpVer = SnmpVersion.Ver2;
				}

				Vb vb = null;

				// Only the write community is used for a set, so the read community is left empty.
				CTarget tgt1v1 = new CTarget(addr1, snmpVer, "", writecommunity);

				Oid queryOID = new Oid(OID);

				switch (snmpValue) {
					case FGGeneral.SNMP_DataType.asn_int:
						// Conversions.ToInteger accepts numeric strings and rounds fractions half
						// to even, so 2.5 sends 2 and 3.5 sends 4. A value outside the Int32 range
						// throws OverflowException, which ends as Status false.
						SnmpInt32 intval = new SnmpInt32(Conversions.ToInteger(Value));
						vb = new Vb(queryOID, intval);
						break;
					case FGGeneral.SNMP_DataType.asn_str:
						OctetStr strval = new OctetStr(Conversions.ToString(Value));
						vb = new Vb(queryOID, strval);
						break;
					case FGGeneral.SNMP_DataType.asn_ticks:
						// The number is taken as hundredths of a second, so 6000 is one minute.
						TimeTicks ticksvals = new TimeTicks(Conversions.ToLong(Value));
						vb = new Vb(queryOID, ticksvals);
						break;
					case FGGeneral.SNMP_DataType.asn_ip:
						byte[] ipval = new byte[4];
						string[] ipsplit = Strings.Split(Conversions.ToString(Value), ".", -1, CompareMethod.Binary);

						// Fewer than four parts throw IndexOutOfRangeException and a part above
						// 255 throws OverflowException, and both end as Status false. Parts after
						// the fourth are ignored.
						ipval[0] = Conversions.ToByte(ipsplit[0]);
						ipval[1] = Conversions.ToByte(ipsplit[1]);
						ipval[2] = Conversions.ToByte(ipsplit[2]);
						ipval[3] = Conversions.ToByte(ipsplit[3]);


						OctetStr ipvalocts = new OctetStr(ipval);
						vb = new Vb(queryOID, ipvalocts);
						break;
					case FGGeneral.SNMP_DataType.asn_ipaddress:
						// asn_ipaddress sends the SNMP IpAddress type instead of a plain octet
						// string.
						IpAddress ipaddrval = new IpAddress(Conversions.ToString(Value));
						vb = new Vb(queryOID, ipaddrval);
						break;
				}
				// When no case matched, no request is sent, yet the method still reports success.
				if ((vb != null)) {
					Pdu pdusetreq = new Pdu(PduType.SetRequest, vb);
					Pdu resp1 = snmpobj.Invoke(pdusetreq, tgt1v1);
				}
				// Disposed here on success. When anything above throws, the catch disposes
				// instead.
				snmpobj.Dispose();
				// Dropping the reference does not close the session by itself. It only releases
				// this method's hold on it.
				snmpobj = null;

				// Status true only means Invoke returned without throwing. Error fields in the
				// response are not examined.
				outData.Status = true;
				outData.StatusText = "SNMP Set Succesfull";
				return outData;
			} catch (Exception ex) {
				Debug.WriteLine("Error in SNMPSet " + ex.Message);
				snmpobj?.Dispose();
				outData.Status = false;
				// On failure, StatusText holds only the exception message.
				outData.StatusText = ex.Message;
				return outData;
			} 
		}
		/// <summary>
		/// Write-SNMP Set Request on device.
		/// This class doesn't check if the device has  write access or not
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="writecommunity"></param>
		/// <param name="version"></param>
		/// <param name="snmpValues"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data SNMPSetArray (string ipaddress, string writecommunity, int version, ArrayList snmpValues)
		{
			FGGeneral.SNMP_Data outData = new FGGeneral.SNMP_Data();
			Snmp snmpobj = null;

			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(ipaddress);

				SnmpVersion snmpVer = SnmpVersion.Ver1;

				if (version == 1) {
					snmpVer = SnmpVersion.Ver1;
				} else if (version == 2) {
					snmpVer = SnmpVersion.Ver2;
				}
				// The array holds exactly one slot per input item. An item whose Datatype matches
				// no case leaves its slot null.
				Vb[] snmpvbs = new Vb[snmpValues.Count];

				CTarget tgt1v1 = new CTarget(addr1, snmpVer, "", writecommunity);
				int sCounter = 0;
				// Each element is cast to SNMP_Data_Value. Any other element type throws
				// InvalidCastException, which is caught and returned as Status false.
				foreach (FGGeneral.SNMP_Data_Value item in snmpValues) {
					Oid queryOID = new Oid(item.OID);

					switch (item.Datatype) {
						case FGGeneral.SNMP_DataType.asn_int:
							SnmpInt32 intval = new SnmpInt32(Conversions.ToInteger(item.Value));
							 snmpvbs[sCounter] = new Vb(queryOID, intval);
							break;
						case FGGeneral.SNMP_DataType.asn_str:
							OctetStr strval = new OctetStr(Conversions.ToString(item.Value));
							snmpvbs[sCounter] = new Vb(queryOID, strval);
							break;
						case FGGeneral.SNMP_DataType.asn_ticks:
							TimeTicks ticksvals = new TimeTicks(Conversions.ToLong(item.Value));
							snmpvbs[sCounter] = new Vb(queryOID, ticksvals);
							break;
						case FGGeneral.SNMP_DataType.asn_ip:
							byte[] ipval = new byte[4];
							string[] ipsplit = Strings.Split(Conversions.ToString(item.Value), ".", -1, CompareMethod.Binary);

							ipval[0] = Conversions.ToByte(ipsplit[0]);
							ipval[1] = Conversions.ToByte(ipsplit[1]);
							ipval[2] = Conversions.ToByte(ipsplit[2]);
							ipval[3] = Conversions.ToByte(ipsplit[3]);


							OctetStr ipvalocts = new OctetStr(ipval);
							snmpvbs[sCounter] = new Vb(queryOID, ipvalocts);
							break;
						case FGGeneral.SNMP_DataType.asn_ipaddress:
							IpAddress ipaddrval = new IpAddress(Conversions.ToString(item.Value));
							snmpvbs[sCounter] = new Vb(queryOID, ipaddrval);
							break;
						default:
							break;
					}
					// The counter advances for every item, matched or not, so slot i always
					// belongs to item i.
					sCounter += 1;
				}
				if ((snmpvbs != null)) {
					// All varbinds go in one SetRequest, which an SNMP agent applies as a whole or
					// not at all.
					Pdu pdusetreq = new Pdu(PduType.SetRequest, snmpvbs);
					Pdu resp1 = snmpobj.Invoke(pdusetreq, tgt1v1);
				}
				snmpobj.Dispose();
				snmpobj = null;

				outData.Status = true;
				outData.StatusText = "SNMP SetArray succesfull";
				return outData;
			} catch (Exception ex) {
				// This failure path writes to the console rather than the debug output, and its
				// text names SNMPSet.
				Console.WriteLine("Error in SNMPSet " + ex.Message);
				snmpobj?.Dispose();
				outData.Status = false;
				outData.StatusText = ex.Message;
				return outData;
			} 
		}
		/// <summary>
		/// Write-SNMP Get Array Request on device.
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="writecommunity"></param>
		/// <param name="version"></param>
		/// <param name="snmpValues"></param>
		/// <param name="timeout"></param>
		/// <param name="retry"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public FGGeneral.SNMP_Data SNMPGetArray (string ipaddress, string writecommunity, int version, ArrayList snmpValues, 
			int timeout = 3000, int retry = 3)
		{
			FGGeneral.SNMP_Data outData = new FGGeneral.SNMP_Data();
			Snmp snmpobj = null;

			try {
				snmpobj = new Snmp(false);

				UdpAddress addr1 = new UdpAddress(ipaddress);

				SnmpVersion snmpVer = SnmpVersion.Ver1;

				if (version == 1) {
					snmpVer = SnmpVersion.Ver1;
				} else if (version == 2) {
					snmpVer = SnmpVersion.Ver2;
				}
				Vb[] snmpvbs = new Vb[snmpValues.Count];

				// The same community string is passed as both read and write community. The
				// timeout and retries go to this target alone, not to the static defaults.
				CTarget tgt1v1 = new CTarget(addr1, snmpVer, writecommunity, writecommunity, retry, timeout);
				int sCounter = 0;
				foreach (FGGeneral.SNMP_Data_Value item in snmpValues) {
					Oid queryOID = new Oid(item.OID);

					// An entry of an unmatched type leaves its slot in snmpvbs null.
					switch (item.Datatype) {
						// The value is still converted although the agent ignores values in a Get
						// request. A non-numeric Value therefore throws, and the whole call
						// returns Status false.
						case FGGeneral.SNMP_DataType.asn_int:
							SnmpInt32 intval = new SnmpInt32(Conversions.ToInteger(item.Value));
							snmpvbs[sCounter] = new Vb(queryOID, intval);
							break;
						case FGGeneral.SNMP_DataType.asn_str:
							// A Get sends only the OIDs, so string slots carry an empty value. The
							// agent fills in the real value in the response.
							OctetStr strval = new OctetStr("");
							snmpvbs[sCounter] = new Vb(queryOID, strval);
							break;
						case FGGeneral.SNMP_DataType.asn_ticks:
							TimeTicks ticksvals = new TimeTicks(Conversions.ToLong(item.Value));
							snmpvbs[sCounter] = new Vb(queryOID, ticksvals);
							break;
						case FGGeneral.SNMP_DataType.asn_ip:
							byte[] ipval = new byte[4];
							string[] ipsplit = Strings.Split(Conversions.ToString(item.Value), ".");

							ipval[0] = Conversions.ToByte(ipsplit[0]);
							ipval[1] = Conversions.ToByte(ipsplit[1]);
							ipval[2] = Conversions.ToByte(ipsplit[2]);
							ipval[3] = Conversions.ToByte(ipsplit[3]);


							OctetStr ipvalocts = new OctetStr(ipval);
							snmpvbs[sCounter] = new Vb(queryOID, ipvalocts);
							break;
						case FGGeneral.SNMP_DataType.asn_ipaddress:
							// This slot carries the OID with no value at all.
							snmpvbs[sCounter] = new Vb(queryOID);
							break;
					}
					sCounter += 1;
				}
				if ((snmpvbs != null)) {
					// The varbinds keep the input order, so the response entries line up with
					// snmpValues by position.
					Pdu pdusetreq = new Pdu(PduType.Get, snmpvbs);
					Pdu resp1 = snmpobj.Invoke(pdusetreq, tgt1v1);
					Vb[] getReturnList = null;
					// When the response has no varbinds, Value stays null while Status is still
					// true.
					if (resp1.Count > 0) {
						// The response Vb array is stored in Value as Vb[], which
						// SNMPGetArrayToWalkData casts back.
						getReturnList = resp1.Vbs;
						for (int idx = 0; idx < resp1.Count; idx++) {
							Vb v = resp1[idx];
							// Each returned value is echoed to the debug output only.
							Debug.WriteLine(v.Value.ToString());
						}
					}
					snmpobj.Dispose();
					snmpobj = null;

					outData.Status = true;
					outData.StatusText = "SNMP GetArray succesfull";
					outData.Value = getReturnList;
				} else {
					outData.Status = false;
					outData.StatusText = "SNMP GetArray Failed";
				}

				return outData;
			} catch (Exception ex) {
				Debug.WriteLine("Error in SNMP GetArray Failed " + ex.Message);
				snmpobj?.Dispose();
				outData.Status = false;
				outData.StatusText = ex.Message;
				return outData;
			} 
		}
		/// <summary>
		/// Used to Return Data in the form of snmp Walk
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="writecommunity"></param>
		/// <param name="version"></param>
		/// <param name="snmpValues"></param>
		/// <param name="timeout"></param>
		/// <param name="retry"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public List<FGGeneral.SNMP_Walk_Data> SNMPGetArrayToWalkData (string ipaddress, string writecommunity, int version, 
			ArrayList snmpValues, int timeout = 3000, int retry = 3)
		{
			try {
				List<FGGeneral.SNMP_Walk_Data> outData = new List<FGGeneral.SNMP_Walk_Data>();
				// When GetArr.Status is false, the result is an empty list, not null. Null is
				// returned only when an exception is thrown.
				var GetArr = SNMPGetArray(ipaddress, writecommunity, version, snmpValues, timeout, retry);
				if (GetArr.Status)
					outData = SNMPValToWalkData((Vb[])GetArr.Value);
				return outData;
			} catch (Exception ex) {
				Debug.WriteLine("");
				// The subroutine name carries the device address, so handlers can tell devices
				// apart.
				ReturnErrorEvent?.Invoke("SNMPGetArrayToWalkData - SNMP " + ipaddress, ex.Message);
			} 
			return null;
		}
		/// <summary>
		/// Utilizes the SNMPGetNextArray function to return a list containing
		/// matching OIDs on a device
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="writecommunity"></param>
		/// <param name="version"></param>
		/// <param name="snmpValues"></param>
		/// <param name="timeout"></param>
		/// <param name="retry"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public List<FGGeneral.SNMP_Walk_Data> SNMPGetNextArrayToWalkData (string ipaddress, string writecommunity, int version, 
			ArrayList snmpValues, int timeout = 3000, int retry = 3)
		{
			try {
				List<FGGeneral.SNMP_Walk_Data> outData = new List<FGGeneral.SNMP_Walk_Data>();
				// SNMPGetNextArray catches nothing, so its errors land in the catch below, which
				// raises ReturnError and returns null.
				var GetArr = SNMPGetNextArray(ipaddress, writecommunity, version, snmpValues, timeout, retry);
				// Each element of GetArr is one Vb array. Their walk entries are appended in the
				// order they arrive.
				foreach (Vb[] item in GetArr) {
					outData.AddRange(SNMPValToWalkData(item));
				}
				return outData;
			} catch (Exception ex) {
				Debug.WriteLine("");
				ReturnErrorEvent?.Invoke("SNMPGetNextArrayToWalkData - SNMP " + ipaddress, ex.Message);
			} 
			return null;
		}
	}
}

/*
 * Reads and writes per-user UDP settings kept as INI files in a UDP_Config folder under the user
 * data path. UDP_Receive.ini holds one section per sim with the port its data is received on. A
 * file named after each sim holds that sim's forwarding targets in sections FW_0 to FW_49. Every
 * public method except GetSimUDPForwardConfig first checks controlNum through
 * GlobalData.CompareIdentifyer and does nothing when it fails. Forwarding sections are parsed by
 * GetEndPointFromSection: the forwarding reader and the remover drop the sections it rejects and
 * rewrite the file, and duplicates by address and port are skipped on read and refused on add.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using IniParser;
using IniParser.Model;
using System.Net;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using EndPoint = Assets.Race_Hub_Scripts.Services.SimData.UDP.EndPoint;

namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
	public static class UDPConfig
	{
		/// <summary>
		/// Returns the configured receive port for each sim. A section is skipped when it doesn't
		/// name a sim strictly inside the UDP range, lacks a numeric port, or gives a port outside
		/// simPortRange, whose bounds are inclusive. Example: [F12019] with port=20777 yields one
		/// entry if 20777 lies within that range.
		/// </summary>
		public static Dictionary<Sim_ID, int> GetUDPReceiveConfig(int controlNum)
		{
			Dictionary<Sim_ID, int> cfgPorts = new Dictionary<Sim_ID, int>();
						
			if(!GlobalData.CompareIdentifyer(controlNum, true))
				return cfgPorts;
			
			string userData = QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath();
			
			// The path is built by concatenation, so it relies on GetWinUserDataPath ending with a
			// separator.
			string udpConfigPath = userData + "UDP_Config\\";
			string filePath = udpConfigPath + "UDP_Receive.ini";

			if(!File.Exists(filePath))
				return cfgPorts;
			
			IniData data;
			FileIniDataParser parser = new FileIniDataParser();
	
			try
			{
				data = parser.ReadFile(filePath);
			}
			catch
			{
				// An unreadable file is deleted, so the next call finds no file and a later
				// SetUDPReceivePort starts from an empty one.
				File.Delete(filePath);
				return cfgPorts;
			}
			
			foreach(SectionData section in data.Sections)
			{
				Sim_ID id;
				
				if(!Enum.TryParse(section.SectionName, out id))
					continue;
				
				// Both range markers themselves are excluded, here and in the other methods that
				// test this range.
				if(id <= Sim_ID.StartOfUDPRange || id >= Sim_ID.EndOfUDPRange)
					continue;
				
				if(!section.Keys.ContainsKey("port"))
					continue;					
				
				int port;
				
				if(!int.TryParse(section.Keys["port"], out port))
					continue;
				
				if(port < Helpers.Network.simPortRange.Min || port > Helpers.Network.simPortRange.Max)
					continue;
				
				cfgPorts.Add(id, port);
				
				continue;
			}
					
			return cfgPorts;
			
		}

		/// <summary>
		/// The checks run in a fixed order and the first failing one decides the result; the INI
		/// file is touched only after all of them pass.
		/// </summary>
		public static PortResult SetUDPReceivePort(int controlNum, Sim_ID id, int portNew)
		{
			if(!GlobalData.CompareIdentifyer(controlNum, false))
			{
				return PortResult.AccessDenied;
			}
			
			if(GlobalData.SimRunning == id)
			{
				return PortResult.SimIsRunning;
			}
									
			UDPInfo udpInfo = GlobalData.GetUDPinfo(id);
			if(udpInfo == null)
				return PortResult.NotUsingUDP;
									
			if(portNew < Helpers.Network.simPortRange.Min || portNew > Helpers.Network.simPortRange.Max)
			{
				return PortResult.OutOfRange;
			}
			
			List<UDPForwarding> forwardings = Forward.GetUDPForwardingList(id);
			
			foreach(UDPForwarding info2 in forwardings)
			{
				ErrorInformer.AddMessageWithTrace($"forwarding: {info2.IP_Str}:{info2.port.ToString()} format{info2.format} act{info2.active}", "UDPConfig");
				// A forwarding target on this machine, at its local address or loopback, that
				// already uses the new port blocks the change.
				if(info2.IP_Str == Helpers.Network.localIP_Str || info2.IP_Str == "127.0.0.1")
				{
					if(info2.port == portNew)
					{
						return PortResult.UsedForForwarding;
					}
				}
			}
		
			string userData = QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath();
			string udpConfigPath = userData + "UDP_Config\\";
			
			string filePath = udpConfigPath + "UDP_Receive.ini";
			
			FileIniDataParser parser = new FileIniDataParser();
			IniData data;
			if(File.Exists(filePath))
			{
				data = parser.ReadFile(filePath);
			}
			else
			{
				data = new IniData();
				if(!Directory.Exists(udpConfigPath))
				    Directory.CreateDirectory(udpConfigPath);
			}
			
			if(!data.Sections.ContainsSection(id.ToString()))
			{
				data.Sections.AddSection(id.ToString());
			}
			
			// A missing key is written at once and reported as Success.
			if(!data[id.ToString()].ContainsKey("port"))
			{
				data[id.ToString()].AddKey("port", portNew.ToString());
				parser.WriteFile(filePath, data);
				return PortResult.Success;
			}
			else
			{
				int oldPort;
				try
				{
					// An unparsable stored value counts as 0 and is then compared like any other
					// port.
					oldPort = Convert.ToInt32(data[id.ToString()]["port"]);
				}
				catch
				{
					oldPort = 0;
				}
				
				if(oldPort != portNew)
				{
					data[id.ToString()]["port"] = portNew.ToString();
					parser.WriteFile(filePath, data);
					return PortResult.Success;
				}
			}
			  
			// Reached only when the file already holds portNew. Example: the file holds 20777, the
			// sim's UDPInfo still uses 20778, and portNew is 20777, so nothing is written but
			// Success is returned. If UDP_Port is also 20777 the result is AlreadySet.
			if(udpInfo.UDP_Port != portNew)
				return PortResult.Success;
			
			return PortResult.AlreadySet;
			
		}
		
		/// <summary>
		/// Returns a sim's forwarding targets in file order, active and inactive alike. The list is
		/// empty when the sim is outside the UDP range, udpInfo is null or the sim's file is
		/// missing.
		/// </summary>
		public static List<EndPoint> GetSimUDPForwardConfig(Sim_ID id, UDPInfo udpInfo)
		{
			List<EndPoint> returnlist = new List<EndPoint>();

			if(id <= Sim_ID.StartOfUDPRange || id >= Sim_ID.EndOfUDPRange)
				return returnlist;
			
			if(udpInfo == null)
				return returnlist;
			
			string userData = QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath();			
			string udpConfigPath = userData + "UDP_Config\\";
			string filePath = udpConfigPath + id.ToString() + ".ini";
			
			if(!File.Exists(filePath))
				return returnlist;
			
			IniData data;
			FileIniDataParser parser = new FileIniDataParser();
			data = parser.ReadFile(filePath);
			
			List<string> invalidSections = new List<string>();
			
			foreach(SectionData sect in data.Sections)
			{
				EndPoint? endPoint = GetEndPointFromSection(sect);
					
				if(endPoint == null)
				{
					invalidSections.Add(sect.SectionName);
					continue;
				}
				
				EndPoint epNew = (EndPoint)endPoint;
				
				// A loopback target on the sim's own receive port is left out of the list but
				// stays in the file.
				if(((epNew.IpEndPoint.Address).ToString() == "127.0.0.1") && epNew.IpEndPoint.Port == udpInfo.UDP_Port)
					continue;
				
				bool nextSection = false;
				
				// Duplicates are matched by address text and port; the first section wins and
				// later ones are skipped but kept in the file.
				foreach(EndPoint test in returnlist)
				{
					if(test.IpEndPoint.Port == epNew.IpEndPoint.Port && (test.IpEndPoint.Address).ToString() == (epNew.IpEndPoint.Address).ToString())
					{
						nextSection = true;
						break;
					}
				}
				
				if(nextSection)
					continue;
				
				returnlist.Add(epNew);
			}
			
			// Rejected sections are removed after the loop because the section collection can't
			// change while it is enumerated. The file is rewritten only when something was
			// removed.
			if(invalidSections.Count > 0)
			{
				foreach(string sectName in invalidSections)
					data.Sections.RemoveSection(sectName);

				parser.WriteFile(filePath, data);
			}
						
			return returnlist;
		}

		/// <summary>
		/// Appends one forwarding target to the sim's file. It returns silently on a failed check,
		/// an out-of-range sim, null forwarding, an invalid IP or port, a duplicate, or when no
		/// free section name is left.
		/// </summary>
		public static void AddSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
		{
			if(!GlobalData.CompareIdentifyer(controlNum, false))
				return;

			if(sim_Id <= Sim_ID.StartOfUDPRange || sim_Id >= Sim_ID.EndOfUDPRange)
				return;
			
			if(forwarding == null)
				return;
			
			IPAddress valid = Helpers.Network.GetValid_IP(forwarding.IP_Str);
			
			if(valid == null)
				return;
		
			EndPoint newEP;
			newEP = new EndPoint();
	
			try
			{
				// IPEndPoint rejects ports outside 0 to 65535, and the catch turns that into a
				// silent return.
				newEP.IpEndPoint = new IPEndPoint(valid, Convert.ToInt32(forwarding.port));
				newEP.Active = forwarding.active;
				newEP.Format = forwarding.format;
			}
			catch
			{
				return;
			}
			
			string userData = QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath();
			string udpConfigPath = userData + "UDP_Config\\";
			string filePath = udpConfigPath + sim_Id.ToString() + ".ini";
			
			FileIniDataParser parser = new FileIniDataParser();
			IniData data;
	
			if(File.Exists(filePath))
			{
				data = parser.ReadFile(filePath);
			}
			else
			{
				data = new IniData();
				if(!Directory.Exists(udpConfigPath))
				{
				    Directory.CreateDirectory(udpConfigPath);
				}
			}
			
			foreach(SectionData sect in data.Sections)
			{
				EndPoint? endPoint = GetEndPointFromSection(sect);
					
				if(endPoint == null)
					continue;
				
				EndPoint epCheck = (EndPoint)endPoint;
				
				// Only sections that parse are compared; malformed ones are ignored here and left
				// in the file.
				if(epCheck.IpEndPoint.Port == newEP.IpEndPoint.Port && (epCheck.IpEndPoint.Address).ToString() == (newEP.IpEndPoint.Address).ToString())
				{
					return;
				}
				
			}
						
			string sectionName = "";
			
			// FW_0 to FW_49 are tried in order and the first unused name is taken. With FW_0 and
			// FW_2 present, the new section becomes FW_1; with all 50 used, nothing is written.
			for(int i = 0; i < 50; i++)
			{
				if(!data.Sections.ContainsSection("FW_" + i.ToString()))
				{
					sectionName = "FW_" + i.ToString();
					break;
				}
			}
			
			if(sectionName == "")
				return;
			
			SectionData newSec = new SectionData(sectionName);
			
			
			// These are the four keys GetEndPointFromSection requires; Active is written as True
			// or False, which Convert.ToBoolean reads back.
			newSec.Keys.AddKey("IP", newEP.IpEndPoint.Address.ToString());
			newSec.Keys.AddKey("port", newEP.IpEndPoint.Port.ToString());
			newSec.Keys.AddKey("active", newEP.Active.ToString() );
			newSec.Keys.AddKey("Format", newEP.Format );
			
			data.Sections.Add(newSec);
			
			parser.WriteFile(filePath, data);
					
		}
		
		/// <summary>
		/// Deletes every section matching the forwarding's address and port, and in the same pass
		/// any section GetEndPointFromSection rejects; the file is rewritten only when a section
		/// goes.
		/// </summary>
		public static void RemoveSimUDPForward(int controlNum, Sim_ID sim_Id, UDPForwarding forwarding)
		{
			if(!GlobalData.CompareIdentifyer(controlNum, false))
				return;
			
			if(forwarding == null)
				return;
			
			string userData = QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath();			
			string udpConfigPath = userData + "UDP_Config\\";
			string filePath = udpConfigPath + sim_Id.ToString() + ".ini";
			
			if(!File.Exists(filePath))
				return;

			IPAddress valid = Helpers.Network.GetValid_IP(forwarding.IP_Str);
			
			if(valid == null)
				return;
			
			FileIniDataParser parser = new FileIniDataParser();
			IniData data = parser.ReadFile(filePath);

			List<string> delete = new List<string>();
	
			foreach(SectionData sect in data.Sections)
			{
				EndPoint? endPoint = GetEndPointFromSection(sect);
					
				if(endPoint == null)
				{
					delete.Add(sect.SectionName);
					continue;
				}
				
				EndPoint epCheck = (EndPoint)endPoint;
			
				// Both addresses come from GetValid_IP and are compared as IPAddress text, so the
				// stored and given values are formatted the same way.
				if(epCheck.IpEndPoint.Port == forwarding.port && (epCheck.IpEndPoint.Address).ToString() == (valid).ToString())
				{
					delete.Add(sect.SectionName);
					ErrorInformer.AddMessageWithTrace($"Removed Forwarding from ini" + (epCheck.IpEndPoint.Address)?.ToString() + ":" + epCheck.IpEndPoint.Port.ToString(), "UDP Config line 577");
				}
			}
			
			if(delete.Count > 0)
			{
				foreach(string sectName in delete)
					data.Sections.RemoveSection(sectName);

				parser.WriteFile(filePath, data);
			}

		}
		

		#region PRIVATE
		
		/// <summary>
		/// Returns null unless the section has IP, port, active and a non-empty Format, the IP
		/// passes GetValid_IP, and port and active convert. Any conversion failure also yields
		/// null, which callers treat as an invalid section.
		/// </summary>
		private static EndPoint? GetEndPointFromSection(SectionData sect)
		{
			if(!sect.Keys.ContainsKey("IP") || !sect.Keys.ContainsKey("port") || !sect.Keys.ContainsKey("active") || !sect.Keys.ContainsKey("Format"))
				return null;
			
			if(sect.Keys["Format"] == "")
				return null;
			
			IPAddress valid = Helpers.Network.GetValid_IP(sect.Keys["IP"]);
			
			if(valid == null)
				return null;
			
			try
			{
				return new EndPoint {
						IpEndPoint = new IPEndPoint(valid, Convert.ToInt32(sect.Keys["port"])),
						Active = Convert.ToBoolean(sect.Keys["active"]),
						Format = sect.Keys["Format"]
				};
			}
			catch
			{
				return null;
			}
			
		}
		
		#endregion
	}
 	
}

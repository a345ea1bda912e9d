/*
 * Reads the machine's Windows optional features over WMI, arranges them into a parent/child tree
 * and stores that tree as JSON in the local cache; it also turns single features on or off through
 * PowerShell. SetOptionalFeaturesInDataBase drives the read path: GetAllFeatures returns raw WMI
 * rows, ToWindowsOptionalFeatureList maps them and drops uncaptioned ones, AddParents fills Parent
 * from a fixed name map, and FromFeatureToFeatureTree nests the flat list. The enable and disable
 * methods stand apart from that path and report success as the absence of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Management;
using Microsoft.Extensions.Logging;
using System.Management.Automation;
using System.Text.Json;
using welreTix.netcore;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
	public class WindowsOptionalFeaturesController
	{
		private readonly ILogger<Object> _logger;

		public WindowsOptionalFeaturesController(ILogger<object> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Builds Enable-WindowsOptionalFeature against the running system and returns true once
		/// the runner returns without throwing; the runner's result object is discarded.
		/// </summary>
		public Boolean PowershellActivateFeature(string featureName)
		{
			try
			{
				PSCommand psCommandActivate = new PSCommand();

				// -All also enables any parent features the named feature needs, and -NoRestart
				// suppresses the reboot prompt.
				psCommandActivate.AddCommand("Enable-WindowsOptionalFeature")
					.AddParameter("Online")
					.AddParameter("FeatureName", featureName)
					.AddParameter("All")
					.AddParameter("NoRestart");


				// A failure of the command is logged and returns false.
				PowerShellTaskRunner.Instance.RunCommand<PSObject>(psCommandActivate);

				// Only reached when RunCommand did not throw, so this line records a successful
				// request.
				_logger.LogInformation("PowershellActivateFeature: " + featureName);
			}
			catch (Exception ex)
			{
				_logger.LogError("PowershellActivateFeature: " + ex);
				return false;
			}

			return true;
		}

		public Boolean PowershellDisableFeature(string featureName)
		{
			try
			{
				PSCommand psCommandActivate = new PSCommand();

				// Unlike activation there is no -All, so only the named feature is disabled and
				// features that depend on it are not passed explicitly.
				psCommandActivate.AddCommand("Disable-WindowsOptionalFeature")
					.AddParameter("Online")
					.AddParameter("FeatureName", featureName)
					.AddParameter("NoRestart");


				PowerShellTaskRunner.Instance.RunCommand<PSObject>(psCommandActivate);

				return true;
			}
			catch (Exception ex)
			{
				_logger.LogError("PowershellDisableFeature: " + ex);
				return false;
			}
		}


		/// <summary>
		/// Each stage runs only if the one before produced a list; a caught failure in parsing or
		/// tree building leaves its variable null, so the method returns false and the cache is
		/// untouched.
		/// </summary>
		public async Task<bool> SetOptionalFeaturesInDataBase()
		{
			JsonSerializerOptions options = new JsonSerializerOptions
			{
				WriteIndented = true
			};

			// GetAllFeatures always returns a list, but an exception from the WMI query itself is
			// not caught here and propagates to the caller.
			List<Win32Options> objectList = GetAllFeatures();

			List<WindowsOptionalFeature> parsedList = null!;
			List<WindowsOptionalFeatureTree> treeList = null!;


			if (objectList != null)
			{
				try
				{
					// Sorting by Caption fixes the order in which the tree builder scans the flat
					// list.
					parsedList = ToWindowsOptionalFeatureList(objectList).OrderBy(x => x.Caption).ToList();
					_logger.LogInformation("parsedListCount: " + parsedList.Count());
				}
				catch (Exception ex)
				{
					_logger.LogError("parsedList = " + ex);
				}
			}

			if (parsedList != null)
			{
				try
				{
					// Parents must be set before the tree is built, because features whose Parent
					// stays empty become roots.
					AddParents(parsedList);
					treeList = FromFeatureToFeatureTree(parsedList);
					_logger.LogInformation("treeListCount: " + treeList.Count());
				}
				catch (Exception ex)
				{
					_logger.LogError("treeList = " + ex);
				}
			}

			if (treeList != null)
			{
				
				// If serialization throws, jsonString stays empty and the DTO is still cached with
				// an empty string, and the method still returns true.
				string jsonString = string.Empty;

				try
				{
					jsonString = JsonSerializer.Serialize(treeList, options);
				}
				catch(Exception ex)
				{
					_logger.LogError("jsonString " + ex);
            	}


				var _data = new DeviceWindowsOptionalFeaturesDto()
				{
					DeviceId = GlobalData.DeviceId,
					OptionalFeaturesJson = jsonString,
					LastOptionalFeaturesCheck = DateTimeOffset.UnixEpoch
				};

				// The update callback replaces the whole optional-features DTO in the cache rather
				// than merging into it.
				GlobalData.CurrentLocalCache.UpdateActualCache(cache => { cache.LocalWindowsOptionalFeaturesDto = _data ; });
				return true;
			}
			return false;
		}


		/// <summary>
		/// Runs a WMI query over Win32_OptionalFeature and copies six properties of each row into a
		/// Win32Options.
		/// </summary>
		public List<Win32Options> GetAllFeatures()
		{
			List<Win32Options> objectList = new List<Win32Options>();

			using (System.Management.ManagementObjectSearcher ManagementObjectSearcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_OptionalFeature"))
			{
				using (System.Management.ManagementObjectCollection queryCollection = ManagementObjectSearcher.Get())
				{
					foreach (System.Management.ManagementObject item in queryCollection)
					{
						try
						{
							Win32Options win32Options = new Win32Options();
							win32Options.Description = (string)item["Description"];							
							win32Options.InstallDate = (string)item["InstallDate"];
							win32Options.Name = (string)item["Name"];
							win32Options.Status = (string)item["Status"];
							win32Options.Caption = (string)item["Caption"];
							// Unboxing to uint throws when InstallState is null or of another
							// type; that row is logged and skipped while the loop continues with
							// the rest.
							win32Options.InstallState = (uint)item["InstallState"];

							objectList.Add(win32Options);
						}
						catch (Exception ex)
						{
							_logger.LogError("PowershellGetAllFeatures" + ex);
						}
					}
				}
			}
			
			return objectList;

		}

		/// <summary>
		/// Maps each row and keeps only those with a non-blank Caption, so an empty input yields an
		/// empty list, not null.
		/// </summary>
		public List<WindowsOptionalFeature> ToWindowsOptionalFeatureList(List<Win32Options> objectList)
		{
			List<WindowsOptionalFeature> parsedList = new List<WindowsOptionalFeature>();
			foreach (var item in objectList)
			{
				WindowsOptionalFeature optionalFeature = ToWindowsOptionalFeature(item);
				if (!string.IsNullOrWhiteSpace(optionalFeature.Caption))
				{
					parsedList.Add(optionalFeature);
				}
			}
			return parsedList;
		}

		/// <summary>
		/// Copies name, caption, state and install date; Parent is left unset here and is filled
		/// later by AddParents.
		/// </summary>
		private WindowsOptionalFeature ToWindowsOptionalFeature(Win32Options item)
		{
			WindowsOptionalFeature entity = new WindowsOptionalFeature();

			try
			{
				entity.Name = item.Name;
				entity.Caption = item.Caption;
				entity.State = item.InstallState;
				entity.InstallDate = item.InstallDate;

				if (string.IsNullOrWhiteSpace(entity.Caption))
				{
					Console.WriteLine(entity.Name + " has no caption");
				}
			}
			catch (Exception ex)
			{
				_logger.LogError("ToWindowsOptionalFeature: " + ex);
			}

			return entity;
		}

		/// <summary>
		/// this method turns a List of WindowsOptionalFeature into a TreeList
		/// </summary>
		/// <param name="optionalFeatures">list of optional features with their Parent already set</param>
		public static List<WindowsOptionalFeatureTree> FromFeatureToFeatureTree(List<WindowsOptionalFeature> optionalFeatures)
		{
			// Works on a copy so the caller's list keeps all its items while entries are removed
			// as they are placed.
			List<WindowsOptionalFeature> flatList = new List<WindowsOptionalFeature>();

			flatList.AddRange(optionalFeatures);

			List<WindowsOptionalFeatureTree> resultList = new List<WindowsOptionalFeatureTree>();
			// Moves every feature without a Parent into resultList as a root, removing it from
			// flatList.
			FromFeatureToFeatureTreeNode(flatList, resultList);

			bool dataLeft = false;

			// Repeats passes until one places nothing, so a child scanned before its parent is
			// placed is picked up on a later pass; features whose parent never appears stay in
			// flatList and are left out of the result.
			do
			{
				dataLeft = false;

				

			// Scanning backwards keeps RemoveAt(i) from shifting indexes that are still to be
			// visited; for example, if IIS-Security is scanned before IIS-WebServer has been
			// placed, IIS-Security waits for the next pass.
			for (int i = flatList.Count - 1; i >= 0; i--)
			{
				foreach (var WindowsOptionalFeatureTree in resultList)
				{
					if (WindowsOptionalFeatureTree.AddChild(flatList[i]))
					{
						flatList.RemoveAt(i);
						dataLeft = true;
						break;
					}
				}
			}
			} while (dataLeft);
			return resultList;
		}

		/// <summary>
		/// Because the scan runs from the end of the caption-sorted list, the roots appear in
		/// descending Caption order.
		/// </summary>
		private static void FromFeatureToFeatureTreeNode(List<WindowsOptionalFeature> incomingFeatureList, List<WindowsOptionalFeatureTree> resultList)
		{
			for (int i = incomingFeatureList.Count - 1; i >= 0; i--)
			{
				if (string.IsNullOrWhiteSpace(incomingFeatureList[i].Parent))
				{
					WindowsOptionalFeatureTree entry = new WindowsOptionalFeatureTree
					{
						Name = incomingFeatureList[i].Name,
						Caption = incomingFeatureList[i].Caption,
						IsActive = incomingFeatureList[i].State == 1,
					};
					resultList.Add(entry);
					incomingFeatureList.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Mutates the given features in place and returns nothing.
		/// </summary>
		public static void AddParents(List<WindowsOptionalFeature> features)
		{
			foreach (var item in features)
			{
				AddParentSingle(item);
			}
		}

		/// <summary>
		/// Maps a feature name to its parent's name; chains can be several levels deep, for example
		/// IIS-Metabase to IIS-IIS6ManagementCompatibility to IIS-WebServerManagementTools to
		/// IIS-WebServerRole.
		/// </summary>
		private static void AddParentSingle(WindowsOptionalFeature feature)
		{
			switch (feature.Name)
			{
				case "WCF-HTTP-Activation":
				case "WCF-NonHTTP-Activation":
					feature.Parent = "NetFx3";
					break;

				case "NetFx4Extended-ASPNET45":
				case "WCF-Services45":
					feature.Parent = "NetFx4-AdvSrvs";
					break;

				case "WCF-HTTP-Activation45":
				case "WCF-MSMQ-Activation45":
				case "WCF-Pipe-Activation45":
				case "WCF-TCP-PortSharing45":
				case "WCF-TCP-Activation45":
					feature.Parent = "WCF-Services45";
					break;


				//Für Client


				case "Client-EmbeddedBootExp":
				case "Client-KeyboardFilter":
				case "Client-EmbeddedLogon":
				case "Client-EmbeddedShellLauncher":
				case "Client-UnifiedWriteFilter":
					feature.Parent = "Client-DeviceLockdown";
					break;

				case "Microsoft-Hyper-V-Tools-All":
				case "Microsoft-Hyper-V":
					feature.Parent = "Microsoft-Hyper-V-All";
					break;

				case "Microsoft-Hyper-V-Management-Clients":
				case "Microsoft-Hyper-V-Management-PowerShell":
					feature.Parent = "Microsoft-Hyper-V-Tools-All";
					break;

				case "Microsoft-Hyper-V-Hypervisor":
				case "Microsoft-Hyper-V-Services":
					feature.Parent = "Microsoft-Hyper-V";
					break;



				case "IIS-WebServerManagementTools":
				case "IIS-FTPServer":
				case "IIS-WebServer":
					feature.Parent = "IIS-WebServerRole";
					break;

				case "IIS-FTPExtensibility":
				case "IIS-FTPSvc":
					feature.Parent = "IIS-FTPServer";
					break;

				case "IIS-ManagementConsole":
				case "IIS-ManagementService":
				case "IIS-ManagementScriptingTools":
				case "IIS-IIS6ManagementCompatibility":
					feature.Parent = "IIS-WebServerManagementTools";
					break;

				case "IIS-WMICompatibility":
				case "IIS-LegacyScripts":
				case "IIS-LegacySnapIn":
				case "IIS-Metabase":
					feature.Parent = "IIS-IIS6ManagementCompatibility";
					break;

				case "IIS-CommonHttpFeatures":
				case "IIS-ApplicationDevelopment":
				case "IIS-Security":
				case "IIS-HealthAndDiagnostics":
				case "IIS-Performance":
					feature.Parent = "IIS-WebServer";
					break;

				case "IIS-ApplicationInit":
				case "IIS-ISAPIExtensions":
				case "IIS-NetFxExtensibility":                
				case "IIS-ServerSideIncludes":                
				case "IIS-WebSockets":
				case "IIS-ASPNET":
				case "IIS-ASPNET45":
				case "IIS-NetFxExtensibility45":
				case "IIS-ISAPIFilter":
				case "IIS-ASP":
				case "IIS-CGI":
					feature.Parent = "IIS-ApplicationDevelopment";
					break;

				case "IIS-DefaultDocument":
				case "IIS-HttpErrors":
				case "IIS-DirectoryBrowsing":
				case "IIS-StaticContent":
				case "IIS-WebDAV":
				case "IIS-HttpRedirect":
					feature.Parent = "IIS-CommonHttpFeatures";
					break;

				case "IIS-LoggingLibraries":
				case "IIS-CustomLogging":
				case "IIS-HttpLogging":
				case "IIS-HttpTracing":
				case "IIS-ODBCLogging":
				case "IIS-RequestMonitor":
					feature.Parent = "IIS-HealthAndDiagnostics";
					break;

				case "IIS-HttpCompressionStatic":
				case "IIS-HttpCompressionDynamic":
					feature.Parent = "IIS-Performance";
					break;

				case "IIS-BasicAuthentication":
				case "IIS-IPSecurity":
				case "IIS-RequestFiltering":
				case "IIS-URLAuthorization":
				case "IIS-WindowsAuthentication":
				case "IIS-IISCertificateMappingAuthentication":
				case "IIS-CertProvider":
				case "IIS-DigestAuthentication":
				case "IIS-ClientCertificateMappingAuthentication":
					feature.Parent = "IIS-Security";
					break;

				case "DirectPlay":
					feature.Parent = "LegacyComponents";
					break;

				case "WindowsMediaPlayer":
					feature.Parent = "MediaPlayback";
					break;

				case "MSMQ-DCOMProxy":
				case "MSMQ-Server":
					feature.Parent = "MSMQ-Container";
					break;

				case "MSMQ-Multicast":
				case "MSMQ-Triggers":
				case "MSMQ-ADIntegration":
				case "MSMQ-HTTP":
					feature.Parent = "MSMQ-Server";
					break;

				case "MultiPoint-Tools":
				case "MultiPoint-Connector-Services":
					feature.Parent = "MultiPoint-Connector";
					break;

				case "Printing-Foundation-InternetPrinting-Client":
				case "Printing-Foundation-LPDPrintService":
				case "Printing-Foundation-LPRPortMonitor":
					feature.Parent = "Printing-Foundation-Features";
					break;

				case "ClientForNFS-Infrastructure":
				case "NFS-Administration":
					feature.Parent = "ServicesForNFS-ClientOnly";
					break;

				case "SMB1Protocol-Client":
				case "SMB1Protocol-Server":
				case "SMB1Protocol-Deprecation":
					feature.Parent = "SMB1Protocol";
					break;

				case "MicrosoftWindowsPowerShellV2":
					feature.Parent = "MicrosoftWindowsPowerShellV2Root";
					break;

				case "WAS-NetFxEnvironment":
				case "WAS-ConfigurationAPI":
				case "WAS-ProcessModel":
					feature.Parent = "WAS-WindowsActivationService";
					break;

				// Names not listed keep whatever Parent they had, which is null from
				// ToWindowsOptionalFeature, so they become roots.
				default:
					break;
			}
		}
	}


	/// <summary>
	/// Holds one WMI row; InstallState keeps the raw numeric code.
	/// </summary>
	public class Win32Options
	{
		public string Description { get; set; }
		public string InstallDate { get; set; }
		public string Status { get; set; }
		public string Caption { get; set; }
		public string Name { get; set; }
		public uint InstallState { get; set; }
	}

	/// <summary>
	/// Flat form of a feature; Parent is the Name of the parent feature, not a caption.
	/// </summary>
	public class WindowsOptionalFeature
	{
		public string Name { get; set; }
		public string Parent { get; set; }
		public string Caption { get; set; }
		public uint State { get; set; }
		public string InstallDate { get; set; }
	}

	/// <summary>
	/// Serialized node of the feature tree; IsActive is true only when the source state is 1.
	/// </summary>
	public class WindowsOptionalFeatureTree
	{
		public string Name { get; set; }
		public string Caption { get; set; }
		public bool IsActive { get; set; }
		/// <summary>
		/// Stays null until the first child is added, so leaf nodes serialize with a null Children
		/// value.
		/// </summary>
		public List<WindowsOptionalFeatureTree>? Children { get; set; }

		/// <summary>
		/// Searches this node and then its descendants depth-first, attaches the feature under the
		/// first node whose Name equals feature.Parent, and returns whether it was placed.
		/// </summary>
		public bool AddChild(WindowsOptionalFeature feature)
		{
			bool goDeeper = false;
			if (Name.Equals(feature.Parent))
			{
				Children ??=  new List<WindowsOptionalFeatureTree>();
				var child = new WindowsOptionalFeatureTree
				{
					Name = feature.Name,
					Caption = feature.Caption,
					IsActive = feature.State == 1,
				};
				Children.Add(child);
				goDeeper = true;
			}
			else if (Children != null && Children.Any())
			{
				// Stops at the first child subtree that accepts the feature, so with duplicate
				// names only the first match in depth-first order receives it.
				for (int i = 0; i < Children.Count; i++)
				{
					if (Children[i].AddChild(feature))
					{
						goDeeper= true;
						break;
					}
				}
			}
			return goDeeper;
		}
	}
	public class OptionalFeature
	{
		public string OptionalFeatureName { get; set; }
		public bool Activated { get; set; }
		public bool RestartNeeded { get; set; }
	}
}

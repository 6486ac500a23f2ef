/*
 * Keeps a JSON log in the persistent data folder of each app version that has run, with the UTC
 * time it was first seen. Init loads the log, creating an empty file if none exists, appends
 * APP_VERSION when it is not yet logged, writes the log back, and prints every entry. The query
 * methods need Init to have loaded the log first.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace BrataRen.CityMerge
{
	public class Version
	{	
		public string version { get; set; }
		public DateTime dateInstalled { get; set; }
	}
	
	public class VersionLog
	{
		public List<Version> appVersions = new List<Version>();
	}
	
	public class VersionManager
	{
		public static string APP_VERSION = "1.9.2";
		VersionLog versionLog;
		
		public VersionManager()
		{
		
		}
		
		public void Init()
		{
			LoadVersionLog();
			UpdateVersionLog();
			OutputVersionLog();
		}
		
		void LoadVersionLog()
		{
			string path = Path.Combine(Application.persistentDataPath, "version.log");
			// A missing file is first written out empty so the read below has a file to
			// deserialize.
			if( !File.Exists(path) )
			{
				versionLog = new VersionLog();
				// Create
				SaveVersionLog();
			}
						
			using( StreamReader sr = new StreamReader(path, Encoding.UTF8) )
			{ 
				string data = sr.ReadToEnd();
				versionLog = JsonConvert.DeserializeObject<VersionLog>(data);				
			}
		}
		
		void UpdateVersionLog()
		{
			if( !HasVersion(APP_VERSION) )
			{
				AddToVersionLog(APP_VERSION);
			}
			// Saving happens even when nothing was added, so the file is rewritten on every Init.
			SaveVersionLog();
		}
		
		void SaveVersionLog()
		{
			string path = Path.Combine(Application.persistentDataPath, "version.log");
			var json = JsonConvert.SerializeObject(versionLog, new IsoDateTimeConverter());
			using( StreamWriter sw = new StreamWriter(path) )
			{
				sw.Write(json);
			}
		}
		
		void AddToVersionLog(string version)
		{
			versionLog.appVersions.Add( new Version(){ version = version, dateInstalled = DateTime.UtcNow });
		}

		/// <summary>
		/// True as soon as any logged version is lower than the given one. Both sides are parsed by
		/// System.Version, which throws on a string with fewer than two numeric parts.
		/// </summary>
		public bool HasVersionLess(string version)
		{
			System.Version currVersion = new System.Version(version);
			foreach( Version ver in versionLog.appVersions )
			{
				System.Version compverision = new System.Version(ver.version);
				if(compverision.CompareTo(currVersion) < 0)
				{
					return true;
				}

			}
			return false;
		}
		
		/// <summary>
		/// Compares parsed versions rather than raw strings, so components are matched as numbers.
		/// </summary>
		public bool HasVersion(string currAppVersion)
		{
			System.Version currVersion = new System.Version(currAppVersion);

			foreach( Version ver in versionLog.appVersions )
			{
				System.Version compverision = new System.Version(ver.version);
				if(currVersion.CompareTo(compverision) == 0)
				{
					return true;
				}
			
			}
			return false;
		}
		
		void OutputVersionLog()
		{
			foreach( Version ver in versionLog.appVersions )
			{
				Debug.Log(string.Format("Has installed App version: {0} on date {1}", ver.version, ver.dateInstalled.ToString()));
				
			}
		}
	}
}

using System;
using System.Collections.Generic;
using ManagedInterfaces;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;
using BelsaTra.Utils;

namespace MusicTelevision
{
	internal class MusicTelevisionDataLoader : IComponentThreadSafeOperations
	{
		const string m_strStationsFileShort = "channelList.xml";
		MusicTelevisionBusinessLogic mtvBusinessLogic;
		string m_strStationsFullPath;
		int m_nCurrentVersion = 0;
		List<TelevisionChannel> m_listChannels;
		/// <summary>
		/// Without a user folder in config the path stays null, and
		/// InitOrUpdateComponentDataOnMyThread then returns at once without calling ReplaceData.
		/// </summary>
		internal MusicTelevisionDataLoader(MusicTelevisionBusinessLogic mtvBusinessLogic)
		{
			this.mtvBusinessLogic = mtvBusinessLogic;
			if (mtvBusinessLogic.Config.MusicTelevisionUserFolderPath != null)
			{
				m_strStationsFullPath = Path.Combine(mtvBusinessLogic.Config.MusicTelevisionUserFolderPath, m_strStationsFileShort);
			}
		}

		public void InitOrUpdateComponentDataOnMyThread()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.InitOrUpdateComponentDataOnMyThread");
			if (m_strStationsFullPath == null)
			{
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "m_strStationsFullPath is null. Exit.");
				return;
			}
			bool bDownloaded = false;
			// Short-circuit evaluation means the network version check runs only when a local file
			// exists and IsMyUpdateTooOld returns true. A missing file always triggers a download
			// attempt.
			if (!HaveLocalFile() || (IsMyUpdateTooOld() && NetHasNewerVersion()))
			{
				if (DownloadAndUnpackFile())
				{
					bDownloaded = true;
					BackupMyFile();
					MoveNewFileIntoPlace();
				}
			}
			// If the reload after RestoreBackup also fails, m_listChannels is still handed to
			// ReplaceData, so it may be null or empty at that point.
			if (!LoadupLocalFile())
			{
				RestoreBackup();
				LoadupLocalFile();
			}
			else
			{	//successfully loaded file. if anything was downloaded, save config details
				if (bDownloaded)
				{
					UpdateRegWithNewVer();
				}
			}
			mtvBusinessLogic.ReplaceData(m_listChannels);
		}

		void UpdateRegWithNewVer()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.UpdateRegWithNewVer");
			// The zero version is treated as unknown. LoadupLocalFile already rejects a zero
			// version, so this mainly guards direct calls.
			if (m_nCurrentVersion == 0)
			{
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "Current version is 0, won't save anything to registry.");
				return;
			}
			try
			{
				mtvBusinessLogic.Config.LastUpdate = System.DateTime.Now.ToString("yyyy.MM.dd");
				mtvBusinessLogic.Config.MyFileVersion = m_nCurrentVersion;
			}
			catch (Exception e)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "Error in MusicTelevisionDataLoader.UpdateRegWithNewVer: " + e.Message);
			}
		}

		bool LoadupLocalFile()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.LoadupLocalFile");
			// The loader also sets m_nCurrentVersion from the file, and UpdateRegWithNewVer later
			// saves that value.
			m_listChannels = mtvBusinessLogic.LoadChannels(m_strStationsFullPath, out m_nCurrentVersion);
			if (m_listChannels == null || m_listChannels.Count == 0)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "MusicTelevisionDataLoader.LoadupLocalFile: Error or no channel nodes.");
				return false;
			}
			if (m_nCurrentVersion == 0)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "MusicTelevisionDataLoader.LoadupLocalFile: Version info is missing.");
				return false;
			}
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.LoadupLocalFile: all good");
			return true;
		}

		void FileMoves(string src, string dest)
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.FileMoves (\"" + src + "\",\"" + dest + "\")");
			try
			{
				// A missing source makes this a silent no-op, so RestoreBackup does nothing when
				// no backup exists.
				if (!File.Exists(src))
				{
					return;
				}
				// The existing destination is deleted first because File.Move fails when the
				// target file exists. Any error is logged and swallowed, so callers cannot see
				// whether the move happened.
				if (File.Exists(dest))
				{
					File.Delete(dest);
				}
				File.Move(src, dest);
			}
			catch (Exception e)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "Error in MusicTelevisionDataLoader.FileMoves: " + e.Message);
			}
		}

		void RestoreBackup()
		{
			FileMoves(m_strStationsFullPath + ".old", m_strStationsFullPath);
		}

		void MoveNewFileIntoPlace()
		{
			FileMoves(m_strStationsFullPath + ".new", m_strStationsFullPath);
		}

		void BackupMyFile()
		{
			FileMoves(m_strStationsFullPath, m_strStationsFullPath + ".old");
		}

		bool IsZip(string path)
		{
			bool bRet = false;
			try
			{
				// The file is read as text and its first two characters are compared with "PK",
				// the signature that begins zip archives. The '0' initial values keep a file
				// shorter than two characters from matching, and any read error returns false.
				char[] buffer = new char[2] { '0', '0' };
				TextReader tr;
				tr = new StreamReader(path);
				if (tr.Read(buffer, 0, 2) == 2 && buffer[0] == 'P' && buffer[1] == 'K')
				{
					bRet = true;
				}
				tr.Close();
			}
			catch (Exception)
			{
			}

			return bRet;
		}

		string DownloadFileByCountry(string strOutputFolder)
		{
			string strCountry = mtvBusinessLogic.Config.CurrentCountry;
			// UpdateURL is a format string whose {0} is filled, in order, with "_" plus the
			// lowercased country code, then "_00", then nothing. For country "RO" and a URL ending
			// in "list{0}.zip", the tries are "list_ro.zip", "list_00.zip" and "list.zip". The
			// first download that looks like a zip wins.
			string[] urls = { String.Format(mtvBusinessLogic.Config.UpdateURL, "_" + strCountry.ToLower()), String.Format(mtvBusinessLogic.Config.UpdateURL, "_00"), String.Format(mtvBusinessLogic.Config.UpdateURL, "") };
			string strRet = "";
			WebClient net = new WebClient();
			for (int i = 0; i < urls.Length; i++)
			{
				try
				{
					string normalized_url = urls[i].Replace('\\', '/');
					Logger.Instance().WriteLog(LogLevels.ALL_LOG, "trying d/l from " + normalized_url);
					// The local file name is the last path segment of the URL, after backslashes
					// are turned into forward slashes.
					string file_name = normalized_url.Substring(normalized_url.LastIndexOf('/') + 1);
					string file_path = Path.Combine(strOutputFolder, file_name);
					if (File.Exists(file_path))
					{
						File.Delete(file_path);
					}
					net.DownloadFile(normalized_url, file_path);
					// A download that is not a zip is deleted and the next URL is tried. An empty
					// string is returned when every URL fails.
					if (IsZip(file_path))
					{
						strRet = file_path;
						break;
					}
					else
					{
						File.Delete(file_path);
					}
				}
				catch (Exception ee)
				{
					Logger.Instance().WriteLog(LogLevels.ALL_LOG, ee.Message);
				}
			}
			net.Dispose();
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "d/l" + (!String.IsNullOrEmpty(strRet) ? " SUCCEEDED" : " FAILED"));
			return strRet;
		}

		bool DownloadAndUnpackFile()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.DownloadAndUnpackFile");
			try
			{
				string strTempFolder = Path.GetTempPath();
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "cleanup in temp, prepare for d/l");
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "d/l " + mtvBusinessLogic.Config.UpdateURL);
				string strDLFullPath = DownloadFileByCountry(strTempFolder);
				// File.Exists returns false for the empty string that signals a failed download,
				// so that case ends here.
				if (!File.Exists(strDLFullPath))
				{
					return false;
				}
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "d/l done, unpack");
				// The extracted file is expected to have the archive's base name with an .xml
				// extension, for example "list_ro.zip" becomes "list_ro.xml" in the temp folder.
				string strExtractDestination = strDLFullPath.Substring(0, strDLFullPath.LastIndexOf('.'));
				strExtractDestination += ".xml";
				if (File.Exists(strExtractDestination))
				{
					File.Delete(strExtractDestination);
				}
				string process = Path.Combine(GenUtils.GetAppDir(), "7za.exe");
				// The 7za "e" command extracts without folder structure, "-y" answers yes to
				// prompts such as overwrites, and "-o" sets the temp folder as the output
				// directory.
				string args = "e -y -o\"" + strTempFolder + "\" \"" + strDLFullPath + "\"";
				ProcessStartInfo psi = new ProcessStartInfo(process, args) { WindowStyle = ProcessWindowStyle.Hidden };
				System.Diagnostics.Process proc = System.Diagnostics.Process.Start(psi);
				proc.WaitForExit(300000); //wait for 5 whole minutes for 7za to unzip the fickle file
				// Success here means only that the process exited within the five-minute wait.
				bool isOK = proc.HasExited;
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "unpack has " + (isOK ? "succeeded, now will move file to place" : "failed"));
				// On timeout the process is killed and any partial extraction is deleted, so no
				// ".new" file is staged.
				if (!isOK)
				{
					proc.Kill();
					if (File.Exists(strExtractDestination))
						File.Delete(strExtractDestination);
				}
				else
				{
					FileMoves(strExtractDestination, m_strStationsFullPath + ".new");
				}
				proc.Dispose();

				if (File.Exists(strDLFullPath))
				{
					File.Delete(strDLFullPath);
				}
				return isOK;
			}
			catch (Exception e)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "Error in MusicTelevisionDataLoader.DownloadFileToTemp: " + e.Message);
			}
			return false;
		}

		bool NetHasNewerVersion()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.NetHasNewerVersion");
			try
			{
				int nVersion = 0;
				byte[] b;
				using (WebClient net = new WebClient())
				{
					b = net.DownloadData(mtvBusinessLogic.Config.VersionURL);
				}
				MemoryStream ms = new MemoryStream(b);
				XmlTextReader tr = new XmlTextReader(ms);
				// Clearing both resolvers stops the XML parser from fetching any external
				// resources referenced by the version document.
				tr.XmlResolver = null;
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(tr);
				// The first "version" element anywhere in the document is used. If none is found,
				// or its value is not positive, the method reports no newer version.
				XmlNodeList xmlVersionNodes = xmlDoc.SelectNodes("//version");
				if (xmlVersionNodes.Count > 0)
				{
					nVersion = GenUtils.ObjectToInt(xmlVersionNodes[0].InnerText);
				}
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "net ver: " + nVersion + ", my ver:" + mtvBusinessLogic.Config.MyFileVersion);
				// Example: a server version of 42 against a stored version of 40 returns true, and
				// 40 against 40 returns false.
				if (nVersion > 0)
					return (nVersion > mtvBusinessLogic.Config.MyFileVersion);
			}
			catch (Exception e)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "Error in MusicTelevisionDataLoader's NetHasNewerVersion: " + e.Message);
			}
			return false;
		}

		bool IsMyUpdateTooOld()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.IsMyUpdateTooOld");
			try
			{
				int nMyVersion = mtvBusinessLogic.Config.MyFileVersion;
				// A zero stored version counts as too old, which forces the network check.
				if (nMyVersion == 0)
				{
					Logger.Instance().WriteLog(LogLevels.ALL_LOG, "config MyFileVersion is 0");
					return true;
				}
				string strLastUpdate = mtvBusinessLogic.Config.LastUpdate;
				if (String.IsNullOrEmpty(strLastUpdate))
				{
					Logger.Instance().WriteLog(LogLevels.ALL_LOG, "config LastUpdate is empty");
					return true;
				}
				// LastUpdate is parsed by fixed positions that match the "yyyy.MM.dd" format
				// written by UpdateRegWithNewVer: the year is taken from characters 0–3, the month
				// from 5–6 and the day from 8–9.
				DateTime reglastupdate = new System.DateTime(System.Convert.ToInt32(strLastUpdate.Substring(0, 4)), System.Convert.ToInt32(strLastUpdate.Substring(5, 2)), System.Convert.ToInt32(strLastUpdate.Substring(8, 2)));
				int nElapsedDays = (DateTime.Now - reglastupdate).Days;
				int nLimit = mtvBusinessLogic.Config.UpdateDelay;
				// Example: with a last update of 2.5 days ago, Days gives 2. With an UpdateDelay
				// of 2 the update counts as too old; with 3 it does not.
				if (nElapsedDays >= nLimit)
				{
					Logger.Instance().WriteLog(LogLevels.ALL_LOG, "at least " + nLimit + " days have passed since " + strLastUpdate);
					return true;
				}
				Logger.Instance().WriteLog(LogLevels.ALL_LOG, "good. too few days since last update.");
				return false;

			}
			catch (Exception e)
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "Error in MusicTelevisionDataLoader's IsMyUpdateTooOld: " + e.Message);
			}
			// Any parse or config error also counts as too old, so the network check still runs.
			return true;
		}

		bool HaveLocalFile()
		{
			bool bRet = File.Exists(m_strStationsFullPath);
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "MusicTelevisionDataLoader.HaveLocalFile will return " + bRet);
			return bRet;
		}
	}
}

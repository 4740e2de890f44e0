/*
 * Loads a database's transaction log for analysis, either from a full backup plus log backups or
 * from detached data and log files, and reports progress over six steps. LoadBackup and
 * LoadOffline each clear earlier state with UnInitialize and beginLoad, then open a data reader
 * for the system tables. They gather per-file log structure into m_logfiles, m_openLoaders and
 * m_logAreas, check for LSN gaps and read records through a ProcessQueue. They then replay
 * system-table changes around m_forwardLsn and call prepareRecords and finishLoad. Native and
 * LiteSpeed backups are scanned block by block, with LiteSpeed media delivered through the
 * OpenMedia event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Text;
using System.Collections;

using Quest.DatabaseReader.SqlServer.PL;
using Quest.LogReader.SqlServer.PL.SystemTables;

namespace Quest.LogReader.SqlServer.PL
{
	public partial class LogReaderSQL
	{

		/// <summary>
		/// Builds the log view from a full database backup, so m_attachedBackward is set and the
		/// backup's last LSN becomes the pivot that applyDDL works from. The whole load runs under
		/// a lock on this instance. On cancel the method returns normally with state cleared and
		/// finishLoad not called, so callers must check the callback to tell a cancel from success.
		/// Any exception clears state and is rethrown.
		/// </summary>
		public void LoadBackup(BackupParameters parameters, ICallbackHandler callback)
		{
			Settings.WriteLog(LogSeverityLevel.Information, "Start load log: " + Environment.NewLine + parameters.ToString());

			lock (this)
			{
				UnInitialize();

				try
				{
					m_loadParameters = new BackupParameters();
					m_loadParameters.Copy(parameters);

					//Begin load process - initializing inner variable
					beginLoad();

					m_dbname = string.Empty;
					// With no live server, the backup file name without its directory stands in as
					// the server name shown for this load.
					m_server = Path.GetFileName(parameters.FullBackupFile);
					m_serverVersion = 0;
					m_attachedForward = false;
					m_attachedBackward = true;

					// The six captions are indexed 0 to 5, and the StartStep calls below must use
					// the same indices.
					if (callback != null)
						callback.InitSteps(new string[] {
										Settings.GetString("Step_OpenBackup"),
										Settings.GetString("Step_ReadSysTables"),
										Settings.GetString("Step_ReadLogStrusture"),
										Settings.GetString("Step_ReadLogRecords"),
										Settings.GetString("Step_ReconstructSysChanges"),
										Settings.GetString("Step_PrepareLogRecords")});

					if (callback != null)
						callback.StartStep(0, Settings.GetString("Step_OpenBackup") + " ...");
					// The backup reader shares the m_memoryData pool that beginLoad has just
					// created.
					m_dbBegReader = new BackupDataReader(m_memoryData);
					((BackupDataReader)m_dbBegReader).Open(parameters.FullBackupFile, 1, callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					// The backup's last LSN is the pivot for applyDDL: system changes in records
					// before it are applied backward, and those from it on are applied forward.
					m_forwardLsn = new LogLSN(((BackupDataReader)m_dbBegReader).BackupInfo.LastLsn);

					// Only a full database backup can seed the system tables, so any other backup
					// type throws, and the catch below clears state before rethrowing.
					if (((BackupDataReader)m_dbBegReader).BackupInfo.BackupType != SQL_BACKUP_TYPE.BACKUP_DATABASE)
						throw new Exception(Settings.GetString("Error_FileNotFullBackup", parameters.FullBackupFile));

					m_dbname = ((BackupDataReader)m_dbBegReader).DatabaseName;
					m_serverVersion = ((BackupDataReader)m_dbBegReader).ServerVersion;

					m_dbInfo = ((BackupDataReader)m_dbBegReader).GetDatabaseInfo();
					m_settings.IsAutoShrink = (m_dbInfo.Status & DbSysStatus.IsAutoShrink) != 0;

					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}


					if (callback != null)
						callback.StartStep(1, Settings.GetString("Step_ReadSysTables") + " ...");
					// System tables must be read before applyDDL, which relies on m_systables to
					// recognise and apply system changes.
					m_systables = SystemTables.SystemTables.CreateInstance(this);
					m_systables.Initialize(m_dbBegReader, callback);

					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(2, Settings.GetString("Step_ReadLogStrusture") + " ...");
					// Fills m_logfiles and m_openLoaders from the full backup and each log backup;
					// loadRecords later reads from these loaders.
					loadBackupFilesInfo(parameters.FullBackupFile, parameters.LogBackupFiles, callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					// Runs after all file info is gathered, so every log area is known; it is not
					// announced as a separate step.
					testLogGaps(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(3, Settings.GetString("Step_ReadLogRecords") + " ...");
					loadRecords(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(4, Settings.GetString("Step_ReconstructSysChanges") + " ...");
					applyDDL(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(5, Settings.GetString("Step_PrepareLogRecords") + " ...");
					prepareRecords(0, callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					//Finish load process - creation internal objects
					finishLoad(true);
				}
				catch
				{
					UnInitialize();
					throw;
				}
			}
		}
		/// <summary>
		/// Handler for SlsStream.OpenMedia, raised for each LiteSpeed media stream opened in
		/// loadBackupFileInfoSLS. It walks the stream's blocks with the same dispatch as
		/// loadBackupFileInfoNative and tracks the underlying file stream in m_openStreams. The
		/// media stream is closed when the walk ends or throws.
		/// </summary>
		private void sls_OpenMedia(object sender, SlsStream.OpenMediaEventArgs e)
		{
			// MSTL blocks are parsed in depth only when a search depth is configured.
			bool parseMSTL = Settings.SearchDepth > 0;
			SlsStream.SlsMediaStream stream = e.Stream;

			m_openStreams.Add(stream.FileStream);
			stream.FileStream.Open();
			try
			{
				bool next = true;
				while (next && !stream.Eof)
				{
					long time1 = stream.Position;

					uint bType = readBlockType(stream);
					switch (bType)
					{
						case 0x44415053: skipStream(stream, bType); break;
						case 0x4D555343: skipStream(stream, bType); break;
						case 0x45504154: readTAPE(stream, bType); break;
						case BlockHdrType.BLOCK_HDR_MAGIC_MSCI: readMSCI(stream, bType); break;
						case BlockHdrType.BLOCK_HDR_MAGIC_MSTL: readMSTL_Info(stream, bType, parseMSTL); break;
						default: skipBlock(stream, bType); break;
					}

					long time2 = stream.Position;
					// A block reader that leaves the position unmoved would loop forever on the
					// same block, so the walk stops there instead.
					if (time1 >= time2)
						break;
				}
			}
			finally
			{
				stream.Close();
			}
		}

		/// <summary>
		/// Each backup file contributes its own list of LogFileInfo entries, collected in fis,
		/// because the readers append to whatever list m_logfiles points to at the time. The first
		/// list is the current m_logfiles, which in the offline path already holds the active log
		/// files, so those are merged as well. A password found for one LiteSpeed file is passed by
		/// ref and reused for the next.
		/// </summary>
		private void loadBackupFilesInfo(string fullBackupFile, List<string> logBackupFiles, ICallbackHandler callback)
		{
			List<List<LogFileInfo>> fis = new List<List<LogFileInfo>>();

			int totalCount = logBackupFiles.Count;
			if (fullBackupFile != string.Empty)
				totalCount++;
			// Progress is split evenly over the log backups, plus the full backup when one is
			// given; an empty fullBackupFile marks the offline case.
			CallbackConverter cbConverter = new CallbackConverter(callback, totalCount);
			string password = string.Empty;
			// Only a backup reader carries a password; with any other reader, prompting starts
			// from an empty password.
			BackupDataReader dr = m_dbBegReader as BackupDataReader;
			if (dr != null)
			{
				password = dr.BackupPassword;
			}
			fis.Add(m_logfiles);

			if (fullBackupFile != string.Empty)
			{
				// A file that tests as neither native nor LiteSpeed is skipped without error but
				// still counts as a progress step.
				BackupType t = BackupDataReader.TestBackupType(fullBackupFile);
				if (t == BackupType.SQLSERVER)
					loadBackupFileInfoNative(fullBackupFile, cbConverter);
				else if (t == BackupType.LITESPEED)
					loadBackupFileInfoSLS(fullBackupFile, ref password, cbConverter);
				cbConverter.NextStep();
			}

			if (callback == null || !callback.IsCanceled)
			{
				foreach (string fileName in logBackupFiles)
				{
					m_logfiles = new List<LogFileInfo>();
					fis.Add(m_logfiles);
					BackupType t = BackupDataReader.TestBackupType(fileName);
					if (t == BackupType.SQLSERVER)
						loadBackupFileInfoNative(fileName, cbConverter);
					else if (t == BackupType.LITESPEED)
						loadBackupFileInfoSLS(fileName, ref password, cbConverter);
					cbConverter.NextStep();
					if (callback != null && callback.IsCanceled)
						break;
				}
			}

			//Unification of list
			m_logfiles = new List<LogFileInfo>();
			// Log files are matched by FileId and their details by Offset plus SeqNo. For a
			// matching detail, its RecordCount is added to the kept one, so counts 40 and 25 for
			// the same offset and sequence give 65. Unmatched details and files are appended as
			// found, and the first object seen for a key is the one kept.
			foreach (List<LogFileInfo> l in fis)
			{
				foreach (LogFileInfo info in l)
				{
					bool exist1 = false;
					foreach (LogFileInfo item in m_logfiles)
					{
						if (item.FileId == info.FileId)
						{
							foreach (LogDetailInfo detail in info.Details)
							{
								bool exist2 = false;
								foreach (LogDetailInfo detail2 in item.Details)
								{
									if (detail2.Offset == detail.Offset &&
										detail2.SeqNo == detail.SeqNo)
									{
										detail2.RecordCount += detail.RecordCount;
										exist2 = true;
										break;
									}
								}
								if (!exist2)
									item.AddDetail(detail);
							}
							exist1 = true;
							break;
						}
					}
					if (!exist1)
						m_logfiles.Add(info);
				}
			}

			// Details from later lists are appended after existing ones, so each file's details
			// are sorted by offset once merging is done.
			foreach (LogFileInfo item in m_logfiles)
			{
				item.SortDetailsByOffset();
			}
		}
		/// <summary>
		/// Scans a native SQL Server backup file block by block from the start, dispatching on each
		/// block's type. The stream stays open in m_openStreams rather than being closed here.
		/// </summary>
		private void loadBackupFileInfoNative(string fileName, ICallbackHandler callback)
		{
			bool parseMSTL = Settings.SearchDepth > 0;

			//SQL Server native backup file
			Stream fs = new ReadFileStream(fileName, callback);
			m_openStreams.Add(fs);

			bool next = true;
			while (next && fs.Position < fs.Length)
			{
				// A cancel stops the scan where it is, leaving the stream open.
				if (callback != null && callback.IsCanceled)
					return;

				long time1 = fs.Position;

				uint bType = readBlockType(fs);
				switch (bType)
				{
					case 0x44415053: skipStream(fs, bType); break;
					case 0x4D555343: skipStream(fs, bType); break;
					case 0x45504154: readTAPE(fs, bType); break;
					case BlockHdrType.BLOCK_HDR_MAGIC_MSCI: readMSCI(fs, bType); break;
					case BlockHdrType.BLOCK_HDR_MAGIC_MSTL: readMSTL_Info(fs, bType, parseMSTL); break;
					default: skipBlock(fs, bType); break;
				}

				long time2 = fs.Position;
				if (time1 >= time2)
					break;
			}
		}
		/// <summary>
		/// Opens the numbered files of a LiteSpeed backup in turn, starting at 1, until the stream
		/// reports there is no further file. Each successful Open raises OpenMedia, which scans the
		/// media through sls_OpenMedia. Afterwards, each loader whose detail object is in
		/// m_logfiles has its stream rewound and its MQTL block read for structure.
		/// </summary>
		private void loadBackupFileInfoSLS(string fileName, ref string password, ICallbackHandler callback)
		{
			//LiteSpeed file
			SlsStream fs = new SlsStream(m_memoryData, callback);
			fs.OpenMedia += new SlsStream.OpenMediaEventHandler(sls_OpenMedia);


			//Open every file
			bool backupFinished = false;
			bool tryPassword = true;
			int fileCount = 1;
			while (!backupFinished && (callback == null || !callback.IsCanceled))
			{
				try
				{
					// After a password failure, the user is prompted once per file index, and
					// continue retries the same index with the new password. A second failure for
					// that index throws.
					fs.Open(fileName, password, fileCount);
				}
				catch (SlsStream.SlsStreamException ex)
				{
					//invalid password
					if (ex.Code == 11101)
					{
						if (tryPassword)
						{
							// With no callback, or if the user declines the prompt, the encrypted
							// backup cannot be opened and loading fails.
							if (callback == null || !callback.QueryPassword(fileName + " #" + fileCount, out password))
								throw new Exception(Settings.GetString("Error_BackupEncrypted", fileName, fileCount));
							tryPassword = false;
						}
						else
						{
							throw new Exception(Settings.GetString("Error_InvalidPassword"));
						}
						continue;
					}

					//this is last file in backup
					if (ex.Code == 10400)
					{
						backupFinished = true;
						break;
					}

					throw new Exception(string.Format("Error opening LiteSpeed backup file. Error code: {0}.\r\nName: {1}. Index: {2}.", ex.Code, fileName, fileCount), ex);
				}

				// Reset after each successful file, so the next index may prompt again if its
				// password differs.
				tryPassword = true;

				if (callback != null && callback.IsCanceled)
					break;

				fileCount++;
			}

			if (callback != null && callback.IsCanceled)
				return;


			//load MQTL blocks
			bool parseMSTL = Settings.SearchDepth > 0;

			// Loaders are matched to details by reference, so the cost is the number of details
			// times the number of loaders.
			foreach (LogFileInfo fileInfo in m_logfiles)
			{
				foreach (LogDetailInfo detailInfo in fileInfo.Details)
				{
					foreach (LogLoadInfo loadInfo in m_openLoaders)
					{
						if (loadInfo.Detail == detailInfo)
						{
							if (callback != null && callback.IsCanceled)
								return;

							loadInfo.Stream.Seek(0, SeekOrigin.Begin);
							readMQTL_InfoBlock(loadInfo.Stream, loadInfo.Stream.Length,
													detailInfo, loadInfo, parseMSTL);
							loadInfo.Stream.Flush();
						}
					}
				}
			}
		}

		/*for bakup - SQLSERVER*/
		private void loadBackupRecordsNative(LogLoadInfo loadInfo)
		{
			// A native loader holds the block's offset in the file, so one seek reaches the single
			// block to read; any type other than MSTL yields no records.
			loadInfo.Stream.Seek(loadInfo.Offset, SeekOrigin.Begin);

			uint bType = readBlockType(loadInfo.Stream);
			switch (bType)
			{
				case BlockHdrType.BLOCK_HDR_MAGIC_MSTL: readMSTL_Data(loadInfo.Stream, bType); break;
				default: break;
			}
		}
		/*for bakup - LITESPEED*/
		private void loadBackupRecordsSLS(LogLoadInfo loadInfo)
		{
			// A LiteSpeed loader's stream is read from its start over its full length, with the
			// loader's parity and file ID passed on.
			loadInfo.Stream.Seek(0, SeekOrigin.Begin);
			readMQTL_DataBlock(loadInfo.Stream, loadInfo.Stream.Length,
				(byte)loadInfo.Parity,
				loadInfo.FileID
				);
			loadInfo.Stream.Flush();
		}

		/// <summary>
		/// Builds the log view from detached database files. The primary and secondary data files
		/// feed the system tables, while the active log files and any log backups supply records.
		/// Here the data files are the end point, so m_attachedForward is set and m_forwardLsn
		/// starts at LogLSN.MaxValue. Cancel and error handling match LoadBackup.
		/// </summary>
		public void LoadOffline(OfflineParameters parameters, ICallbackHandler callback)
		{
			Settings.WriteLog(LogSeverityLevel.Information, "Start load log: " + Environment.NewLine + parameters.ToString());

			lock (this)
			{
				UnInitialize();

				try
				{
					m_loadParameters = new OfflineParameters();
					m_loadParameters.Copy(parameters);

					//Begin load process - initializing inner variable
					beginLoad();

					m_dbname = string.Empty;
					m_server = Path.GetFileName(parameters.PrimaryDataFile);
					m_serverVersion = 0;
					m_attachedForward = true;
					m_attachedBackward = false;
					m_forwardLsn = LogLSN.MaxValue;

					if (callback != null)
						callback.InitSteps(new string[] {
										Settings.GetString("Step_DbOpenOffline"),
										Settings.GetString("Step_ReadSysTables"),
										Settings.GetString("Step_ReadLogStrusture"),
										Settings.GetString("Step_ReadLogRecords"),
										Settings.GetString("Step_ReconstructSysChanges"),
										Settings.GetString("Step_PrepareLogRecords")});

					if (callback != null)
						callback.StartStep(0, Settings.GetString("Step_DbOpenOffline") + " ...");
					// The reader takes secondary data files as plain names, so only each entry's
					// FileName is passed.
					string[] arr = new string[parameters.SecondaryDataFiles.Count];
					for (int i = 0; i < parameters.SecondaryDataFiles.Count; i++)
						arr[i] = parameters.SecondaryDataFiles[i].FileName;
					m_dbEndReader = new DetachDataReader();
					((DetachDataReader)m_dbEndReader).Open(parameters.PrimaryDataFile, arr);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					m_dbname = ((DetachDataReader)m_dbEndReader).DatabaseName;
					m_serverVersion = ((DetachDataReader)m_dbEndReader).ServerVersion;

					m_dbInfo = ((DetachDataReader)m_dbEndReader).GetDatabaseInfo();
					m_settings.IsAutoShrink = (m_dbInfo.Status & DbSysStatus.IsAutoShrink) != 0;

					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(1, Settings.GetString("Step_ReadSysTables") + " ...");
					m_systables = SystemTables.SystemTables.CreateInstance(this);
					m_systables.Initialize(m_dbEndReader, callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					// Both optional sources report under step 2; when both are loaded, the step
					// caption is replaced by the backup one.
					if (parameters.LoadActiveLog)
					{
						if (callback != null)
							callback.StartStep(2, Settings.GetString("Step_ReadLogStrusture") + " ...");
						loadOfflineFilesInfo(parameters.LogFiles, callback);
						if (callback != null && callback.IsCanceled)
						{
							UnInitialize();
							return;
						}
					}

					if (parameters.LogBackupFiles.Count > 0)
					{
						if (callback != null)
							callback.StartStep(2, Settings.GetString("Step_ReadBackupStrusture") + " ...");
						// An empty full backup name makes loadBackupFilesInfo read only log
						// backups and merge them with the active log files already in m_logfiles.
						loadBackupFilesInfo(string.Empty, parameters.LogBackupFiles, callback);
						if (callback != null && callback.IsCanceled)
						{
							UnInitialize();
							return;
						}
					}

					testLogGaps(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(3, Settings.GetString("Step_ReadLogRecords") + " ...");
					loadRecords(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(4, Settings.GetString("Step_ReconstructSysChanges") + " ...");
					applyDDL(callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					if (callback != null)
						callback.StartStep(5, Settings.GetString("Step_PrepareLogRecords") + " ...");
					prepareRecords(0, callback);
					if (callback != null && callback.IsCanceled)
					{
						UnInitialize();
						return;
					}

					//Finish load process - creation internal objects
					finishLoad(true);
				}
				catch
				{
					UnInitialize();
					throw;
				}
			}
		}
		/// <summary>
		/// For each detached log file, verifies its header, records growth and maximum size for
		/// display, and reads its block layout. Afterwards it adds one log area running from the
		/// lowest known first LSN up to the maximum LSN.
		/// </summary>
		private void loadOfflineFilesInfo(List<DetachDataReader.DbFileInfo> logFiles, ICallbackHandler callback)
		{
			CallbackConverter cbConverter = new CallbackConverter(callback, logFiles.Count);
			bool searchfirstTime = Settings.SearchDepth > 0;
			foreach (DetachDataReader.DbFileInfo item in logFiles)
			{
				//create file info item and add to collection
				LogFileInfo fileInfo = new LogFileInfo();
				fileInfo.FileId = item.FileID;
				fileInfo.FileName = item.FileName;
				fileInfo.Name = item.LogicalName;
				m_logfiles.Add(fileInfo);

				//open stream
				ReadFileStream stream = new ReadFileStream(item.FileName, cbConverter);
				m_openStreams.Add(stream);
				fileInfo.Size = stream.Length;

				//read first page and get header
				byte[] dataRow = new byte[Page.Size];
				// The first row of the first page is the file header, and a file ID there that
				// differs from the expected one rejects the file.
				stream.Read(dataRow, 0, dataRow.Length);
				Page page = new Page(dataRow);
				FileHeaderRow headerRow = new FileHeaderRow(page.GetRow(0));
				if (headerRow.FileID != item.FileID)
					throw new Exception(Settings.GetString("Error_InvalidOfflineLogFile", item.FileName));

				//calculate grown
				DbFileStatus flags = headerRow.Status;
				// Fixed growth and max size are multiplied by 8 to give KB, so a growth of 128
				// shows as "1024 KB". With the relative flag, growth is a percentage such as
				// "10%". Zero or negative values show as None or Unlimited.
				if (headerRow.Growth <= 0)
				{
					fileInfo.Growth = "None";
				}
				else if ((flags & DbFileStatus.IsGrowthRelative) != 0)
				{
					fileInfo.Growth = headerRow.Growth.ToString() + "%";
				}
				else
				{
					fileInfo.Growth = (headerRow.Growth * 8L).ToString() + " KB";
				}

				//calculate max size
				if (headerRow.MaxSize <= 0)
				{
					fileInfo.MaxSize = "Unlimited";
				}
				else
				{
					fileInfo.MaxSize = (headerRow.MaxSize * 8L).ToString() + " KB";
				}

				loadOfflineFileInfo(stream, fileInfo, searchfirstTime, callback);
				// On cancel the loop ends before NextStep, but the log area below is still added.
				if (callback != null && callback.IsCanceled)
					break;

				cbConverter.NextStep();
			}

			//calculate log areas as maximum log sequence
			LogLSN endLsn = LogLSN.MaxValue;
			// Details whose FirstLsn is still MinValue are ignored; if none has a first LSN, the
			// area starts at MaxValue.
			foreach (LogFileInfo fileInfo in m_logfiles)
			{
				foreach (LogDetailInfo detailInfo in fileInfo.Details)
				{
					if (detailInfo.FirstLsn != LogLSN.MinValue &&
						detailInfo.FirstLsn < endLsn)
						endLsn = detailInfo.FirstLsn;
				}				
			}
			m_logAreas.Add(new LogArea(endLsn, LogLSN.MaxValue, "Offline log"));
		}
		/// <summary>
		/// Walks the log file's chain of headers from offset 8192, each header describing a block
		/// of detail.Size bytes. Each block becomes a detail plus a LogFile loader on the shared
		/// stream. Blocks with a sequence number above zero are also scanned for record blocks
		/// through readBlockInfo.
		/// </summary>
		private void loadOfflineFileInfo(Stream stream, LogFileInfo info, bool calcStat, ICallbackHandler callback)
		{
			//log file offset = 8192
			stream.Position = 8192;

			long nextBlockOffset = stream.Position;
			while (nextBlockOffset < stream.Length)
			{
				stream.Seek(nextBlockOffset, SeekOrigin.Begin);

				LOG_FILE_HEADER logHeader = (LOG_FILE_HEADER)DataReader.ReadStruct(stream, typeof(LOG_FILE_HEADER));

				LogDetailInfo detail = info.AddDetail(logHeader.StartOffset, (int)logHeader.FileSeqNo);
				detail.SeqNo = (int)logHeader.FileSeqNo;
				detail.Size = logHeader.FileSize;
				detail.Offset = logHeader.StartOffset;
				detail.Parity = logHeader.Parity;
				
				// Statistics are reset only when they will be recomputed by the scan below.
				if (calcStat)
				{
					detail.UsedSize = 0;
					detail.RecordCount = 0;
				}
				detail.FirstDate = DateTime.MinValue;
				detail.FirstLsn = LogLSN.MinValue;


				//get load info
				LogLoadInfo loadInfo = new LogLoadInfo(LogLoadInfo.LogLoadType.LogFile, detail);
				loadInfo.Parity = detail.Parity;
				loadInfo.Offset = detail.Offset;
				loadInfo.Size = detail.Size;
				loadInfo.Stream = stream;
				m_openLoaders.Add(loadInfo);


				//loading block offsets
				if (detail.SeqNo > 0)
				{
					long offset = 8192;
					bool search = true;
					while (offset < detail.Size)
					{
						stream.Seek(nextBlockOffset + offset, SeekOrigin.Begin);
						int res = readBlockInfo(stream, detail, loadInfo, calcStat);
						if (res < 0)
						{
							if (!search)
								break;
							offset += -res;
						}
						else if (res > 0)
						{
							if (!calcStat)
								break;
							offset += res;
							search = false;
						}
						else
						{
							break;
						}
					}
				}
				// The next header follows directly after this block's size.
				nextBlockOffset += detail.Size;

				if (callback != null && callback.IsCanceled)
					return;
			}
		}

		/*for Offline*/
		private void loadOfflineRecords(LogLoadInfo loadInfo, ICallbackHandler callback)
		{
			int offset = 8192;
			bool search = true;

			loadInfo.Stream.Seek(loadInfo.Offset + offset, SeekOrigin.Begin);

			while (offset < loadInfo.Size)
			{
				int res = readBlockData(loadInfo.Stream, (byte)loadInfo.Parity, loadInfo.FileID, callback);
				if (res < 0)
				{
					if (!search)
						break;
					offset += -res;
				}
				else if (res > 0)
				{
					offset += res;
					search = false;
				}
				else
				{
					break;
				}
			}
		}
		/// <summary>
		/// Sorts the loaders, then takes them from the start for a backward attach, or from the end
		/// while keeping sorted order. Only loaders with a positive FileID count. With a search
		/// depth set, selection stops once summed record counts reach it, each loader counting at
		/// least 1: depth 1000 with counts 600, 500, 300 picks the first two, which total 1100.
		/// </summary>
		private void loadRecords(ICallbackHandler callback)
		{
			int steps = 0;
			long dwnCount = 0, currCount = 0;

			m_openLoaders.Sort();

			List<LogLoadInfo> loaders = new List<LogLoadInfo>();
			bool search = Settings.SearchDepth > 0;
			if (m_attachedBackward)
			{
				for (int i = 0; i < m_openLoaders.Count; i++)
				{
					if (m_openLoaders[i].FileID > 0)
					{
						dwnCount += m_openLoaders[i].RecordCount > 0 ? m_openLoaders[i].RecordCount : 1;
						loaders.Add(m_openLoaders[i]);
						if (search && Settings.SearchDepth > 0 && dwnCount >= Settings.SearchDepth)
							break;
					}
				}
			}
			else
			{
				for (int i = m_openLoaders.Count - 1; i >= 0; i--)
				{
					if (m_openLoaders[i].FileID > 0)
					{
						dwnCount += m_openLoaders[i].RecordCount > 0 ? m_openLoaders[i].RecordCount : 1;
						loaders.Insert(0, m_openLoaders[i]);
						if (search && Settings.SearchDepth > 0 && dwnCount >= Settings.SearchDepth)
							break;
					}
				}
			}
			if (dwnCount <= 0)
				dwnCount = 1;

			if (callback != null && callback.IsCanceled)
				return;

			m_loadQueue = new ProcessQueue();
			m_loadQueue.Start();
			try
			{
				foreach (LogLoadInfo loadInfo in loaders)
				{
					// Per-stream progress is switched off, so only this method's overall
					// percentage reaches the callback.
					if (loadInfo.Stream is ICallbackSupport)
						(loadInfo.Stream as ICallbackSupport).Callback = null;

					switch (loadInfo.LoaderType)
					{
						case LogLoadInfo.LogLoadType.NativeBackup: 
							loadBackupRecordsNative(loadInfo); 
							break;
						case LogLoadInfo.LogLoadType.SlsBackup: 
							loadBackupRecordsSLS(loadInfo); 
							break;
						case LogLoadInfo.LogLoadType.LogFile: 
							loadOfflineRecords(loadInfo, callback); 
							break;
						case LogLoadInfo.LogLoadType.Database: 
							loadOnlineRecords(loadInfo); 
							break;
					}

					if (callback != null)
					{
						currCount += loadInfo.RecordCount > 0 ? loadInfo.RecordCount : 1;
						// This is the percentage of selected records done: with 1100 selected, the
						// level after the 600-record loader is 54.
						int level = (int)((currCount * 100) / dwnCount);
						if (level != steps)
						{
							steps = level;
							callback.ProgressStep(steps);
						}
						if (callback.IsCanceled)
							break;
					}
				}
			}
			catch
			{
				// On failure the queue is stopped with true before rethrowing, and the reference
				// is cleared either way.
				m_loadQueue.Stop(true);
				m_loadQueue = null;
				throw;
			}
			try
			{
				// On success, queued work must drain before the queue is stopped, so all records
				// are in place for applyDDL.
				m_loadQueue.WaitEmpty();
			}
			finally
			{
				m_loadQueue.Stop();
				m_loadQueue = null;
			}
		}
		/// <summary>
		/// Applies system changes to the system tables in two passes: backward from the pivot
		/// record at m_forwardLsn to the start, then forward from the pivot to the end. Split and
		/// non-system records are skipped, and a failing change is only logged, so one bad record
		/// does not stop a pass. Progress spans both passes over the total count, so 200 records
		/// with the pivot at index 50 reach 25% after the backward pass.
		/// </summary>
		private void applyDDL(ICallbackHandler callback)
		{
			if (m_records.Count == 0)
				return;

			long firstIndex = m_records.FindKeyIndex(m_forwardLsn);

			long countAll = m_records.Count;
			long currCount = 0;
			int steps = 0;


			for (long i = firstIndex - 1; i >= 0; i--)
			{
				LogRecord record = m_records[i];

				//skip common records
				if (!record.IsSplit &&
					m_systables.IsSystemChange(record))
				{
					try
					{
						m_systables.ApplySystemChangeBackward(record);
					}
					catch (Exception ex)
					{
						Settings.WriteLog(ex, false);
					}
				}

				if (callback != null)
				{
					currCount++;
					int level = (int)((currCount * 100) / countAll);
					if (level != steps)
					{
						steps = level;
						callback.ProgressStep(steps);
					}
					// A cancel here ends only the backward pass; the forward loop then runs until
					// its own check returns.
					if (callback.IsCanceled)
						break;
				}
			}


			for (long i = m_records.Count, j = firstIndex; j < i; j++)
			{
				LogRecord record = m_records[j];

				//skip common records
				if (!record.IsSplit &&
					m_systables.IsSystemChange(record))
				{
					try
					{
						m_systables.ApplySystemChangeForward(record);
					}
					catch (Exception ex)
					{
						Settings.WriteLog(ex, false);
					}
				}

				if (callback != null)
				{
					currCount++;
					int level = (int)((currCount * 100) / countAll);
					if (level != steps)
					{
						steps = level;
						callback.ProgressStep(steps);
					}
					if (callback.IsCanceled)
						return;
				}
			}
		}
		/// <summary>
		/// Sorts the log areas and walks them while keeping the highest end LSN seen; an area
		/// starting beyond it means part of the log is missing. For example, areas 10-20, 15-30,
		/// 35-40 pass the second (15 is not beyond 20) and flag the third (35 is beyond 30). With a
		/// callback the user may continue and checking goes on, while declining returns at once;
		/// without a callback a gap throws.
		/// </summary>
		private void testLogGaps(ICallbackHandler callback)
		{
			//if test not available
			if (m_logAreas.Count < 2)
				return;

			//sorting log areas
			m_logAreas.Sort();

			//validation
			LogLSN minLsn = m_logAreas[0].EndLsn;
			for (int i = 1; i < m_logAreas.Count; i++)
			{
				LogArea area = m_logAreas[i];

				if (minLsn < area.BegLsn)
				{
					if (callback != null)
					{
						Settings.WriteLog(LogSeverityLevel.Warning, "Log GAP detected: " + DataReader.ListToString(m_logAreas));
						if (!callback.QueryContinue("LOG_GAP", false, Settings.GetString("Error_GapInLogSequence")))
							return;
					}
					else
					{
						throw new Exception(Settings.GetString("Error_GapInLogSequence"));
					}
				}

				if (area.EndLsn > minLsn)
					minLsn = area.EndLsn;
			}
		}
		
		/// <summary>
		/// Resets all per-load state. It reports the load and options, re-registers the instance
		/// for finalization, and creates new collections, settings, file and area lists, and memory
		/// pools. It must run before any reader is created, since the backup and LiteSpeed readers
		/// are given m_memoryData and the loaders fill these collections.
		/// </summary>
		private void beginLoad()
		{
			Settings.NotifyActivity("Load", m_loadParameters.GetInfo());
			Settings.NotifyActivity("Options", Settings.GetOptionsInfo());
			GC.ReRegisterForFinalize(this);

			m_startLoadTime = DateTime.Now;
			m_parseDDL = Settings.ParseDDL;

			m_records = new LogRecordCollection(this);
			m_commands = new LogCommandCollection(this);
			m_transactions = new LogTransactionCollection(this);
			// Page statistics are kept only when MinimalMemoryUsage is off; otherwise this method
			// leaves m_pageStat unassigned.
			if (!MinimalMemoryUsage)
				m_pageStat = new DbPageStatCollection(this);
			m_spids = new SPIDRecordDictionary();
			m_objddls = new SortedList<long, LogLSN>();
			m_settings = new LogSettings();
			m_logfiles = new List<LogFileInfo>();
			m_statistic = new StatisticInfo();
			m_logAreas = new List<LogArea>();

			m_memoryLog = new Memory.MemoryPool();
			// Data pages are backed by a temporary file whose name Settings supplies.
			m_memoryData = new Quest.DatabaseReader.SqlServer.PL.Memory.MemoryPages(Settings.GetTempFileName());
		}
	}
}

// Stand-in for the reader of the maker's own compressed and encrypted backup format, whose
// layout is not public and could not be had here. It recognises no file as that format:
// BackupDataReader.TestBackupType never reports one, and Open fails with SlsStreamException
// (code NotThisFormat) for any file, so no media is ever opened and OpenMedia is never raised.
using System;
using System.IO;
using Quest.DatabaseReader.SqlServer.PL.Memory;

namespace Quest.DatabaseReader.SqlServer.PL
{
	/// <summary>
	/// A backup of the maker's format, made of media files opened one by one (see the file head).
	/// </summary>
	public class SlsStream
	{
		/// <summary>
		/// The code of the error for a file that is not of this format.
		/// </summary>
		private const int NotThisFormat = 1;

		public delegate void OpenMediaEventHandler(object sender, OpenMediaEventArgs e);

		/// <summary>
		/// Raised for each media stream of an opened file, to be read as tape format.
		/// </summary>
		public event OpenMediaEventHandler OpenMedia;

		public SlsStream(MemoryPages memoryData, ICallbackHandler callback)
		{
		}

		/// <summary>
		/// Opens media file number fileCount of the backup with the password.
		/// </summary>
		public void Open(string fileName, string password, int fileCount)
		{
			throw new SlsStreamException(NotThisFormat, "Not a backup of this format: " + fileName);
		}

		public class OpenMediaEventArgs : EventArgs
		{
			private SlsMediaStream m_stream;

			public OpenMediaEventArgs(SlsMediaStream stream)
			{
				m_stream = stream;
			}

			public SlsMediaStream Stream
			{
				get { return m_stream; }
			}
		}

		/// <summary>
		/// The tape format data of one media of a backup.
		/// </summary>
		public abstract class SlsMediaStream : Stream
		{
			public abstract bool Eof { get; }

			/// <summary>
			/// The media being read.
			/// </summary>
			public abstract object ActiveMedia { get; }

			/// <summary>
			/// The file the media is read from.
			/// </summary>
			public abstract MediaFileStream FileStream { get; }
		}

		public abstract class MediaFileStream : Stream
		{
			public abstract void Open();
		}

		public class SlsStreamException : Exception
		{
			private int m_code;

			public SlsStreamException(int code, string message)
				: base(message)
			{
				m_code = code;
			}

			/// <summary>
			/// 11101 a wrong password, 10400 no media file of that number.
			/// </summary>
			public int Code
			{
				get { return m_code; }
			}
		}
	}
}

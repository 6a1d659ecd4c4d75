/*
 * Process-wide logger. Current is the most recently constructed LogWriter and starts as one with
 * no stream. Each Write call appends a timestamped message or exception summary when its level is
 * at or below Level, then flushes immediately, so entries reach the stream even if the process
 * stops.
 */
namespace Lansaren.WorldModeler.Services
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Configuration;

	public class LogWriter
	{
		private static LogWriter m_NullLogWriter = new LogWriter(null);
		private static LogWriter m_Current = m_NullLogWriter;
		public static LogWriter Current
		{
			get { return m_Current; }
		}

		private StreamWriter LogStreamWriter;
		public Stream LogStream
		{
			// Setting the property wraps the stream in a new StreamWriter; setting null stops all
			// writing.
			set { LogStreamWriter = (value != null) ? new StreamWriter(value) : null; }
			get { return (LogStreamWriter != null) ? LogStreamWriter.BaseStream : null; }
		}

		private bool m_ShowTime;
		public bool ShowTime
		{
			get { return m_ShowTime;  }
			set { m_ShowTime = value;  }
		}

		private int m_Level;
		public int Level
		{
			get { return m_Level;  }
			set { m_Level = value;  }
		}

		public LogWriter(Stream output)
		{
			LogStream = output;
			// A missing or non-integer LogLevel setting gives Level 1, so only entries of level 1
			// or lower are written.
			string level = ConfigurationManager.AppSettings["LogLevel"];
			int iLevel ;
			if (level != null && int.TryParse(level, out iLevel))
				Level = iLevel;
			else
				Level = 1;
			ShowTime = true;

			// Every construction replaces Current and closes the previous writer's stream, so only
			// the most recently created LogWriter keeps writing; the others silently do nothing.
			if (m_Current != null && m_Current.LogStream != null)
			{
				m_Current.LogStream.Close();
				m_Current.LogStream.Dispose();
				m_Current.LogStream = null;
			}
			m_Current = this;
		}
		public LogWriter()
			: this(null)
		{ }

		public void Write(int level, string message)
		{
			// Lower numbers are more important. With Level 2, Write(1, ...) and Write(2, ...) are
			// written and Write(3, ...) is dropped.
			if (level <= Level && LogStream != null)
			{
				LogStreamWriter.WriteLine((ShowTime ? DateTime.Now + ": " : "") + message + "\n\n");
				LogStreamWriter.Flush();
			}
		}

		public void Write(int level, Exception ex)
		{
			if (level <= Level && LogStream != null)
			{
				// Only the exception's type name, message and stack trace are written; inner
				// exceptions are not.
				LogStreamWriter.WriteLine((ShowTime ? DateTime.Now + " " : "") + "[" + ex.StackTrace + "]: An Exception of type " + ex.GetType().Name + " occurred.  Details: " + ex.Message + "\n\n");
				LogStreamWriter.Flush();
			}
		}

	}
}
